/*
 * Recalculates a one-part bid, stores it with a job, builds the job's schedule of values from the
 * price, and attaches a NOTACCEPTED extra price for that bid price to an extra of the job.
 * Updating the schedule through the price's view model then removes the schedule entry for that
 * price together with the groups and parts under it. The price has to be stored as new before the
 * update so it can be found through the locator.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Documents;
using DorriRio.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Jobs;

/// <summary>
/// The job price rows of Job Info's extras and the SOV editor: a price's type decides whether it
/// keeps its entry in the job's schedule of values.
/// </summary>
public class JobExtraPriceTests
{
    [Fact]
    public async Task A_job_price_no_longer_accepted_loses_its_schedule_of_values_entry_with_everything_under_it()
    {
        var loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService(), s => s.LoadModule<DocumentModule>());
        loc.Current.GetRequiredService<ActiveData>().SetUser(new user { Id = "user~1", IsActive = true });
        var rep = loc.Repository();
        var b = New(new bid());
        var bp = New(new bidPrice { bidId = b.Id, parentId = b.Id, IncludeInBase = true });
        var group = New(new bidGroup { bidId = b.Id, parentId = bp.Id, quan = 1 });
        var part = New(new bidPart { bidId = b.Id, parentId = group.Id, quanPer = 1, costdesig = costdesig.EA, costper = 100m });
        TDocument[] docs = [b, bp, group, part];
        await BidRecalculation.PrepareAsync(docs, b, EmptyCatalog.Create(), loc);
        rep.StoreItems(docs);
        var j = New(new job());
        rep.StoreItem(j);
        var sov = j.MakeSOV(b, rep);
        sov.RefreshSOV(bp, false, loc);
        var extra = New(new jobExtra { jobId = j.Id, sovId = sov.Id });
        var price = New(new jobExtraPrice { bidPriceId = bp.Id, PriceType = ExtraPriceType.NOTACCEPTED });
        extra.Prices.Add(price);
        rep.StoreItem(extra);
        rep.StoreNew(price);
        // The schedule entry exists before the update, so its absence afterwards is caused by the
        // update.
        Assert.NotNull(price.GetSOVPrice(loc));

        // The calculator is built on the same repository and the empty catalogue, so no material
        // sizes change the costs.
        await new JobExtraPriceViewModel(price, loc, new SOVCalculator(rep, EmptyCatalog.Create())).UpdateSOV(extra, price);

        Assert.Null(price.GetSOVPrice(loc));
        // The schedule groups and parts of this job are gone as well, not just the price entry.
        Assert.Empty(loc.CacheQuery<sovGroup>(g => g.jobId == j.Id));
        Assert.Empty(loc.CacheQuery<sovPart>(p => p.jobId == j.Id));
    }

    /// <summary>
    /// Same Id helper as the other tests, but for any BaseDocument, calling SetNewId through
    /// IDocument.
    /// </summary>
    static T New<T>(T doc) where T : BaseDocument
    {
        ((IDocument)doc).SetNewId();
        return doc;
    }
}
