/*
 * Code-behind for a purchases tab that opens a given purchaseorder through the JobInfoViewModel in
 * DataContext, ignoring other argument types or data contexts.
 */
using Cards.Documents;
using Dorririo.ViewModels;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Jobs;

public partial class JobPurchasesTab : UserControl
{
    public JobPurchasesTab()
    {
        InitializeComponent();
    }

    void EditPurchaseOrder(object obj)
    {
        if (obj is purchaseorder po)
        {
            if (DataContext is JobInfoViewModel vm)
            {

                vm.OpenPO(po);
            }
        }
    }

}
