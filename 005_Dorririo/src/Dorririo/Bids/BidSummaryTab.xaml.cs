/*
 * A WPF user control whose code-behind only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    public partial class BidSummaryTab : UserControl
    {
        public BidSummaryTab()
        {
            InitializeComponent();
        }
    }
}
