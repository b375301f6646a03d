/*
 * Hosts the price summary. When an edit ends in it, it asks the BidsViewModel set as its
 * DataContext to recalculate the current bid.
 */
using System;
using System.Windows.Controls;
using Dorririo.ViewModels;
using Calteto.UI.Tools;

namespace DorriRio.Bids;

public partial class PriceSummaryView : UserControl
{
    public PriceSummaryView()
    {
        InitializeComponent();
    }

    private void Recalc_EditEnded(object sender, System.EventArgs e)
    {
        if (DataContext is BidsViewModel vm)
        {
            vm.RecalcCurrentBid();
        }
    }
}
