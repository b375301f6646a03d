using System.Windows.Controls;

namespace DorriRio.Bids;

public partial class BidSaveAsView : UserControl
{
    /// <summary>
    /// Its XAML offers the two choices: a new bid or a revision.
    /// </summary>
    public BidSaveAsView()
    {
        InitializeComponent();
    }
}
