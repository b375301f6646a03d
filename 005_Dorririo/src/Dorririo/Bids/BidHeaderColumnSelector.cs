/*
 * Picks the column set for a bid header row by the kind of item it shows: IBid items get Prices,
 * the other bid item kinds get Parts, and anything else gets an empty set.
 */
using Calteto.UI.Tools;

namespace DorriRio.Bids
{
    public class BidHeaderColumnSelector : ColumnCollectionSelector
    {
        public EditColumnCollection Parts { get; set; } = EmptyColumnCollection.Empty;
        
        public EditColumnCollection Groups { get; set; } = EmptyColumnCollection.Empty;
        
        public EditColumnCollection Prices { get; set; } = EmptyColumnCollection.Empty;
        
        public EditColumnCollection Bids { get; set; } = EmptyColumnCollection.Empty;
        
        public override EditColumnCollection SelectColumns(object value)
        {
            // The first matching case wins, so an item that implements both IBidGroup and IBid
            // gets Parts.
            return value switch
            {
                Cards.Documents.IBidPart => Parts,
                Cards.Documents.IBidGroup => Parts,
                Cards.Documents.IBidPrice => Parts,
                Cards.Documents.IBidNest => Parts,
                Cards.Documents.IBid => Prices,
                Cards.Documents.IBidItemLink => Parts,
                _ => EmptyColumnCollection.Empty,
            };
        }
    }
}
