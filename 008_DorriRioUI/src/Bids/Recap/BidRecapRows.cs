/*
 * Row shapes for recap breakdowns: totals per month for bids and awards, counts and amounts per
 * outcome, figures per customer with a key, and a selector between the bid and award lists.
 */
using Cards.Documents;

namespace Dorririo.UI.Bids.Recap;

public sealed record BidRecapMonthRow(
    BidRecapMonth Month,
    decimal BidAmount,
    int BidCount,
    decimal AwardedAmount,
    int AwardedCount);

public sealed record BidRecapOutcomeRow(
    BidRecapOutcome Outcome,
    int Count,
    decimal Amount);

public sealed record BidRecapCustomerRow : BidRecapFigures
{
    public required string Key { get; init; }
    public required string Customer { get; init; }
}

public enum BidRecapListKind
{
    Bids,
    Awards
}
