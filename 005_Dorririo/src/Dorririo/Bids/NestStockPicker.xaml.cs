/*
 * User control for editing a list of nesting stock. Its buttons add and delete entries on the
 * NestingStockGroup in its DataContext, and it exposes a bindable ItemsSource.
 */
using Cards.Documents;
using DevExpress.Xpf.Grid;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    public partial class NestStockPicker : UserControl
    {
		public NestStockPicker()
		{
			InitializeComponent();
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(NestStockPicker), new PropertyMetadata(null));

        private void PriceditEnded(object sender, RowEventArgs e)
        {

        }

        private void DeleteItems(object sender, RoutedEventArgs e)
        {
			// Only selected rows of type NestingItem are passed on, and other selected rows are
			// skipped; if the DataContext holds no group, nothing is removed.
			var selected = gridItems.SelectedItems.OfType<NestingItem>();
			NestingStockGroup group = this.DataContext as NestingStockGroup;
			if (group != null)
			{
				group.RemoveStock(selected);
			}

		}


		private void AddItem(object sender, RoutedEventArgs e)
		{
			NestingStockGroup group = this.DataContext as NestingStockGroup;
			if (group != null)
			{

				group.AddItem();
			}
		}
	}
}
