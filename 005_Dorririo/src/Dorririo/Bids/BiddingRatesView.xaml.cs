using System.Windows.Controls;

namespace DorriRio.Bids;

public partial class BiddingRatesView : UserControl
{
    public BiddingRatesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Every rate input ends its edit here, so the whole worksheet is recomputed after each edit
    /// rather than per field.
    /// </summary>
    private void RateInput_EditEnded(object sender, System.EventArgs e)
    {
        if (DataContext is BiddingRatesViewModel model)
            model.RefreshWorksheet();
    }
}
