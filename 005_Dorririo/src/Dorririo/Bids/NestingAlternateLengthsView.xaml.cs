/*
 * View model for re-nesting parts onto alternate stock lengths, plus its empty code-behind view.
 * The constructor flattens the parts of each supplied stock entry into one Parts list. AddItem
 * appends new stock built from a template part. ReNest runs the optimiser over the parts and stock
 * that have positive quantity and length, then replaces Stock with the stock it used.
 */
using Cards.Documents;
using Cards.Nesting;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Calteto.Repository;

namespace DorriRio.Bids
{
    public class NestingAlternateLengthsViewModel : CardsViewModelBase
    {
        ObservableCollection<INestingItem> _parts;
        ObservableCollection<NestedStock> _stock;
        INestingItem _templatePart;

		public INestingItem SelectedStock
        {
			get { return _selectedStock; }
			set { Set(ref _selectedStock, value); }
		}


		public ObservableCollection<INestingItem> Parts { get { return _parts; } }
        public ObservableCollection<NestedStock> Stock { get { return _stock; } set { Set(ref _stock, value); } }

        public NestingAlternateLengthsViewModel(INestingItem templateItem, System.Collections.Generic.IEnumerable<NestedStock> stock, ILocator loc):base(loc)
        {
            _templatePart = templateItem;
            // A null stock argument gives empty Parts and Stock; two entries holding 3 and 2 parts
            // give a Parts list of 5 items.
            _parts = new ObservableCollection<INestingItem>(stock?.SelectMany(s => s.Parts) ?? Enumerable.Empty<INestingItem>());
            _stock = new ObservableCollection<NestedStock>(stock ?? Enumerable.Empty<NestedStock>());
        }

        public void AddItem()
        {
            NestedStock part = new NestedStock(_templatePart);
            Stock.Add(part);
        }

		double _kerf;
		private INestingItem _selectedStock;

		public double kerf
        {
            get { return _kerf; }
            set { Set(ref _kerf, value);}
        }

        public void ReNest()
        {
            var items = _parts.Where(p => p.quan > 0 && p.length > 0);
            var stock = Stock.Where(s => s.quan > 0 && s.length > 0);

			// Parts is not rebuilt here, so later runs nest the same parts against the edited
			// stock list.
			var result = OptimizingEngine.SimpleNest(items, stock, kerf, false, true);
            Stock = new ObservableCollection<NestedStock>(result.StockUsed.OfType<NestedStock>());
		}

    }

    public partial class NestingAlternateLengthsView : System.Windows.Controls.UserControl
    {
        public NestingAlternateLengthsView()
        {
            InitializeComponent();
        }
    }
}
