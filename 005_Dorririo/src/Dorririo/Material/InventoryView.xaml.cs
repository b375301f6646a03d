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
        /// Works only when the DataContext is a FindPOItemsViewModel. OfType drops any selected row
        /// that is not a poitem.
        /// </summary>
        private void CopyParts_Clicked(object sender, RoutedEventArgs e)
        {
            var model = DataContext as FindPOItemsViewModel;

            if (model != null)
            {
                var items = itemsList.Selection.SelectedItems.OfType<poitem>();
                model.CopyParts(items);
            }
        }

        private void itemsList_EditCommited(object sender, Calteto.UI.Tools.EditCommittedEventArgs args)
        {

        }
    }
}
