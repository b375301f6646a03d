/*
 * Keeps the rows dated within the data's From to To range that pass the filter, then sums bid and
 * award amounts and counts overall, per estimator, per customer, per outcome and per month. Bids
 * and awards are summed in separate passes. An estimator's or customer's award figures therefore
 * come only from award rows, and its bid figures only from bid rows. The public Months overload
 * rebuilds the monthly series with the month filter removed. ListRows flattens a result's bids or
 * awards into a single row shape.
 */
namespace Dorririo.UI.Bids.Recap;

/// <summary>
/// Computes a recap from raw rows. Bid amounts and award amounts are summed per estimator, per customer, per
/// month and per outcome.
/// </summary>
public static class BidRecapCalculator
{
    public static BidRecapResult Calculate(BidRecapData data, BidRecapFilter filter)
    {
        ArgumentNullException.ThrowIfNull(data);
        // A null filter acts as None, so every row in the date range is kept.
        filter ??= BidRecapFilter.None;

        // Both lists are materialised because each is read several times: by the sums, by Months
        // and by the final sort.
        var bids = data.Bids.Where(b => InRange(data, b.Date) && filter.Matches(b)).ToList();
        var awards = data.Awards.Where(a => InRange(data, a.Date) && filter.Matches(a)).ToList();

        // Keys are compared ordinally, so keys that differ only in case make separate rows, even
        // though names are later sorted ignoring case.
        var estimators = new Dictionary<string, Accumulator>(StringComparer.Ordinal);
        var customers = new Dictionary<string, Accumulator>(StringComparer.Ordinal);
        // Only bids feed this map; awards never do, so the Awarded outcome counts bids whose own
        // status maps to Awarded.
        var outcomes = new Dictionary<BidRecapOutcome, (int Count, decimal Amount)>();
        // The totals accumulator is never turned into a keyed row, so its key and name stay empty.
        var totals = new Accumulator("", "");

        foreach (var bid in bids)
        {
            totals.AddBid(bid.Amount);
            Get(estimators, bid.EstimatorKey, bid.Estimator).AddBid(bid.Amount);
            Get(customers, bid.CustomerKey, bid.Customer).AddBid(bid.Amount);
            // A missing outcome yields the default (0, 0m), so the first bid with that outcome
            // stores (1, its amount).
            outcomes.TryGetValue(bid.Outcome, out var outcome);
            outcomes[bid.Outcome] = (outcome.Count + 1, outcome.Amount + bid.Amount);
        }

        foreach (var award in awards)
        {
            totals.AddAward(award.Amount);
            // An award can create an estimator or customer entry on its own, which gives a row
            // with zero bid amount and count but nonzero award figures.
            Get(estimators, award.EstimatorKey, award.Estimator).AddAward(award.Amount);
            Get(customers, award.CustomerKey, award.Customer).AddAward(award.Amount);
        }

        // Estimators and customers sort by bid amount, then award amount, both descending, then by
        // name ignoring case; among estimators, unassigned ones come after the rest on ties.
        // Outcome rows follow the order in BidRecapOutcomes.All, and an outcome with no bids gets
        // a zero row. Bid and award lists are newest first.
        return new BidRecapResult
        {
            Totals = totals.ToFigures(),
            Estimators = estimators.Values
                .Select(e => new BidRecapEstimatorRow
                {
                    Key = e.Key,
                    Estimator = e.Name,
                    Amount = e.Amount,
                    BidCount = e.BidCount,
                    AmountAwarded = e.AmountAwarded,
                    BidsAwarded = e.BidsAwarded,
                })
                .OrderByDescending(e => e.Amount)
                .ThenByDescending(e => e.AmountAwarded)
                .ThenBy(e => e.IsUnassigned)
                .ThenBy(e => e.Estimator, StringComparer.OrdinalIgnoreCase)
                .ToList(),
            Customers = customers.Values
                .Select(c => new BidRecapCustomerRow
                {
                    Key = c.Key,
                    Customer = c.Name,
                    Amount = c.Amount,
                    BidCount = c.BidCount,
                    AmountAwarded = c.AmountAwarded,
                    BidsAwarded = c.BidsAwarded,
                })
                .OrderByDescending(c => c.Amount)
                .ThenByDescending(c => c.AmountAwarded)
                .ThenBy(c => c.Customer, StringComparer.OrdinalIgnoreCase)
                .ToList(),
            Months = Months(data, bids, awards),
            Outcomes = BidRecapOutcomes.All.Select(outcome => outcomes.TryGetValue(outcome, out var row)
                ? new BidRecapOutcomeRow(outcome, row.Count, row.Amount)
                : new BidRecapOutcomeRow(outcome, 0, 0m)).ToList(),
            Bids = bids
                .OrderByDescending(b => b.Date)
                .ThenBy(b => b.Number, StringComparer.OrdinalIgnoreCase)
                .ToList(),
            Awards = awards
                .OrderByDescending(a => a.Date)
                .ThenBy(a => a.BidNumber, StringComparer.OrdinalIgnoreCase)
                .ToList(),
        };
    }

    /// <summary>
    /// The bid-versus-award series, monthly and unfiltered by month. Each side of each row is filtered on its
    /// own date.
    /// </summary>
    public static IReadOnlyList<BidRecapMonthRow> Months(BidRecapData data, BidRecapFilter filter)
    {
        // The with copy keeps the estimator, customer and outcome filters but clears Month, so the
        // chart still shows every month when one month is selected.
        var withoutMonth = (filter ?? BidRecapFilter.None) with { Month = null };
        return Months(
            data,
            data.Bids.Where(b => InRange(data, b.Date) && withoutMonth.Matches(b)),
            data.Awards.Where(a => InRange(data, a.Date) && withoutMonth.Matches(a)));
    }

    private static List<BidRecapMonthRow> Months(
        BidRecapData data,
        IEnumerable<BidRecapBid> bids,
        IEnumerable<BidRecapAward> awards)
    {
        // The sorted dictionary returns months in BidRecapMonth's own order, whatever order the
        // rows arrive in.
        var months = new SortedDictionary<BidRecapMonth, (decimal BidAmount, int BidCount, decimal AmountAwarded, int BidsAwarded)>();

        // When To is before From no empty months are seeded, and only months that have rows
        // appear.
        if (data.To >= data.From)
        {
            // Every month from the one containing From up to the one containing To gets a row, even an empty one.
            var end = BidRecapMonth.Of(data.To);
            // For example, From 15 January and To 3 March seed January, February and March, even
            // if February has no rows.
            for (var month = BidRecapMonth.Of(data.From); month.CompareTo(end) <= 0; month = month.Next())
            {
                months[month] = default;
            }
        }

        foreach (var bid in bids)
        {
            var month = BidRecapMonth.Of(bid.Date);
            months.TryGetValue(month, out var row);
            months[month] = (row.BidAmount + bid.Amount, row.BidCount + 1, row.AmountAwarded, row.BidsAwarded);
        }

        foreach (var award in awards)
        {
            var month = BidRecapMonth.Of(award.Date);
            months.TryGetValue(month, out var row);
            // An award changes only the award side of its month; the bid side is copied unchanged.
            months[month] = (row.BidAmount, row.BidCount, row.AmountAwarded + award.Amount, row.BidsAwarded + 1);
        }

        return months
            .Select(kv => new BidRecapMonthRow(kv.Key, kv.Value.BidAmount, kv.Value.BidCount, kv.Value.AmountAwarded, kv.Value.BidsAwarded))
            .ToList();
    }

    /// <summary>The list behind the totals card: every bid or every award, as one shape.</summary>
    public static IReadOnlyList<BidRecapListRow> ListRows(BidRecapResult result, BidRecapListKind kind)
    {
        // Any kind other than Awards lists bids. Award rows carry the label "Awarded" and their
        // job number, while bid rows carry a status label and an empty job number.
        return kind == BidRecapListKind.Awards
            ? result.Awards.Select(a => new BidRecapListRow(
                a.BidNumber, a.Name, a.Customer, a.Estimator, a.Date, a.Amount, "Awarded", a.JobNumber)).ToList()
            : result.Bids.Select(b => new BidRecapListRow(
                b.Number, b.Name, b.Customer, b.Estimator, b.Date, b.Amount, StatusLabel(b.Status), "")).ToList();
    }

    /// <summary>The bid's state in plain words, falling back to its enum name for codes outside the documented range.</summary>
    public static string StatusLabel(Cards.Documents.BidStatus status) => Enum.IsDefined(status) ? Cards.Documents.DescritionGetter.GetDescription(status) : status.ToString();

    /// <summary>
    /// The row's time of day is dropped, and both bounds are inclusive, so a row at 23:59 on the To
    /// day counts.
    /// </summary>
    private static bool InRange(BidRecapData data, DateTime date)
    {
        var day = date.Date;
        return day >= data.From && day <= data.To;
    }

    /// <summary>
    /// The name given the first time a key is seen stays on the entry; later rows with the same key
    /// but a different name do not change it.
    /// </summary>
    private static Accumulator Get(Dictionary<string, Accumulator> map, string key, string name)
    {
        if (!map.TryGetValue(key, out var accumulator))
        {
            accumulator = new Accumulator(key, name);
            map[key] = accumulator;
        }

        return accumulator;
    }

    /// <summary>
    /// Holds one key's running sums. Amount and BidCount grow only through AddBid, while
    /// AmountAwarded and BidsAwarded grow only through AddAward.
    /// </summary>
    private sealed class Accumulator(string key, string name)
    {
        public string Key { get; } = key;
        public string Name { get; } = name;
        public decimal Amount { get; private set; }
        public int BidCount { get; private set; }
        public decimal AmountAwarded { get; private set; }
        public int BidsAwarded { get; private set; }

        public void AddBid(decimal amount)
        {
            Amount += amount;
            BidCount += 1;
        }

        public void AddAward(decimal amount)
        {
            AmountAwarded += amount;
            BidsAwarded += 1;
        }

        public BidRecapFigures ToFigures() => new()
        {
            Amount = Amount,
            BidCount = BidCount,
            AmountAwarded = AmountAwarded,
            BidsAwarded = BidsAwarded,
        };
    }
}
