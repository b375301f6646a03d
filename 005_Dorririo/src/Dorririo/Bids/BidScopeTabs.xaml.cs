/*
 * Code-behind for a tab control; its constructor only loads the XAML.
 */
using Calteto.UI.Tools;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids;

public partial class BidScopeTabs : UserControl
{
    public BidScopeTabs()
    {
        InitializeComponent();
    }
}
