/*
 * Bundles a bid recap result: overall figures, read-only row lists by estimator, customer, month
 * and outcome, and the underlying bids and awards, all required when the object is created.
 */
namespace Dorririo.UI.Bids.Recap;

public sealed class BidRecapResult
{
    public required BidRecapFigures Totals { get; init; }
    public required IReadOnlyList<BidRecapEstimatorRow> Estimators { get; init; }
    public required IReadOnlyList<BidRecapCustomerRow> Customers { get; init; }
    public required IReadOnlyList<BidRecapMonthRow> Months { get; init; }
    public required IReadOnlyList<BidRecapOutcomeRow> Outcomes { get; init; }
    public required IReadOnlyList<BidRecapBid> Bids { get; init; }
    public required IReadOnlyList<BidRecapAward> Awards { get; init; }
}
