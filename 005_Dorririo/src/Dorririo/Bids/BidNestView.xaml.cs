/*
 * Hosts a bid nest grid and exposes the nest as a dependency property. When a price edit ends on a
 * result-group row, it asks the view model to reprice the nest, and it recalculates the nest when
 * a check changes.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using DevExpress.Xpf.Grid;

namespace DorriRio.Bids;

public partial class BidNestView : UserControl
{
    public static readonly DependencyProperty NestProperty = DependencyProperty.Register(nameof(Nest), typeof(bidNest), typeof(BidNestView), new PropertyMetadata(null));

    public BidNestView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The edit is ignored unless the sender is a TableView, a nest is bound, the row is a
    /// NestingResultGroup and the DataContext is a BidsViewModel.
    /// </summary>
    private void PriceEditEnded(object sender, RowEventArgs e)
    {
        var tv = sender as TableView;
        if (tv == null) return;

        var r = tv.Grid.GetRow(e.RowHandle);
        var nest = Nest;
        if (nest != null)
        {
            if (r is NestingResultGroup rg)
            {
                if (DataContext is BidsViewModel avm)
                    avm.RepriceNest(nest, rg);
            }
        }
    }

    public bidNest? Nest
    {
        get { return (bidNest)GetValue(NestProperty); }
        set { SetValue(NestProperty, value); }
    }

    /// <summary>
    /// Recalculates the bound nest in place and does nothing when none is bound.
    /// </summary>
    private void CheckChanged(object sender, EventArgs e)
    {
        var nest = Nest;
        if (nest == null) return;
        nest.Recalculate();
    }
}
