/*
 * Code-behind for a XAML user control whose constructor only loads its markup; any behaviour comes
 * from the XAML and its bindings.
 */
using Cards.Documents;
using DevExpress.Xpf.Editors;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Bids
{
    /// <summary>
    /// Interaction logic for BidEditControlsTest.xaml
    /// </summary>
    public partial class BidEditControlsTest : UserControl
    {
        public BidEditControlsTest()
        {
            InitializeComponent();
        }        
    }
}
