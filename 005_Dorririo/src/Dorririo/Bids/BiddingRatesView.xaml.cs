/*
 * Forwards rate edits and tree selections from the view to its BiddingRatesViewModel; with any
 * other DataContext both handlers do nothing.
 */
using System.Windows.Controls;

namespace DorriRio.Bids;

public partial class BiddingRatesView : UserControl
{
    public BiddingRatesView()
    {
        InitializeComponent();
    }

    private void RateInput_EditEnded(object sender, System.EventArgs e)
    {
        if (DataContext is BiddingRatesViewModel model)
            model.RefreshWorksheet();
    }

    /// <summary>A department chooses its first sheet, a sheet itself.</summary>
    private void Tree_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
    {
        // A null new value is ignored, so the model keeps its current selection.
        if (DataContext is BiddingRatesViewModel model && e.NewValue is not null)
            model.SelectedTreeItem = e.NewValue;
    }
}
