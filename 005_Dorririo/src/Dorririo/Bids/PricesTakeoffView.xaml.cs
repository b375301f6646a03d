/*
 * Hosts the takeoff price grid and passes its edit-ended event on through EditEnded, with the
 * original sender, so a containing view can react.
 */
using System;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Bids;

public partial class PricesTakeoffView : UserControl
{
    public PricesTakeoffView()
    {
        InitializeComponent();
    }

    private void Recalc_EditEnded(object sender, EventArgs e)
    {
        EditEnded?.Invoke(sender, e);
    }

    public event EventHandler EditEnded;
}
