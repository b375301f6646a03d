/*
 * Code-behind for the reprice bid view, which only loads its markup.
 */
using System.Windows.Controls;

namespace DorriRio.Bids
{
    public partial class RepriceBidView : UserControl
    {
        public RepriceBidView()
        {
            InitializeComponent();
        }
    }
}
