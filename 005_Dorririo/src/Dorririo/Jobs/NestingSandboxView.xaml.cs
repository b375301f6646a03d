/*
 * Code-behind for the nesting sandbox. Two buttons ask the NestingSandboxViewModel for a new part
 * or stock item. When one comes back, the matching grid opens it for editing at once.
 */
using DorriRio.Controls;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Cards.Documents;
using Calteto.UI.Tools;
using Dorririo.UI.ViewModels;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for NestingSandboxView.xaml
    /// </summary>
    public partial class NestingSandboxView : UserControl
    {
        public NestingSandboxView()
        {
            InitializeComponent();
        }

        private void RadGridView_DataError(object sender, DataErrorEventArgs e)
        {

        }

        private void NewPartItem_Click(object sender, RoutedEventArgs e)
        {
          if (DataContext is not NestingSandboxViewModel vm)
              return;
          NestingItem item = vm.NewPartItem();
          // A null result means the view model made no item, so no grid edit starts.
          if (item is not null)
              partsGrid.BeginEdit(item);;
        }

        private void NewStockItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not NestingSandboxViewModel vm)
              return;
          NestingItem item = vm.NewStockItem();
          if (item is not null)
              stockGrid.BeginEdit(item);;
        }
        
    }
}
