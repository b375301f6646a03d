/*
 * Code-behind for a shippers tab that opens a given shipper through the JobInfoViewModel in
 * DataContext, ignoring other argument types or data contexts.
 */
using Cards.Documents;
using Dorririo.ViewModels;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Jobs;

public partial class JobShippersTab : UserControl
{
    public JobShippersTab()
    {
        InitializeComponent();
    }

    void EditShipper(object obj)
    {
        if (obj is shipper shipper)
        {
            if (DataContext is JobInfoViewModel vm)
            {

                vm.OpenShipper(shipper);
            }
        }
    }
}
