/*
 * Each test starts its own in-process API session with a fixed secret and builds a
 * JobFunctionService from that session's locator and tokens. It then drives the job calls the
 * screens make: numbering new jobs, searching and pinning, seeding requirements, importing jobs
 * and invoices from CSV, merging customers, summing hours by department, and registering the web
 * view model for sync. A test first saves its own documents through SavedJob or SaveDocument, then
 * checks what the services read back. xUnit builds a new instance for every test and runs
 * InitializeAsync before it and DisposeAsync after it, so sessions are never shared between tests.
 */
using System.Net.Http.Headers;
using Bunit;
using Calteto.Blazor;
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Dorririo.Api;
using DorriRio.Tests.Documents;
using DorriRio.Tests.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Kiota.Abstractions;
using MudBlazor;
using MudBlazor.Services;

namespace DorriRio.Tests.Jobs;

/// <summary>
/// The jobs the desktop job screens (Job Manager, Job Audit, customers, Job Info's labor tab) run
/// through the services, against the API replacement started in process.
/// </summary>
[Collection(ApiTests.Collection)]
public class JobScreensTests : IAsyncLifetime
{
    const string Secret = "job-screens-tests-secret";
    /// <summary>
    /// These fields are left as null! until InitializeAsync fills them, which happens before any
    /// test body runs.
    /// </summary>
    ApiSession _api = null!;
    ILocator _loc = null!;
    ApiTokens _tokens = null!;
    JobFunctionService _jobs = null!;

    public async Task InitializeAsync()
    {
        // The numbering test expects its first new job to get number 001 of the year, so it
        // depends on this session starting with no earlier jobs.
        _api = await ApiSession.StartAsync(Secret);
        (_loc, _tokens) = (_api.Locator, _api.Tokens);

        _jobs = new JobFunctionService(_tokens, _loc);
    }

    public async Task DisposeAsync()
    {
        // Disposing the session after each test keeps one test's jobs, pins and cards out of the
        // next.
        await _api.DisposeAsync();
    }

    /// <summary>
    /// Starts from the server's skeleton, so the job already has its number and job~ Id, then names
    /// it and saves it. It asserts on the third item of the save tuple, the saved flag, and returns
    /// the local object rather than a reloaded one.
    /// </summary>
    async Task<job> SavedJob(string name, bool active = true, business? customer = null)
    {
        var j = await _jobs.GetNewJob();
        j.name = name;
        // An inactive job is expressed only through the COMPLETED status, and the audit search
        // with Active = true leaves such jobs out.
        if (!active) j.Status = JobStatus.COMPLETED;
        if (customer != null) j.customer = customer;
        var (_, _, ok) = await _jobs.SaveDocument(j);
        Assert.True(ok);
        return j;
    }

    [Fact]
    public async Task A_new_job_comes_from_the_server_skeleton_with_the_next_number_of_the_year()
    {
        var first = await _jobs.GetNewJob();
        var second = await _jobs.GetNewJob();

        // The year is cut to two digits, so in 2026 the expected numbers are "26-001" and
        // "26-002".
        var yy = DateTime.Now.Year % 100;
        Assert.Equal($"{yy:00}-001", first.number);
        Assert.Equal($"{yy:00}-002", second.number);
        Assert.StartsWith("job~", first.Id);
        Assert.NotEqual(first.Id, second.Id);
    }

    [Fact]
    public async Task The_job_manager_finds_jobs_by_its_parameters_and_loads_only_my_pins()
    {
        // Two of the three names contain "stair" under different capitals, and the third job is
        // completed, so the name search and the active search give different counts.
        var rails = await SavedJob("Stair rails");
        await SavedJob("Canopy");
        await SavedJob("Old stair", active: false);
        // Both pins point at the same job but belong to different users, so LoadJobPins has to
        // filter by the signed-in test user and may return only the first pin.
        var mine = new jobPin { userId = TestSignIn.UserId, jobId = rails.Id };
        mine.SetNewId();
        var theirs = new jobPin { userId = "someone-else", jobId = rails.Id };
        theirs.SetNewId();
        await _jobs.SaveDocument(mine);
        await _jobs.SaveDocument(theirs);

        var stairs = await _jobs.FindJobs(new JobQueryParameters { Name = "stair" });
        var active = await _jobs.FindAuditJobs(new JobQueryParameters { Name = "stair", Active = true });
        var byNumber = await _jobs.FindJobs(new JobQueryParameters { Number = rails.number });
        var pins = await _jobs.LoadJobPins();

        // FindJobs ignores status and matches both stair jobs, while FindAuditJobs with Active =
        // true keeps only "Stair rails".
        Assert.Equal(2, stairs.Count());
        Assert.Equal(rails.Id, Assert.Single(active).Id);
        Assert.Equal("Stair rails", Assert.Single(byNumber).name);
        Assert.Equal(rails.Id, Assert.Single(pins).jobId);
        // JobId maps a job number back to its document Id, and the billing import relies on the
        // same lookup.
        Assert.Equal(rails.Id, (await _jobs.JobId(rails.number)));
    }

    [Fact]
    public async Task A_reopened_job_brings_back_its_requirements_and_notes_so_seeding_adds_only_the_missing_types()
    {
        var j = await SavedJob("Canopy");
        var insurance = JobRequirementCatalog.Create(j.Id, j.number, JobRequirementType.Insurance);
        var note = new jobNote { jobId = j.Id, Notes = "Call before delivery" };
        insurance.SetNewId();
        note.SetNewId();
        Assert.True((await _jobs.SaveDocument(insurance)).Item3);
        Assert.True((await _jobs.SaveDocument(note)).Item3);

        // What Job Info (desktop and web) loads when it opens a job.
        var loaded = (await _jobs.LoadJobBilling(j.Id)).ToList();

        // LoadJobBilling returns documents of several types in one sequence, so each kind is
        // picked out with OfType.
        Assert.Equal(insurance.Id, Assert.Single(loaded.OfType<jobRequirement>()).Id);
        Assert.Equal("Call before delivery", Assert.Single(loaded.OfType<jobNote>()).Notes);
        // MissingCommon builds one requirement for each Common type not already loaded. With
        // Insurance present it returns n − 1 requirements when Common holds n types.
        var seeded = JobRequirementCatalog.MissingCommon(j.Id, j.number, loaded.OfType<jobRequirement>());
        Assert.Equal(JobRequirementCatalog.Common.Length - 1, seeded.Count);
        Assert.DoesNotContain(seeded, r => r.RequirementType == JobRequirementType.Insurance);
    }

    [Fact]
    public async Task Imported_jobs_take_their_columns_through_the_mapping_and_replace_a_job_only_when_asked()
    {
        // The import screen's mapping: a column caption to the job member it fills (ConvertDictionary).
        var map = new Dictionary<string, (string, Action<job, object>)>
        {
            // Setters are null here, so each member is filled only by the name given. The CSV's
            // Notes column has no entry in the map.
            ["Job #"] = ("number", null!), ["Job Name"] = ("name", null!),
            ["Contract Amount"] = ("ContractAmount", null!), ["Date Written"] = ("date", null!),
        };
        // Parses the CSV text, splits it into rows and lets DataImporter turn each row into a job
        // using map.
        IEnumerable<job> Read(string csv) => new Cards.Documents.Tools.DataImporter<job>(new Cards.Documents.Tools.CSVData(csv, true).SplitData().ToList(), map).ImportData();
        async Task<bool[]> Import(string csv, bool overwrite)
        {
            var saved = new List<bool>();
            foreach (var j in Read(csv))
            {
                // Each imported job gets a fresh Id, yet the replacement later keeps the first
                // job's Id, so SaveIfNew matches an existing job by its number.
                j.SetNewId();
                saved.Add(await _jobs.SaveIfNew(j, overwrite));
            }
            return saved.ToArray();
        }

        // Both rows are new, so both saves report true, and "12500.50" and "2019-04-02" must be
        // read as a decimal and a date.
        Assert.Equal(new[] { true, true }, await Import("Job #,Job Name,Contract Amount,Date Written,Notes\n19-101,Canopy,12500.50,2019-04-02,x\n19-102,Stair,900,2019-05-01,y", false));
        var first = Assert.Single(await _jobs.FindJobs(new JobQueryParameters { Number = "19-101" }));
        // Only the date part is compared, so a time of day added on the way through does not
        // matter.
        Assert.Equal(("Canopy", 12500.50m, new DateTime(2019, 4, 2)), (first.name, first.ContractAmount, first.date!.Value.Date));

        // The number 19-101 is already stored and overwrite is false, so the save reports false
        // and the name stays "Canopy".
        Assert.Equal(new[] { false }, await Import("Job #,Job Name\n19-101,Canopy roof", false));
        Assert.Equal("Canopy", Assert.Single(await _jobs.FindJobs(new JobQueryParameters { Number = "19-101" })).name);

        // With overwrite true the same row replaces the stored job in place: there is still a
        // single 19-101, it keeps first.Id and it takes the new name.
        Assert.Equal(new[] { true }, await Import("Job #,Job Name\n19-101,Canopy roof", true));
        var replaced = Assert.Single(await _jobs.FindJobs(new JobQueryParameters { Number = "19-101" }));
        Assert.Equal((first.Id, "Canopy roof"), (replaced.Id, replaced.name));
    }

    [Fact]
    public async Task Imported_billings_find_their_job_through_the_mapped_job_column_and_replace_an_invoice_only_when_asked()
    {
        var j = await SavedJob("Canopy");
        var imports = new ImportBillingService(_tokens, _loc);
        // The billing import screen's mapping (ImportBillingViewModel): the job column is read through JobNo.
        var map = new Dictionary<string, (string, Action<jobBilling, object>)>
        {
            // The job column passes through JobNo.parse. The check on the stored invoice expects
            // jobNumber to equal j.number even though the column drops the hyphen, so for example
            // "26001" has to come back as "26-001".
            ["Job"] = ("jobNumber", (b, v) => b.jobNumber = Calteto.Tools.JobNo.parse((string)v).JobString),
            ["Invoice #"] = ("InvoiceNumber", null!), ["Amount"] = ("Amount", null!), ["Invoice Date"] = ("DateBilled", null!),
        };
        async Task<bool> Import(string line, bool overwrite)
        {
            // The header row is fixed and each call imports exactly one row, which Assert.Single
            // enforces.
            var csv = "Job,Invoice #,Amount,Invoice Date\n" + line;
            var b = Assert.Single(new Cards.Documents.Tools.DataImporter<jobBilling>(new Cards.Documents.Tools.CSVData(csv, true).SplitData().ToList(), map).ImportData());
            b.SetNewId();
            // The job Id is looked up from the normalized number, and that is what ties the
            // invoice to the job LoadJobBilling reads.
            b.jobId = await _jobs.JobId(b.jobNumber);
            return await imports.Import(b, overwrite);
        }
        // Asserting a single jobBilling also shows that a replaced invoice is not stored a second
        // time.
        async Task<jobBilling> Stored() => Assert.Single((await _jobs.LoadJobBilling(j.Id)).OfType<jobBilling>());
        var column = j.number.Replace("-", "");  // the accounting export writes the job without its hyphen

        Assert.True(await Import($"{column},INV-7,1250.75,2026-03-31", false));
        var first = await Stored();
        Assert.Equal((j.Id, j.number, "INV-7", 1250.75m, new DateTime(2026, 3, 31)), (first.jobId, first.jobNumber, first.InvoiceNumber, first.Amount, first.DateBilled.Date));

        // The same invoice number with overwrite false is refused and the stored amount stays
        // 1250.75. With overwrite true it is accepted, the Id stays the same and the amount
        // becomes 1300.
        Assert.False(await Import($"{column},INV-7,1300,2026-03-31", false));
        Assert.Equal(1250.75m, (await Stored()).Amount);
        Assert.True(await Import($"{column},INV-7,1300,2026-03-31", true));
        Assert.Equal((first.Id, 1300m), ((await Stored()).Id, (await Stored()).Amount));
    }

    [Fact]
    public async Task Merging_a_customer_moves_its_jobs_to_the_kept_customer_and_removes_it()
    {
        var businesses = new BusinessFunctionService(_tokens, _loc);
        var keep = new business { name = "Acme Steel", IsCustomer = true };
        keep.SetNewId();
        var old = new business { name = "ACME Steel Inc", IsCustomer = true };
        old.SetNewId();
        Assert.True((await businesses.SaveDocument(keep)).Item3);
        Assert.True((await businesses.SaveDocument(old)).Item3);
        // The job is saved with the customer that is about to be merged away, so the move to the
        // kept customer can be seen on reload.
        var j = await SavedJob("Canopy", customer: old);

        var result = await businesses.MergeAsync(keep, old);

        Assert.True(result.Succeeded, result.Message);
        // MergeAsync takes the kept customer first and the removed one second, and it reports the
        // Id it deleted.
        Assert.Equal(old.Id, result.DeletedId);
        var reloaded = Assert.Single(await _jobs.FindJobs(new JobQueryParameters { Number = j.number }));
        Assert.Equal(keep.Id, reloaded.customer!.Id);
        // Merging a customer into itself is refused.
        Assert.False((await businesses.MergeAsync(keep, keep)).Succeeded);
    }

    [Fact]
    public async Task Job_hours_sum_per_department_from_stored_time_cards_up_to_the_date()
    {
        var j = await SavedJob("Canopy");
        // Cards carry the job number, not its Id, and GetHours is called with that number.
        timecard Card(string dept, DateTime day, decimal hours, decimal ot = 0m)
        {
            var t = new timecard { Job = j.number, Department = dept, TimeIn = day, Hours = hours, OtHours = ot };
            t.SetNewId();
            return t;
        }
        foreach (var t in new[]
                 {
                     Card("Shop Fab", new DateTime(2026, 3, 2), 8m, 2m), Card("Shop Fab", new DateTime(2026, 3, 3), 6m),
                     Card("Field", new DateTime(2026, 3, 3), 4m), Card("Field", new DateTime(2026, 4, 1), 9m),
                 })
            Assert.True((await _jobs.SaveDocument(t)).Item3);

        // Only cards with TimeIn on or before March 31 are counted, and overtime hours are added
        // into their department's total.
        var hours = await new JobHoursService(_tokens, _loc).GetHours(j.number, new DateTime(2026, 3, 31));

        Assert.Equal(16m, hours.TotalHours("shop"));    // 8 + 2 OT + 6; "shop" matches "Shop Fab"
        Assert.Equal(4m, hours.TotalHours("field"));    // the April card is after the date
        Assert.Equal(0m, hours.TotalHours("paint"));
    }

    [Fact]
    public async Task The_web_job_manager_joins_the_jobs_sync_group_of_the_sync_service_it_is_given_after_a_load()
    {
        await SavedJob("Stair rails");
        // Records the group the view model registers, in place of a real sync service.
        var sync = new RecordingSync();
        // The bUnit context is used only to supply MudBlazor's ISnackbar to the container below.
        await using var ctx = new BunitContext();
        ctx.Services.AddMudServices();
        // Built by a container that holds a sync service, as Dorririo.Web's Program registers one.
        var vm = new ServiceCollection()
            .AddSingleton(_loc).AddSingleton(_jobs).AddSingleton(new BusinessFunctionService(_tokens, _loc))
            .AddSingleton(new BidFunctionService(_tokens, _loc)).AddSingleton(new SearchService(_tokens, _loc))
            .AddSingleton(new BusyService()).AddSingleton(ctx.Services.GetRequiredService<ISnackbar>())
            .AddSingleton<ISyncService>(sync).AddScoped<Dorririo.UI.ViewModels.JobManagerViewModel>()
            .BuildServiceProvider().GetRequiredService<Dorririo.UI.ViewModels.JobManagerViewModel>();

        // Registration for the "Jobs" group is expected to happen during LoadAsync.
        await vm.LoadAsync();

        Assert.Equal("Jobs", sync.Registered?.GroupName);
    }

    /// <summary>
    /// Keeps the last GroupSync handed to RegisterUpdatesFor. Removal always answers true, and the
    /// two events accept and drop every handler.
    /// </summary>
    sealed class RecordingSync : ISyncService
    {
        /// <summary>
        /// Stays null until a registration arrives, so a view model that never registers fails the
        /// assertion instead of throwing.
        /// </summary>
        public GroupSync? Registered;
        public Task Initializing => Task.CompletedTask;
        public Task<bool> RemoveGroupRegistration(GroupSync ur) => Task.FromResult(true);
        public Task RegisterUpdatesFor(GroupSync gs)
        {
            Registered = gs;
            return Task.CompletedTask;
        }
        public event Action<System.Text.Json.JsonDocument>? DocumentUpdated { add { } remove { } }
        public event Action<System.Text.Json.JsonDocument>? DocumentDeleted { add { } remove { } }
    }
}
