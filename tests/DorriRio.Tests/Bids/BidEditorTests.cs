/*
 * Tests the bid editor's operations through BidsViewModelBase, using the Editor subclass, against
 * a fresh in-process API. xUnit makes a new class instance for each test and calls InitializeAsync
 * before the test and DisposeAsync after it, so every test gets its own server, locator and
 * function services. Each test saves a small bid with SavedBid and loads it by number into a new
 * editor. It then runs one operation (recalculate and save, save as, save revision, paste, or make
 * a job) and checks the result by reading back through BidFunctionService, so the checks cover
 * what reached the server.
 */
using System.Net.Http.Headers;
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Dorririo.Api;
using Dorririo.ViewModels.Abstractions;
using Dorririo.ViewModels.Bids;
using DorriRio.Tests.Documents;
using DorriRio.Tests.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Kiota.Abstractions;

namespace DorriRio.Tests.Bids;

/// <summary>
/// The bid editor's jobs through the shared bid rules (001 BidsViewModelBase over 011), against the
/// API replacement started in process.
/// </summary>
[Collection(ApiTests.Collection)]
public class BidEditorTests : IAsyncLifetime
{
    /// <summary>
    /// The same secret both starts the server and makes the test token in ApiSession.StartAsync.
    /// </summary>
    const string Secret = "bid-editor-tests-secret";
    ApiSession _api = null!;
    ILocator _loc = null!;
    ApiTokens _tokens = null!;
    BidFunctionService _bids = null!;
    JobFunctionService _jobs = null!;

    /// <summary>
    /// The session is started first because both function services need its locator and tokens.
    /// </summary>
    public async Task InitializeAsync()
    {
        _api = await ApiSession.StartAsync(Secret);
        (_loc, _tokens) = (_api.Locator, _api.Tokens);

        _bids = new BidFunctionService(_tokens, _loc);
        _jobs = new JobFunctionService(_tokens, _loc);
    }

    public async Task DisposeAsync()
    {
        await _api.DisposeAsync();
    }

    /// <summary>
    /// A new editor for each test, so no loaded bid or repository carries over between tests.
    /// </summary>
    Editor NewEditor() => new(_loc, _bids, _jobs);

    /// <summary>
    /// The id is set before saving so that child documents can refer to their parent's Id while the
    /// tree is built, as SavedBid does. The same instance is returned so the call can wrap an
    /// object initializer.
    /// </summary>
    static T New<T>(T doc) where T : TDocument
    {
        doc.SetNewId();
        return doc;
    }

    /// <summary>A saved bid with one price, a group of 2 and a part of 3 at 10.00 each.</summary>
    async Task<(bid Bid, bidGroup Group, bidPart Part)> SavedBid()
    {
        // Only the bid comes from GetNewBid; its number is used later by the tests to look it up.
        var b = await _bids.GetNewBid();
        b.name = "Stair rails";
        await _bids.SaveDocument(b);
        // The tree is bid, then price (parentId is the bid), then group (parentId is the price),
        // then part (parentId is the group). Group and part also carry bidId and priceId directly.
        var price = New(new bidPrice { bidId = b.Id, parentId = b.Id, Name = "Base Price", IncludeInBase = true, IsActive = true });
        var group = New(new bidGroup { bidId = b.Id, priceId = price.Id, parentId = price.Id, quan = 2, mark = "Rails", IsActive = true });
        var part = New(new bidPart { bidId = b.Id, priceId = price.Id, parentId = group.Id, quanPer = 3, type = "PL", size = "1/4x4", costdesig = costdesig.EA, costper = 10m });
        // The documents are saved parent first, price, group and then part, after the bid itself.
        await _bids.SaveDocument(price);
        await _bids.SaveDocument(group);
        await _bids.SaveDocument(part);
        return (b, group, part);
    }

    [Fact]
    public async Task Opening_a_bid_by_number_loads_its_prices_groups_and_parts_into_its_repository()
    {
        var (saved, group, part) = await SavedBid();
        var editor = NewEditor();

        // The bid is opened by number, not by Id, so the lookup by number is exercised as well as
        // the loading of the tree.
        await editor.LoadBidByNumberAsync(saved.number);

        Assert.Equal(saved.Id, editor.CurrentBid!.Id);
        Assert.NotNull(editor.Repository!.Item<bidGroup>(group.Id));
        // The part's quanPer of 3 is read from the editor's repository, which shows the part came
        // through loading and not just its id.
        Assert.Equal(3, editor.Repository.Item<bidPart>(part.Id).quanPer);
        Assert.Null(editor.LoadMessage);
    }

    [Fact]
    public async Task A_recalculated_bid_is_saved_with_its_totals()
    {
        var (saved, _, part) = await SavedBid();
        var editor = NewEditor();
        await editor.LoadBidByNumberAsync(saved.number);

        // The recalculation runs on the editor's repository with an empty catalog, and SaveAsync
        // then persists it. Reloading through LoadBid shows that the totals were stored, not only
        // computed in memory.
        await editor.RecalculateAsync();
        await editor.SaveAsync();

        var reloaded = (await _bids.LoadBid(saved.Id)).ToList();
        Assert.Equal(60m, reloaded.OfType<bidPart>().Single(p => p.Id == part.Id).totalcost);   // 3 x 2 x 10.00
        // The bid has one price, one group and one part, so the grand total equals that part's
        // 60.00.
        Assert.Equal(60m, reloaded.OfType<bid>().Single().grandtotal);
    }

    [Fact]
    public async Task Save_as_makes_a_new_bid_number_with_a_copy_of_the_takeoff()
    {
        var (saved, _, _) = await SavedBid();
        var editor = NewEditor();
        await editor.LoadBidByNumberAsync(saved.number);

        // The new bid number is returned, or null when nothing was saved, which is why it is
        // checked before use.
        var number = await editor.SaveAsAsync();

        Assert.NotNull(number);
        Assert.NotEqual(saved.number, number);
        // The copy is found by its new number; the checks then trace it back to the source through
        // originalBidId.
        var copy = await _bids.GetBid(number!);
        var rows = (await _bids.LoadBid(copy.Id)).ToList();
        Assert.Equal("Stair rails", copy.name);
        Assert.Equal(saved.Id, copy.originalBidId);
        Assert.False(copy.IsRevision);
        Assert.Single(rows.OfType<bidPart>());
        // Every bid item in the copy carries the copy's Id, so the takeoff was duplicated under
        // the new bid rather than shared with the original.
        Assert.All(rows.OfType<IBidItem>(), r => Assert.Equal(copy.Id, r.bidId));
    }

    [Fact]
    public async Task Save_revision_supersedes_the_bid_and_copies_it_under_the_next_revision_number()
    {
        var (saved, _, _) = await SavedBid();
        var editor = NewEditor();
        await editor.LoadBidByNumberAsync(saved.number);

        var number = await editor.SaveRevisionAsync();

        Assert.NotNull(number);
        // The revision number begins with the original number. The original is then re-read to
        // show it was marked SUPERSEDED on the server.
        Assert.StartsWith(saved.number, number);
        var revision = await _bids.GetBid(number!);
        Assert.True(revision.IsRevision);
        Assert.Equal(BidStatus.NEW, revision.Status);
        Assert.Equal(BidStatus.SUPERSEDED, (await _bids.GetBid(saved.number)).Status);
        Assert.Single((await _bids.LoadBid(revision.Id)).OfType<bidGroup>());
    }

    [Fact]
    public async Task A_part_pasted_into_another_group_is_a_new_part_of_the_same_bid()
    {
        var (saved, group, part) = await SavedBid();
        var editor = NewEditor();
        await editor.LoadBidByNumberAsync(saved.number);
        var rep = editor.Repository!;
        // The target group is added only to the editor's repository with StoreNew and is never
        // saved. The paste therefore works entirely in memory.
        var target = rep.StoreNew(New(new bidGroup { bidId = saved.Id, priceId = group.priceId, parentId = group.priceId, quan = 1, mark = "Posts" }));

        // The copy service works on the editor's repository as the session's current user, and the
        // part is taken from that same repository.
        var pasted = await new BidCopyService(_loc, rep, _loc.Current.CurrentUser()!).PasteItemAsync(rep.Item<bidPart>(part.Id), target, false);

        var copy = Assert.IsType<bidPart>(pasted);
        Assert.NotEqual(part.Id, copy.Id);
        // The pasted part is under the target group and in the same bid, and it has a new Id.
        Assert.Equal((target.Id, saved.Id), (copy.parentId, copy.bidId));
        Assert.Equal(("PL", 3), (copy.type, copy.quanPer));
        // The original part is still under its first group, which shows that the paste copied the
        // part and did not move it.
        Assert.Equal(group.Id, rep.Item<bidPart>(part.Id).parentId);
    }

    [Fact]
    public async Task Making_a_job_from_a_bid_creates_the_job_and_links_the_bid_to_it()
    {
        var (saved, _, _) = await SavedBid();
        var editor = NewEditor();
        await editor.LoadBidByNumberAsync(saved.number);

        // Returns the new job, or null when no job was made, which is why it is checked before its
        // fields are read.
        var job = await editor.CreateJobFromBidAsync();

        Assert.NotNull(job);
        Assert.Equal("Stair rails", job!.name);
        var linked = await _bids.GetBid(saved.number);
        // Exactly one job link is expected, and it must name both the new job's Id and its number.
        var link = Assert.Single(linked.jobLinks);
        Assert.Equal((job.Id, job.number), (link.jobId, link.jobNumber));
        Assert.Equal(saved.Id, job.bidId);
        Assert.Equal(BidStatus.AWARDED, linked.Status);
        // The notice is found because Editor passes a Notices instance as the notifier, and it
        // records every message it receives.
        Assert.Contains(editor.Notices, n => n.StartsWith("Created job"));
    }

    /// <summary>The shared bid rules as a host runs them; recalculation runs on the bid's own repository.</summary>
    sealed class Editor(ILocator loc, BidFunctionService bids, JobFunctionService jobs)
        : BidsViewModelBase(loc, bids, jobs, new InternalClipboardService(), new MapService(), new NoBrowser(), new Notices())
    {
        /// <summary>
        /// The cast holds because the constructor hands the base class a Notices instance as its
        /// notifier.
        /// </summary>
        public List<string> Notices => ((Notices)Notifier).All;

        /// <summary>
        /// Makes the protected recalculation callable by the tests.
        /// </summary>
        public Task RecalculateAsync() => RecalcCurrentBidCoreAsync();

        /// <summary>
        /// Recalculates the loaded bid with BidRecalculation directly on its repository, using an
        /// empty catalog and no UI host. When no bid is loaded, it does nothing.
        /// </summary>
        protected override Task RecalcCurrentBidCoreAsync() =>
            CurrentBid is null ? Task.CompletedTask : BidRecalculation.ProcessAsync(Repository!, CurrentBid, EmptyCatalog.Create());

        /// <summary>
        /// Clipboard text is dropped, so the tests never touch the system clipboard.
        /// </summary>
        protected override Task CopyTextToClipboardAsync(string text) => Task.CompletedTask;
    }

    sealed class Notices : IUiNotifier
    {
        /// <summary>
        /// Messages of every kind go into one list in arrival order, without their level, so tests
        /// can only tell them apart by text.
        /// </summary>
        public List<string> All { get; } = [];
        public void Success(string message) => All.Add(message);
        public void Error(string message) => All.Add(message);
        public void Info(string message) => All.Add(message);
        public void Warning(string message) => All.Add(message);
    }

    sealed class NoBrowser : IBrowserService
    {
        /// <summary>
        /// Does nothing, so no browser opens during the tests.
        /// </summary>
        public void OpenUrl(string url) { }
    }
}
