/*
 * Runs the services against the LiveApi fixture, a local server shared by the class through
 * IClassFixture. SignedInServicesTests supplies Get, which resolves a service, and Saved, which
 * stores a document and returns it with its assigned Id. The assertions check real round trips:
 * ids assigned on save, server-side matching, continuation paging, merging after an etag conflict,
 * deleting a job with its children, and job numbering. Each test seeds only what it needs, so
 * exact counts such as Assert.Single depend on the test starting with no other data.
 */
using System.Net;
using Cards.Documents;
using Cards.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Services;

/// <summary>
/// The services' own calls against the API replacement running on this machine: each test signs in as the
/// program does (its user from GetUser) in a company of its own and seeds what it needs through the services.
/// </summary>
[Collection(ApiTests.Collection)]
public class LiveApiTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    [Fact]
    public async Task Saved_job_is_found_by_number_and_search_and_loads_with_its_tree()
    {
        var jobs = Get<JobFunctionService>();
        // The second job shares the first's number as a prefix and has a different status, so it
        // can be told apart by both number and status searches.
        var j = await Saved(new job { number = "21-300", name = "Warehouse", Status = JobStatus.FABRICATE });
        await Saved(new job { number = "21-300x01", name = "Warehouse extra", Status = JobStatus.COMPLETED });
        await Saved(new jobBilling { jobId = j.Id, Amount = 100m });
        await Saved(new jobChangeOrder { jobId = j.Id, Price = 5m });

        Assert.StartsWith("job~", j.Id);
        Assert.Equal(j.Id, await jobs.JobId("21-300"));
        Assert.Equal("21-300", await jobs.JobNumber(j.Id));
        // The search text 21-300X finds 21-300x01 whatever the case, and does not find 21-300.
        Assert.Equal("21-300x01", Assert.Single(await jobs.FindJobs(new JobQueryParameters { Number = "21-300X" })).number);
        // ActiveJobs returns the FABRICATE job and leaves out the COMPLETED one.
        Assert.Equal("21-300", Assert.Single(await jobs.ActiveJobs()).number);
        Assert.Equal("21-300x01", Assert.Single(await jobs.FindJobs(new JobQueryParameters { Status = JobStatus.COMPLETED })).number);

        var tree = await jobs.LoadJobBilling(j.Id);
        // The type names are sorted because the server's row order is not part of the contract
        // being checked.
        Assert.Equal(new[] { "job", "jobBilling", "jobChangeOrder" }, tree.Select(d => d.GetType().Name).Order());
        Assert.Equal(100m, tree.OfType<jobBilling>().Single().Amount);
    }

    [Fact]
    public async Task Stale_save_gets_412_and_is_merged_with_the_servers_copy_and_saved()
    {
        var jobs = Get<JobFunctionService>();
        var j = await Saved(new job { number = "21-400", name = "Before" });
        // Two separate loads give two copies that hold the same etag.
        var mine = await jobs.LoadJobById(j.Id);
        var theirs = await jobs.LoadJobById(j.Id);

        theirs.name = "Renamed elsewhere";
        // Saving theirs moves the server's etag past the one mine still holds.
        await Saved(theirs);
        mine.engineer = "Ortiz";
        // The stale save is merged with the server's copy and saved again, so the caller still
        // sees OK.
        var (status, _, ok) = await jobs.SaveDocument(mine);

        Assert.Equal((HttpStatusCode.OK, true), (status, ok));
        var now = await jobs.LoadJobById(j.Id);
        // Both edits survive: the rename made through theirs and the engineer set on mine.
        Assert.Equal(("Renamed elsewhere", "Ortiz"), (now.name, now.engineer));
        // mine is updated in place with the etag of the final save.
        Assert.Equal(now.ETag, mine.ETag);
    }

    [Fact]
    public async Task Typed_query_filters_and_pages_with_the_servers_continuation()
    {
        // Bob SMITH checks case-insensitive matching; Dee Jones must not match.
        foreach (var name in new[] { "Ann Smith", "Bob SMITH", "Cy Smith", "Dee Jones" })
            await Saved(new WelderQualification { Name = name });

        // A page size of 2 with three matches gives pages of 2 and 1, then an empty call.
        var pages = Get<WelderQualificationService>().PagedQuery("Smith", 2);
        var first = (await pages.ExecuteNext()).ToList();
        var second = (await pages.ExecuteNext()).ToList();

        Assert.Equal((2, 1), (first.Count, second.Count));
        Assert.Equal(new[] { "Ann Smith", "Bob SMITH", "Cy Smith" }, first.Concat(second).Select(w => w.Name).Order());
        Assert.Empty(await pages.ExecuteNext());
    }

    [Fact]
    public async Task Deleting_a_job_takes_its_tree_and_leaves_other_jobs_alone()
    {
        var jobs = Get<JobFunctionService>();
        var j = await Saved(new job { number = "21-500" });
        var other = await Saved(new job { number = "21-501" });
        await Saved(new jobBilling { jobId = j.Id });
        var kept = await Saved(new jobBilling { jobId = other.Id });

        // Deleting the job takes its billing with it; the second delete returns false because the
        // job is gone.
        Assert.True(await jobs.DeleteJob(j));
        Assert.Empty(await jobs.LoadJob(j.Id));
        Assert.False(await jobs.DeleteJob(j));

        // DeleteAsync returning true shows the other job's billing survived the first delete, and
        // the other job itself is still present afterwards.
        Assert.True(await jobs.DeleteAsync(kept));
        Assert.Equal(new[] { "job" }, (await jobs.LoadJob(other.Id)).Select(d => d.GetType().Name));
    }

    [Fact]
    public async Task New_jobs_come_numbered_in_turn_for_the_year()
    {
        var jobs = Get<JobFunctionService>();
        // The expected numbers are the two-digit year, dash, and a three-digit sequence; for
        // example, a yy of 7 formats as 07.
        var yy = DateTime.Now.Year % 100;

        var first = await jobs.GetNewJob();
        await Saved(first);
        // The second number follows the first once the first has been saved.
        var second = await jobs.GetNewJob();

        Assert.Equal(($"{yy:00}-001", $"{yy:00}-002"), (first.number, second.number));
        Assert.NotEqual(first.Id, second.Id);
        Assert.Equal(first.Id, await jobs.JobId(first.number));
        // GetNewJob does not store a job: only the saved first number resolves to an id.
        Assert.Null(await jobs.JobId(second.number));
    }

    [Fact]
    public async Task Shipper_items_prices_billings_and_tickets_load_for_their_job_and_week()
    {
        await Saved(new shipperitem { number = 120, mark = "B1" });
        await Saved(new shipperitem { number = 121, mark = "B2" });
        // Only the item with shipper number 120 comes back.
        Assert.Equal("B1", Assert.Single(await Get<ShipperService>().LoadShipperItems(120)).mark);

        await Saved(new jobExtra { jobId = "job~1", BidNo = "26001" });
        await Saved(new jobExtra { jobId = "job~2", BidNo = "26002" });
        await Saved(new jobExtra { jobId = "job~3", BidNo = "26003" });
        // Only the jobExtra rows for the listed job ids come back.
        Assert.Equal(new[] { "26001", "26002" }, (await Get<JobExtraService>().LoadJobs(["job~1", "job~2"])).Select(e => e.BidNo).Order());

        DateTime jan15 = new(2026, 1, 15), feb2 = new(2026, 2, 2);
        await Saved(new jobBilling { jobNumber = "21-300", Balance = 10m, DateBilled = jan15, Amount = 1m });
        await Saved(new jobBilling { jobNumber = "21-300", Balance = 0m, DateBilled = jan15, Amount = 2m });
        await Saved(new jobBilling { jobNumber = "21-300", Balance = 5m, DateBilled = feb2, Amount = 3m });
        await Saved(new jobBilling { jobNumber = "22-100", Balance = 5m, DateBilled = jan15, Amount = 4m });
        var january = new DateRange { Start = new DateTime(2026, 1, 1), End = new DateTime(2026, 1, 31), Type = DateRangeType.RANGE };
        // Only the first billing qualifies: the second has Balance 0, the third was billed in
        // February and the fourth belongs to another job; 21-3 matches 21-300 as partial text.
        Assert.Equal(1m, Assert.Single(await Get<JobBillingService>().LoadSearch("21-3", false, january)).Amount);

        await Saved(new TimeTicket { Job = "21-300", WeekEndingDate = 20260103, TimeIn = new DateTime(2026, 1, 2) });
        await Saved(new TimeTicket { Job = "21-301", WeekEndingDate = 20260110, TimeIn = new DateTime(2026, 1, 9) });
        // Only the ticket whose WeekEndingDate equals the given integer is returned.
        Assert.Equal("21-300", Assert.Single(await Get<TimeTicketService>().TicketsByWeekEnding(20260103)).Job);
    }
}
