/*
 * Picks the column set for a bid item row by item kind, both as a ColumnCollectionSelector and as
 * a one-way binding converter. Part, group, price, bid, nest and link items each get their own
 * collection, and anything else, null included, gets an empty set.
 */
using System.Globalization;
using System.Windows.Data;
using Calteto.UI.Tools;

namespace DorriRio.Bids
{
    public class BidItemColumnSelector : ColumnCollectionSelector, IValueConverter
    {
        /// <summary>
        /// Each collection defaults to the empty set, so a kind with no assigned collection shows
        /// no columns rather than failing on null.
        /// </summary>
        public EditColumnCollection Parts { get; set; } = EmptyColumnCollection.Empty;
        
        public EditColumnCollection Groups { get; set; } = EmptyColumnCollection.Empty;
        
        public EditColumnCollection Prices { get; set; } = EmptyColumnCollection.Empty;
        
        public EditColumnCollection Bids { get; set; } = EmptyColumnCollection.Empty;
        
        public EditColumnCollection Nest { get; set; } = EmptyColumnCollection.Empty;

        public EditColumnCollection Link { get; set; } = EmptyColumnCollection.Empty;

        public override EditColumnCollection SelectColumns(object value)
        {
            // Cases are tested from top to bottom, so an item that is both an IBid and an IBidNest
            // or IBidItemLink gets Bids.
            return value switch
            {
                Cards.Documents.IBidPart => Parts,
                Cards.Documents.IBidGroup => Groups,
                Cards.Documents.IBidPrice => Prices,
                Cards.Documents.IBid => Bids,
                Cards.Documents.IBidNest => Nest,
                Cards.Documents.IBidItemLink => Link,
                _ => EmptyColumnCollection.Empty,
            };
        }

        /// <summary>The columns of the item itself, for a row that shows one item outside an EditView.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => SelectColumns(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
