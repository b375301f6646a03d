namespace Dorririo.UI.Bids.Recap;

/// <summary>
/// A company's, or an estimator's, count and total for the range - what every
/// row of the recap's two tables reads from.
/// </summary>
public record BidRecapFigures
{
    /// <summary>
    /// The total billed.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// The bid count.
    /// </summary>
    public int BidCount { get; init; }

    /// <summary>
    /// The mean bid's amount - the total billed against the bid count.
    /// Zero for a range with no bids.
    /// </summary>
    public decimal AverageAmount => BidCount == 0 ? 0m : Amount / BidCount;

    /// <summary>
    /// The billed amount that has come off a bid.
    /// </summary>
    public decimal AmountAwarded { get; init; }

    /// <summary>
    /// The bids that have come off.
    /// </summary>
    public int BidsAwarded { get; init; }

    /// <summary>
    /// The mean bid that came off - the billed amount awarded against the
    /// number of bids awarded. Zero for a range with no award.
    /// </summary>
    public decimal AverageAwarded => BidsAwarded == 0 ? 0m : AmountAwarded / BidsAwarded;

    /// <summary>
    /// The share of bids that came off, as a fraction. Count-weighted and
    /// nothing else: a $55,000 bid and a $5,000 bid stand for one win each.
    /// Null where nothing was bid.
    /// </summary>
    public decimal? AwardRateByCount => BidCount == 0 ? null : (decimal)BidsAwarded / BidCount;

    /// <summary>
    /// The share of billed dollars that came off, as a fraction.
    /// Dollar-weighted and nothing else. Null for a range with no dollars
    /// in it.
    /// </summary>
    public decimal? AwardRateByAmount => Amount == 0m ? null : AmountAwarded / Amount;
}
