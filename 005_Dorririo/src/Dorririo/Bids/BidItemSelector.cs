/*
 * Declares an internal class with no members or behavior.
 */
namespace DorriRio.Bids
{
    class BidItemSelector
    {
    }
}
