using Cards.Documents;

namespace Dorririo.UI.Bids.Recap;

/// <summary>
/// What a bid's status means for a recap. Only <see langword="Awarded"/> is sourced from awards; the rest are bid
/// statuses, and the losing ones are not always stored as <see cref="BidStatus.BidLost"/>.
/// </summary>
public enum BidRecapOutcome
{
    Pending,
    Awarded,
    Lost,
    Void,
}

public static class BidRecapOutcomes
{
    /// <summary>
    /// This order sets the order of the outcome rows in the recap.
    /// </summary>
    public static IReadOnlyList<BidRecapOutcome> All { get; } =
        [BidRecapOutcome.Awarded, BidRecapOutcome.Lost, BidRecapOutcome.Pending, BidRecapOutcome.Void];

    /// <summary>
    /// Every status that is not won, lost or one of the voiding states counts as Pending, including
    /// values added to BidStatus later.
    /// </summary>
    public static BidRecapOutcome For(BidStatus status) => status switch
    {
        BidStatus.AWARDED => BidRecapOutcome.Awarded,
        BidStatus.LOST or BidStatus.NOTACCEPTED => BidRecapOutcome.Lost,
        BidStatus.VOID or BidStatus.NOBID or BidStatus.ABANDONED or BidStatus.SUPERSEDED
            => BidRecapOutcome.Void,
        _ => BidRecapOutcome.Pending,
    };

    public static string Label(this BidRecapOutcome outcome) => outcome switch
    {
        BidRecapOutcome.Awarded => "Awarded",
        BidRecapOutcome.Lost => "Lost",
        BidRecapOutcome.Void => "Void",
        _ => "Pending",
    };
}
