/*
 * Code-behind for the shipper screen that forwards edit events from the view to ShipperViewModel.
 * Each handler first checks that the DataContext is a ShipperViewModel and does nothing otherwise,
 * so events raised before binding are ignored. Edits to tax amounts or rates, dates and grid rows
 * each trigger the matching recalculation or update on the view model. The delete button removes
 * the selected shipper items.
 */
using System;
using System.Windows;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;

namespace Cards.Material
{
    /// <summary>
    /// Interaction logic for ShipperView.xaml, as WorkOrderView's.
    /// </summary>
    public partial class ShipperView : BaseUserControl
    {
        public ShipperView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Editing the taxes amount calls CalcTaxRate, so the rate follows the entered taxes.
        /// </summary>
        private void taxes_OnEditEnded(object sender, EventArgs e)
        {
            if (DataContext is ShipperViewModel ViewModel)
                ViewModel.CalcTaxRate();
        }

        private void Taxrate_OnEditEnded(object sender, EventArgs e)
        {
            // A changed tax rate recalculates with no particular item, as a general recalculation
            // would.
            if (DataContext is ShipperViewModel ViewModel)
                ViewModel.Recalc(null);
        }

        private void Recalculate(object sender, EventArgs e)
        {
            if (DataContext is ShipperViewModel ViewModel)
                ViewModel.Recalc(null);
        }

        private void itemsGrid_EditCommited(object sender, EditCommittedEventArgs args)
        {
            // The committed grid row is passed along, so Recalc knows which item changed.
            if (DataContext is ShipperViewModel ViewModel)
                ViewModel.Recalc(args.Item);
        }

        private void DeleteShipperItems_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ShipperViewModel ViewModel)
                ViewModel.DeleteShipperItems();
        }

        private void Date_Changed(object sender, EditCommittedEventArgs args)
        {
            // A date edit updates the order's dates and does not run a recalculation.
            if (DataContext is ShipperViewModel ViewModel)
                ViewModel.UpdateDates();
        }
    }
}
