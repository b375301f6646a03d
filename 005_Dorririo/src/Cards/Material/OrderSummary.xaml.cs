/*
 * Code-behind for an order tree control. Selecting a tree node pushes that node into the data
 * context's CurrentOrder property. A filter helper pushes the PO number box's value to its binding
 * source. An error while building the control is shown as an alert instead of being thrown.
 */
using System.Windows;
using System.Windows.Controls;
using Calteto.UI.Tools;
using Calteto.Tools;

namespace Cards.Material
{
    public partial class OrderSummary : UserControl
    {
        private string lastFilter;
        public OrderSummary()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception e)
            {
                // The exception is shown to the user and swallowed, so the control is still
                // created even if its XAML content failed to load.
                DorriRio.Shell.DialogService.Alert(e.ToString());
            }
        }

        private void ShowMoreClicked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The box value goes to its source when it is non-empty or differs from the last call, but
        /// true is returned only for a non-empty value. Clearing the box therefore still updates
        /// the source once, yet reports that no filter is needed.
        /// </summary>
        private bool UpdateFilter()
        {
            var poNumber = this.txtPoNumber.Value as string;
            var needsFilter = false;
            if (poNumber.NotEmpty() || poNumber != lastFilter)
            {
                needsFilter = poNumber.NotEmpty();
                txtPoNumber.GetBindingExpression(EditControl.ValueProperty)?.UpdateSource();
                lastFilter = poNumber;
            }
            return needsFilter;
        }
        private void ShowMore()
        {
            // Nothing happens unless the data context is a PoViewModel.
            if (((this.DataContext) as PoViewModel) is PoViewModel vm)
            {
                vm.ShowMore();
            }
        }

        // The chosen order becomes the view model's CurrentOrder (PO, work order or shipper alike).
        private void PoTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null new value, such as a cleared selection, leaves CurrentOrder as it was.
            if (e.NewValue is not null)
                DataContext?.TrySetProperty("CurrentOrder", e.NewValue);
        }

        private void PoTree_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
 
        }
    }
}
