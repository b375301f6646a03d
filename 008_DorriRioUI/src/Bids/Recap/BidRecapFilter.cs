/*
 * Holds the recap's filters as an immutable record. A row matches when, for every non-empty set,
 * the set contains the row's key, and when the row's date falls in Month if one is set. The With
 * and Without methods return copies with one set replaced. Equality compares set contents rather
 * than set references.
 */
namespace Dorririo.UI.Bids.Recap;

/// <summary>
/// The recap's filters. Estimators and customers are exact keys, month narrows to one month, an empty outcome
/// set means "any". Applied in the calculator.
/// </summary>
public sealed record BidRecapFilter
{
    /// <summary>
    /// The shared empty sets serve as defaults, and the With methods replace them rather than
    /// filling them.
    /// </summary>
    private static readonly IReadOnlySet<string> EmptyStrings = new HashSet<string>(StringComparer.Ordinal);
    private static readonly IReadOnlySet<BidRecapOutcome> EmptyOutcomes = new HashSet<BidRecapOutcome>();

    public static BidRecapFilter None { get; } = new();

    public IReadOnlySet<string> Estimators { get; init; } = EmptyStrings;
    public IReadOnlySet<string> Customers { get; init; } = EmptyStrings;
    public IReadOnlySet<BidRecapOutcome> Outcomes { get; init; } = EmptyOutcomes;

    /// <summary>
    /// One month only, or <see langword="null"/> for the whole range.
    /// </summary>
    public BidRecapMonth? Month { get; init; }

    /// <summary>
    /// IsEmpty is true only when no set has entries and no month is chosen.
    /// </summary>
    public bool IsEmpty => Estimators.Count == 0 && Customers.Count == 0 && Outcomes.Count == 0 && Month is null;

    public bool Matches(BidRecapBid bid) =>
        (Estimators.Count == 0 || Estimators.Contains(bid.EstimatorKey)) &&
        (Customers.Count == 0 || Customers.Contains(bid.CustomerKey)) &&
        (Outcomes.Count == 0 || Outcomes.Contains(bid.Outcome)) &&
        (Month is not { } month || month.Contains(bid.Date));

    /// <summary>
    /// An award has no status of its own and counts as Awarded, so an outcome filter that leaves
    /// out Awarded hides every award.
    /// </summary>
    public bool Matches(BidRecapAward award) =>
        (Estimators.Count == 0 || Estimators.Contains(award.EstimatorKey)) &&
        (Customers.Count == 0 || Customers.Contains(award.CustomerKey)) &&
        (Outcomes.Count == 0 || Outcomes.Contains(BidRecapOutcome.Awarded)) &&
        (Month is not { } month || month.Contains(award.Date));

    /// <summary>
    /// ToSet builds an ordinal set, matching the ordinal keys the calculator groups by.
    /// </summary>
    public BidRecapFilter WithEstimators(IEnumerable<string> keys) => this with { Estimators = ToSet(keys) };
    public BidRecapFilter WithCustomers(IEnumerable<string> keys) => this with { Customers = ToSet(keys) };
    public BidRecapFilter WithOutcomes(IEnumerable<BidRecapOutcome> outcomes) => this with { Outcomes = outcomes.ToHashSet() };
    public BidRecapFilter WithoutEstimator(string key) => WithEstimators(Estimators.Where(k => k != key));
    public BidRecapFilter WithoutCustomer(string key) => WithCustomers(Customers.Where(k => k != key));
    public BidRecapFilter WithoutOutcome(BidRecapOutcome outcome) => WithOutcomes(Outcomes.Where(o => o != outcome));

    private static HashSet<string> ToSet(IEnumerable<string> keys) => new(keys, StringComparer.Ordinal);

    /// <summary>
    /// Two filters built separately from the same keys compare equal. The hash uses only the set
    /// counts and the month, which stays consistent because equal sets always have equal counts.
    /// </summary>
    public bool Equals(BidRecapFilter? other) =>
        other is not null &&
        Estimators.SetEquals(other.Estimators) &&
        Customers.SetEquals(other.Customers) &&
        Outcomes.SetEquals(other.Outcomes) &&
        Month == other.Month;

    public override int GetHashCode() => HashCode.Combine(Estimators.Count, Customers.Count, Outcomes.Count, Month);
}
