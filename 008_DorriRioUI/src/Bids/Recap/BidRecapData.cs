using Cards.Documents;

namespace Dorririo.UI.Bids.Recap;

/// <summary>
/// One bid, reduced to what the recap reads.
/// </summary>
/// <param name="Id">The raw record id.</param>
/// <param name="Number">The bid's own number.</param>
/// <param name="Name">The bid's name.</param>
/// <param name="CustomerKey">The company the bid was issued to - empty when
/// missing.</param>
/// <param name="Customer">The company's name, for display - empty when missing.</param>
/// <param name="EstimatorKey">The personnel record the bid is credited to -
/// empty when missing.</param>
/// <param name="Estimator">The estimator's name, for display - empty when
/// missing.</param>
/// <param name="Date">The date the bid was given up.</param>
/// <param name="Amount">The billed amount.</param>
/// <param name="Status">Its status.</param>
public sealed record BidRecapBid(
    string Id,
    string Number,
    string Name,
    string CustomerKey,
    string Customer,
    string EstimatorKey,
    string Estimator,
    DateTime Date,
    decimal Amount,
    BidStatus Status)
{
    /// <summary>
    /// The outcome read off the bid's status.
    /// </summary>
    public BidRecapOutcome Outcome => BidRecapOutcomes.For(Status);
}

/// <summary>
/// A job that came off a bid, reduced to what the recap reads.
/// </summary>
/// <param name="Id">The raw record id.</param>
/// <param name="BidId">The bid it came off, as its raw record id.</param>
/// <param name="BidNumber">That bid's number.</param>
/// <param name="Name">The job's name.</param>
/// <param name="CustomerKey">The company the job is for - empty when missing.</param>
/// <param name="Customer">The company's name, for display - empty when
/// missing.</param>
/// <param name="EstimatorKey">The estimator who won it - empty when
/// missing.</param>
/// <param name="Estimator">The estimator's name, for display - empty when
/// missing.</param>
/// <param name="Date">The date the award buckets in.</param>
/// <param name="Amount">The awarded amount.</param>
/// <param name="JobNumber">The job's own number.</param>
public sealed record BidRecapAward(
    string Id,
    string BidId,
    string BidNumber,
    string Name,
    string CustomerKey,
    string Customer,
    string EstimatorKey,
    string Estimator,
    DateTime Date,
    decimal Amount,
    string JobNumber);

/// <summary>
/// The bids given up and the jobs awarded over a date range - every row the
/// recap's grains and figures are taken from, gathered once and read over
/// repeatedly.
/// </summary>
public sealed class BidRecapData
{
    /// <summary>
    /// The inclusive range's first day.
    /// </summary>
    public DateTime From { get; }

    /// <summary>
    /// The inclusive range's last day.
    /// </summary>
    public DateTime To { get; }

    /// <summary>
    /// The bids given up within the range.
    /// </summary>
    public IReadOnlyList<BidRecapBid> Bids { get; }

    /// <summary>
    /// The jobs awarded within the range.
    /// </summary>
    public IReadOnlyList<BidRecapAward> Awards { get; }

    /// <summary>
    /// The range is taken as given: a From after To is not rejected or swapped here. The bids and
    /// awards are not checked against the range either, so the caller must pass only rows dated
    /// inside it, or the figures count rows outside the stated days.
    /// </summary>
    public BidRecapData(
        DateTime from,
        DateTime to,
        IReadOnlyList<BidRecapBid> bids,
        IReadOnlyList<BidRecapAward> awards)
    {
        // Drops the time of day so the range runs whole days. A caller passing a timestamp such as
        // 17:30 on the last day still gets that whole day, and From and To stay comparable with
        // dates at midnight.
        From = from.Date;
        To = to.Date;
        // Holds the lists as given, without sorting or copying them here. Whatever order the
        // caller built them in is the order every grain and figure reads them in. A list changed
        // later by its owner shows through.
        Bids = bids;
        Awards = awards;
    }

    /// <summary>
    /// A range free of records.
    /// </summary>
    public static BidRecapData Empty(DateTime from, DateTime to) =>
        new(from, to, [], []);
}
