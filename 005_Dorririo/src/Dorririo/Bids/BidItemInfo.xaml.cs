using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    /// <summary>
    /// Interaction logic for BidItemInfo.xaml
    /// </summary>
    public partial class BidItemInfo : UserControl
    {
        /// <summary>
        /// The control holds no logic of its own; all content comes from its XAML.
        /// </summary>
        public BidItemInfo()
        {
            InitializeComponent();
        }
    }
}
