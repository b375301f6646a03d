namespace Dorririo.UI.Bids.Recap;

/// <summary>
/// One estimator's row of the table: the figures the range put under their
/// record, beside it.
/// </summary>
public sealed record BidRecapEstimatorRow : BidRecapFigures
{
    /// <summary>
    /// The record's id - empty for the bids left attributable to no estimator.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// The estimator's name.
    /// </summary>
    public required string Estimator { get; init; }

    /// <summary>
    /// Whether this is the bids left attributable to no estimator.
    /// </summary>
    public bool IsUnassigned => Key.Length == 0;
}
