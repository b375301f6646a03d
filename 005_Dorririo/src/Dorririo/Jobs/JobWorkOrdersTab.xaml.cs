/*
 * Code-behind for a work orders tab that opens a given workorder through the JobInfoViewModel in
 * DataContext, ignoring other argument types or data contexts.
 */
using Cards.Documents;
using Dorririo.ViewModels;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Jobs;

public partial class JobWorkOrdersTab : UserControl
{
    public JobWorkOrdersTab()
    {
        InitializeComponent();
    }
    void EditWorkOrders(object obj)
    {
        if (obj is workorder wo)
        {
            if (DataContext is JobInfoViewModel vm)
            {

                vm.OpenWO(wo);
            }
        }
    }

}
