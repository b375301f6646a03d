/*
 * Kinds of bid line, numbered 0 through 7 from Material to Total.
 */
namespace Cards.Documents;

public enum BidItemType
{
    Material = 0,
    Galvanize,
    Paint,
    Labor,
    Item,
    Profit,
    SalesTax,
    Total
}
