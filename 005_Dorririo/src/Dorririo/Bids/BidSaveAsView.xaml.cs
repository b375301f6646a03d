using System.Windows.Controls;

namespace DorriRio.Bids;

public partial class BidSaveAsView : UserControl
{
    /// <summary>
    /// Its XAML holds only an empty Grid.
    /// </summary>
    public BidSaveAsView()
    {
        InitializeComponent();
    }
}
