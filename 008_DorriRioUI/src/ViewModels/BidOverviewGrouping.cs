/*
 * Builds one summary row per estimator id found in the bids or awarded jobs, with counts, totals
 * and averages for each, then sorts the rows by display name.
 */
using Cards.Documents;

namespace Dorririo.UI.ViewModels;

public static class BidOverviewGrouping
{
    public static IReadOnlyList<BidOverviewRow> Build(
        IEnumerable<bid> bids,
        IEnumerable<jobExtra> awarded,
        IReadOnlyDictionary<string, UserLink> users)
    {
        // Reuses the input when it is already a list, so each sequence is enumerated only once
        // despite the per-id filtering below.
        var bidList = bids as IReadOnlyList<bid> ?? bids.ToList();
        var awardedList = awarded as IReadOnlyList<jobExtra> ?? awarded.ToList();

        // A missing estimator gives a null id, which Distinct keeps once, so all such records
        // share one row with an empty name.
        var ids = bidList.Select(b => b.estimator?.Id)
            .Concat(awardedList.Select(a => a.estimator?.Id))
            .Distinct()
            .ToList();

        var rows = new List<BidOverviewRow>();

        foreach (var id in ids)
        {
            var theirBids = bidList.Where(b => b.estimator?.Id == id).ToList();
            var theirAwarded = awardedList.Where(a => a.estimator?.Id == id).ToList();

            rows.Add(new BidOverviewRow
            {
                Estimator = Name(id, users),
                BidCount = theirBids.Count,
                Amount = theirBids.Sum(b => b.grandtotal),
                AverageAmount = theirBids.Count == 0 ? 0 : theirBids.Average(b => b.grandtotal),
                BidsAwarded = theirAwarded.Count,
                AmountAwarded = theirAwarded.Sum(a => a.Price),
                AverageAwarded = theirAwarded.Count == 0 ? 0 : theirAwarded.Average(a => a.Price)
            });
        }

        return rows.OrderBy(r => r.Estimator, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static string Name(string? id, IReadOnlyDictionary<string, UserLink> users)
        => id is not null && users.TryGetValue(id, out var u)
            ? (u.DisplayName ?? "")
            : "";
}
