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
        BidStatus.Unsubmitted or BidStatus.CanceledWork or BidStatus.Recommendation
            or BidStatus.SubcontractorSelected or BidStatus.NotSelected or BidStatus.Delivered => true,
        _ => false,
    });
}
