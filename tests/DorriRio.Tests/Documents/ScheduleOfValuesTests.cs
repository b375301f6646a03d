/*
 * Builds a schedule of values for a job from a recalculated bid and checks that it mirrors the
 * bid's price, group and parts with their totals. Percent complete is pushed up from a part to its
 * group and price, weighted by each item's total. Setup loads the document module, sets an active
 * user and stores the bid tree and the job in the repository before the schedule is made and then
 * refreshed from the price. The bid tree is one price holding one group of quantity 2, with parts
 * added per test.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Documents;

public class ScheduleOfValuesTests
{
    readonly ILocator _loc;
    readonly IRepository _rep;
    readonly bid _bid = New(new bid());
    readonly bidPrice _price;
    readonly bidGroup _group;

    /// <summary>
    /// The bid, price and group Ids are set here before any part is built, because parts point at
    /// the group's Id.
    /// </summary>
    public ScheduleOfValuesTests()
    {
        _loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService(), s => s.LoadModule<DocumentModule>());
        _loc.Current.GetRequiredService<ActiveData>().SetUser(new user { Id = "user~1", IsActive = true });
        _rep = _loc.Repository();
        _price = New(new bidPrice { bidId = _bid.Id, parentId = _bid.Id, IncludeInBase = true });
        _group = New(new bidGroup { bidId = _bid.Id, parentId = _price.Id, quan = 2 });
    }

    static T New<T>(T doc) where T : TDocument
    {
        doc.SetNewId();
        return doc;
    }

    bidPart Part(decimal each) =>
        New(new bidPart { bidId = _bid.Id, parentId = _group.Id, quanPer = 1, costdesig = costdesig.EA, costper = each });

    /// <summary>
    /// The order matters: recalculating first gives the stored documents their totals, and the job
    /// must be stored before MakeSOV reads from the repository and RefreshSOV fills it from the
    /// price.
    /// </summary>
    async Task<jobSOV> BuildSov(params bidPart[] parts)
    {
        TDocument[] docs = [_bid, _price, _group, .. parts];
        await BidRecalculation.PrepareAsync(docs, _bid, EmptyCatalog.Create(), _loc);
        _rep.StoreItems(docs);
        var job = New(new job());
        _rep.StoreItem(job);
        var sov = job.MakeSOV(_bid, _rep);
        sov.RefreshSOV(_price, false, _loc);
        return sov;
    }

    [Fact]
    public async Task A_schedule_of_values_built_from_a_bid_mirrors_its_prices_groups_and_parts()
    {
        var sov = await BuildSov(Part(300m), Part(100m));

        using var prices = sov.SOVChildren(_loc);
        var price = Assert.IsType<sovPrice>(Assert.Single(prices));
        Assert.Equal(_price.Id, price.bidItemId);
        // The group quantity of 2 doubles each part: 2 x 300 + 2 x 100 = 800.
        Assert.Equal(800m, price.Calculation.Total);

        using var groups = price.SOVChildren(_loc);
        var group = Assert.IsType<sovGroup>(Assert.Single(groups));
        using var parts = group.SOVChildren(_loc);
        Assert.Equal(new[] { 200m, 600m }, parts.Select(p => p.Calculation.Total).OrderBy(t => t));
        // Every part in the schedule carries the job's Id.
        Assert.All(parts, p => Assert.Equal(sov.jobId, p.jobId));
    }

    [Fact]
    public async Task Percent_complete_rolls_up_weighted_by_each_items_total()
    {
        var sov = await BuildSov(Part(300m), Part(100m));
        var parts = _rep.NewItems<sovPart>().ToList();
        var big = parts.Single(p => p.Calculation.Total == 600m);

        big.PercentComplete = 1m;
        // Only the 600 item is done, so its group reads 600 / 800 = 0.75, and the price above it
        // reads the same.
        big.PushPercentageCompleteUp(_loc);

        Assert.Equal(0.75m, _rep.NewItems<sovGroup>().Single().PercentComplete);   // 600 of 800
        Assert.Equal(0.75m, _rep.NewItems<sovPrice>().Single().PercentComplete);
    }

    [Fact]
    public async Task Finished_statuses_count_as_done_and_a_new_item_as_not_started()
    {
        await BuildSov(Part(300m));
        var part = _rep.NewItems<sovPart>().Single();

        // COMPLETED and BILLED both count as fully done, and NEW counts as not started.
        Assert.Equal(1m, part.GetPercentageComplete(SOVStatus.COMPLETED, _loc));
        Assert.Equal(1m, part.GetPercentageComplete(SOVStatus.BILLED, _loc));
        Assert.Equal(0m, part.GetPercentageComplete(SOVStatus.NEW, _loc));
    }

    [Fact]
    public void Past_detailing_a_status_counts_the_whole_detailing_cost()
    {
        var sum = new RecalcSummary();
        // The detailing cost here is 10 percent of 1000, that is 100.
        sum.AddDetailing(new[] { new PercentTotal(0.1m, 1000m) });

        // At the DETAIL status half of that 100 counts, and at BACK the whole 100 counts.
        Assert.Equal(50m, (sum * SOVStatus.DETAIL).Detailing);
        Assert.Equal(100m, (sum * SOVStatus.BACK).Detailing);
    }
}
