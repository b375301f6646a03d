using Cards;
using Cards.Documents;
using Cards.Material;
using DevExpress.Pdf;
using DorriRio;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Material
{
    /// <summary>
    /// Interaction logic for InventoryView.xaml
    /// </summary>
    public partial class InventoryView : UserControl
    {
        public InventoryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the selected rows of a FindPOItemsViewModel (poitems) or an InventoryViewModel
        /// (inventory). OfType drops any selected row of another type.
        /// </summary>
        private void CopyParts_Clicked(object sender, RoutedEventArgs e)
        {
            var model = DataContext as FindPOItemsViewModel;

            if (model != null)
            {
                var items = itemsList.Selection.SelectedItems.OfType<poitem>();
                model.CopyParts(items);
            }
            (DataContext as InventoryViewModel)?.CopyParts(itemsList.Selection.SelectedItems.OfType<inventory>());
        }

        private void itemsList_EditCommited(object sender, Calteto.UI.Tools.EditCommittedEventArgs args)
        {

        }
    }
}
