using Cards.Documents;
using Cards.Services;

namespace Dorririo.UI.Bids.Recap;

/// <summary>Pulls the raw rows the recap is built from.</summary>
public sealed class BidRecapDataSource(
    BidFunctionService bids,
    JobFunctionService jobs,
    IUserService users) : IBidRecapDataSource
{
    /// <summary>
    /// Bids are pulled two ways: the period's by date, and the ones named by awards but missing from that, by
    /// number. The number list is split into batches of this size.
    /// </summary>
    public const int LoadBidsBatchSize = 100;

    public async Task<BidRecapData> LoadAsync(DateTime from, DateTime to)
    {
        // Dropping the time keeps the bid query and the InRange day comparison on whole days.
        from = from.Date;
        to = to.Date;

        var bidsTask = bids.FindBids(new BidQueryParameters
        {
            Date = new DateRange
            {
                Type = DateRangeType.RANGE,
                Start = from,
                End = to.AddDays(1).AddTicks(-1),
            },
        });

        // To is a date, not a moment: the awards run to the last tick of that day.
        var awardsTask = jobs.LoadPrices(from, to.AddDays(1).AddTicks(-1));
        var usersTask = users.Links();

        // The three loads run at the same time; a null from any of them is treated as an empty
        // list below.
        await Task.WhenAll(bidsTask, awardsTask, usersTask);

        var rows = ((await bidsTask) ?? Array.Empty<bid>()).ToList();
        var awardRows = ((await awardsTask) ?? Array.Empty<jobExtra>()).ToList();

        // Awards can name bids the date query did not return; those are fetched by number.
        var missing = BidRecapRowBuilder.MissingAwardBidIds(rows, awardRows);
        var awardBids = new List<bid>();

        // Fetching by number in batches keeps each request to at most LoadBidsBatchSize numbers,
        // e.g. 250 missing numbers take three calls of 100, 100 and 50. An empty list makes no
        // call.
        foreach (var batch in missing.Chunk(LoadBidsBatchSize))
        {
            awardBids.AddRange(await bids.LoadBids(batch) ?? Array.Empty<bid>());
        }

        return BidRecapRowBuilder.Build(from, to, rows, awardRows, awardBids, ((await usersTask) ?? Array.Empty<UserLink>()).ToList());
    }
}
