using System.Threading.Tasks;
using System.Windows.Controls;
using Cards.Documents;

namespace DorriRio.Bids
{
    /// <summary>
    /// The bid editor's tabs: info, takeoff, rates, summary, reprice, notes and tasks of the
    /// BidsViewModel it is bound to.
    /// </summary>
    public partial class BidTakeoffView : UserControl
    {
        public BidTakeoffView()
        {
            InitializeComponent();
        }

        /// <summary>An edit in the takeoff recalculates the bid it belongs to.</summary>
        public Task Recalc(ICalculation item) =>
            DataContext is BidsViewModel vm ? vm.RecalcCurrentBidAsync() : Task.CompletedTask;

        public void DeselectChildren() => takeoffTabView.DeselectChildren();
    }
}
