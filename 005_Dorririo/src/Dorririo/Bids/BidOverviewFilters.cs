using Cards.Documents;

namespace DorriRio.Bids;

/// <summary>
/// Shared in-memory filter predicates for the bids overview. Kept in one place so
/// a status change only needs editing here.
/// </summary>
internal static class BidOverviewFilters {

    /// <summary>
    /// A bid counts as completed unless its status is one of the statuses listed
    /// below; those count as Pending.
    /// </summary>
    internal static bool IsCompletedBid(BidStatus status) => !(status switch {
        BidStatus.NEW or BidStatus.BIDDING or BidStatus.PENDING
            or BidStatus.UNDECIDED or BidStatus.FOLLOWUP or BidStatus.HOLD => true,
        _ => false,
    });
}
