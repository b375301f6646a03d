using System.Net;
using DorriRio.Tests.Services;
using Bunit;
using Cards.Services;
using Dorririo.Api;
using Dorririo.UI.Pages;
using Dorririo.UI.Shell;
using Dorririo.UI.Tasks;
using Dorririo.UI.ViewModels;
using Dorririo.Web;
using Calteto.Blazor;
using Calteto.Repository;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor.Services;

namespace DorriRio.Tests.Web;

[Collection(DorriRio.Tests.Services.ApiTests.Collection)]
public class WebStartTests : IDisposable
{
    // The web start sets the services' API root (a static) to the test API; the next test finds the production one.
    public void Dispose() => BaseHttpService2.SetBaseURL(ApiBaseUrl.Production);

    const string Secret = "web-start-secret";

    /// <summary>
    /// The web start against the API replacement, both in process on free local ports; the browser is signed in
    /// by the program's test sign-in.
    /// </summary>
    internal static async Task<(WebApplication Api, WebApplication Web, HttpClient Browser)> StartAsync()
    {
        var (api, apiUrl) = await ApiServer.StartLocalAsync(Secret, roles: "Administrator");
        var web = WebStart.Build(["--urls=http://127.0.0.1:0", "--environment=Development", "--DORRIRIO_TEST_AUTH=1",
            "--DORRIRIO_TEST_AUTH_SECRET=" + Secret, "--api:baseUrl=" + apiUrl, "--sync:baseUrl=" + apiUrl, "--Logging:LogLevel:Default=None"]);
        await web.StartAsync();
        var address = web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return (api, web, new HttpClient { BaseAddress = new Uri(address) });
    }

    /// <summary>The page the shell opened for the address, checked to have opened in its tab without an error.</summary>
    internal static async Task<string> OpenedAsync(HttpClient browser, string route)
    {
        var response = await browser.GetAsync(route);
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{route}: {(int)response.StatusCode}");
        Assert.False(html.Contains("class=\"sc-tab-pane\"></div>"), $"{route}: no tab opened");
        Assert.False(html.Contains("This tab hit an error"), $"{route}: the tab hit an error");
        return html;
    }

    /// <summary>A circuit's scope of the web app, its address set as the browser's connection sets it.</summary>
    internal static AsyncServiceScope CircuitScope(WebApplication web, HttpClient browser)
    {
        var scope = web.Services.CreateAsyncScope();
        var home = browser.BaseAddress!.ToString();
        ((IHostEnvironmentNavigationManager)scope.ServiceProvider.GetRequiredService<NavigationManager>()).Initialize(home, home);
        return scope;
    }

    /// <summary>
    /// The web start with <paramref name="route"/> opened, then <paramref name="load"/> run in two circuits in turn, as
    /// the page is opened again after a reload: <c>again</c> is true in the second, whose repository already holds what
    /// the first loaded.
    /// </summary>
    static async Task LoadedTwiceAsync(string route, Func<IServiceProvider, bool, Task> load)
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, route);
        foreach (var again in new[] { false, true })
        {
            await using var scope = CircuitScope(web, browser);
            await load(scope.ServiceProvider, again);
        }
    }

    /// <summary>
    /// A vendor or customer list answered empty: BusinessFunctionService keeps the API address of the first start in
    /// the test process.
    /// </summary>
    static BusinessFunctionService EmptyBusinessList(IServiceProvider services) =>
        new(new FakeTokens(new RecordingApi { Answer = _ => RecordingApi.Json("[]") }), services.GetRequiredService<ILocator>());

    /// <summary>A job saved through the services fills the job manager's list in its shell tab.</summary>
    [Fact]
    public async Task Job_manager_page_lists_a_job_saved_through_the_services()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;

        // The first page asked for signs the browser in and sets the current user from the API; no job yet.
        var empty = await OpenedAsync(browser, "jobs");
        Assert.Contains("sc-jobs-grid", empty);
        Assert.Contains("sc-grid-empty", empty);

        using (var scope = web.Services.CreateScope())
        {
            var jobs = scope.ServiceProvider.GetRequiredService<JobFunctionService>();
            var job = await jobs.GetNewJob();
            job.name = "Riverside Mill Annex";
            job.IsActive = true;
            var (status, _, _) = await jobs.SaveDocument(job);
            Assert.Equal(HttpStatusCode.OK, status);
        }

        // The grid is virtualized, so its rows come once the browser reports its viewport; the page as first
        // rendered shows the job list filled.
        var html = await OpenedAsync(browser, "jobs");
        Assert.Contains("sc-jobs-grid", html);
        Assert.DoesNotContain("sc-grid-empty", html);
    }

    /// <summary>Every fixed address of ShellRoutes opens its page in a tab.</summary>
    [Fact]
    public async Task Every_page_of_the_shell_opens_in_its_tab()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;

        string[] routes =
        [
            "", "tasks", "tasks/my", "tasks/followup", "bids", "bids/recap", "bids/my", "bids/snippets", "bids/rates",
            "jobs", "jobs/submittals", "shippers", "customers", "jobs/billings", "jobs/nesting-sandbox",
            "jobs/find-shipper-items", "jobs/audit", "jobs/import", "jobs/import-billings", "scopes", "scopes/my", "pos",
            "workorders", "inventory", "vendors", "material/find-po-items", "material/test-reports", "material/types",
            "material/sizes", "payroll/timecards", "payroll/clock-punches", "payroll/tickets", "profile/my-time",
            "payroll/labor", "payroll/employees", "payroll/templates", "payroll/reports", "welding/wps",
            "welding/qualifications", "settings", "admin/permission-test", "reports", "admin/users", "admin/company",
            "admin/job-types", "admin/job-folders", "admin/database", "admin/computer-versions", "admin/system-date",
            "unsaved", "bid-report", "notauthorized", "tools/standard-job-requirements",
        ];
        foreach (var route in routes)
            await OpenedAsync(browser, route);
    }

    /// <summary>The job page's view model loads a saved job by its number and saves an edit of it.</summary>
    [Fact]
    public async Task The_job_page_loads_a_job_by_its_number_and_saves_an_edit()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "jobs");

        using var scope = CircuitScope(web, browser);
        var jobs = scope.ServiceProvider.GetRequiredService<JobFunctionService>();
        var job = await jobs.GetNewJob();
        job.name = "Harbor Footbridge";
        Assert.Equal(HttpStatusCode.OK, (await jobs.SaveDocument(job)).Item1);

        var page = scope.ServiceProvider.GetRequiredService<JobInfoViewModel>();
        await page.LoadAsync();
        await page.LoadJobByNumberAsync(job.number);
        Assert.Null(page.LoadError);
        Assert.Equal(job.Id, page.Job!.Id);

        page.Job.name = "Harbor Footbridge, east span";
        await page.SaveAsync();
        Assert.Equal("Harbor Footbridge, east span", (await jobs.LoadJobByNumber(job.number))!.name);
    }

    /// <summary>The bid page's view model loads a saved bid by its number and saves an edit of it.</summary>
    [Fact]
    public async Task The_bid_page_loads_a_bid_by_its_number_and_saves_an_edit()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "bids");

        using var scope = CircuitScope(web, browser);
        var bids = scope.ServiceProvider.GetRequiredService<BidFunctionService>();
        var bid = await bids.GetNewBid();
        bid.name = "Canal Stair Rails";
        Assert.Equal(HttpStatusCode.OK, (await bids.SaveDocument(bid)).Item1);

        var page = scope.ServiceProvider.GetRequiredService<BidsViewModel>();
        await page.LoadAsync();
        await page.LoadBidByNumberAsync(bid.number);
        Assert.Null(page.LoadMessage);
        Assert.Equal(bid.Id, page.CurrentBid!.Id);

        page.CurrentBid.name = "Canal Stair Rails and Gates";
        await page.SaveAsync();
        Assert.Equal("Canal Stair Rails and Gates", (await bids.LoadBid(bid.Id)).OfType<bid>().Single().name);
    }

    internal sealed class Urls : IShellUrlSync
    {
        public List<string> Set { get; } = [];
        public bool IsApplying => false;
        public void SetUrl(string route) => Set.Add(route);
        public bool IgnoreLocationChange(string location) => false;
    }

    /// <summary>
    /// The shell's tabs over the web app's services: a saved job opens by its number in a job tab (its id found
    /// through the search), opening it again focuses that tab, and closing it hands the address back to the tab left.
    /// </summary>
    [Fact]
    public async Task The_shell_opens_a_saved_job_once_and_closes_its_tab()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "jobs");

        using var scope = CircuitScope(web, browser);
        var jobs = scope.ServiceProvider.GetRequiredService<JobFunctionService>();
        var job = await jobs.GetNewJob();
        job.name = "Harbor Footbridge";
        Assert.Equal(HttpStatusCode.OK, (await jobs.SaveDocument(job)).Item1);

        var urls = new Urls();
        using var shell = new ShellTabService(scope.ServiceProvider, scope.ServiceProvider.GetRequiredService<IShellDocumentResolver>(), urls);
        await shell.OpenRouteAsync("jobs");
        await shell.OpenRouteAsync("job/" + job.number);
        var tab = Assert.Single(shell.Tabs, t => t.ComponentType == typeof(JobPage));
        Assert.Equal("job:" + job.Id, tab.DedupeKey);
        Assert.IsType<JobInfoViewModel>(tab.Parameters["VM"]);
        Assert.Equal(job.number, tab.Parameters["Jobno"]);

        await shell.OpenRouteAsync("jobs");
        await shell.OpenRouteAsync("job/" + job.number);
        Assert.Equal(2, shell.Tabs.Count);
        Assert.Same(tab, shell.Active);

        Assert.True(await shell.CloseAsync(tab, ask: null));
        Assert.Equal("jobs", Assert.Single(shell.Tabs).Route);
        Assert.True(tab.Scope.IsDisposed);
        Assert.Equal("jobs", urls.Set[^1]);
    }

    /// <summary>
    /// My Tasks on the web (WebTaskWorkbench): cleared to its defaults, it finds the signed-in user's open tasks and
    /// those completed since yesterday, with the users the task fields offer.
    /// </summary>
    [Fact]
    public async Task My_tasks_lists_my_open_tasks_and_those_done_since_yesterday()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "tasks/my");

        using var scope = CircuitScope(web, browser);
        var me = new UserLink { Id = TestSignIn.UserId, Email = TestSignIn.Email, DisplayName = TestSignIn.DisplayName };
        var tasks = scope.ServiceProvider.GetRequiredService<TaskItemService>();
        foreach (var (description, completed) in new[] { ("Order the stair steel", (DateTime?)null), ("Call the galvanizer", DateTime.Now), ("Send the shop drawings", DateTime.Now.AddDays(-7)) })
        {
            var task = new TaskItem { Description = description, CreatedBy = me, AssignedTo = me, DateCreated = DateTime.Now, Completed = completed is not null, CompletedOn = completed };
            task.SetNewId();
            await tasks.SaveDocument(task);
        }

        using var vm = scope.ServiceProvider.GetRequiredService<MyTaskManagerViewModel>();
        ITaskWorkbench mine = vm;
        mine.ClearParameters();
        mine.FindTasks();
        for (var wait = 0; wait < 100 && mine.Tasks.Count == 0; wait++)
            await Task.Delay(50);

        Assert.Equal(["Call the galvanizer", "Order the stair steel"], mine.Tasks.Select(t => t.Description).Order());
        Assert.Contains(mine.UserLinks, u => u.Id == TestSignIn.UserId);
    }

    /// <summary>
    /// My Tasks opened again after a reload: the task the repository already holds from the first load is edited on
    /// its row and saved, and the API's store has the edit.
    /// </summary>
    [Fact]
    public async Task A_task_loaded_again_after_a_reload_saves_an_edit()
    {
        var me = new UserLink { Id = TestSignIn.UserId, Email = TestSignIn.Email, DisplayName = TestSignIn.DisplayName };
        var task = new TaskItem { Description = "Order the stair steel", CreatedBy = me, AssignedTo = me, DateCreated = DateTime.Now };
        task.SetNewId();
        await LoadedTwiceAsync("tasks/my", async (services, again) =>
        {
            var tasks = services.GetRequiredService<TaskItemService>();
            if (!again)
                await tasks.SaveDocument(task);
            using var vm = services.GetRequiredService<MyTaskManagerViewModel>();
            ITaskWorkbench mine = vm;
            mine.ClearParameters();
            mine.FindTasks();
            for (var wait = 0; wait < 100 && mine.Tasks.Count == 0; wait++)
                await Task.Delay(50);
            var row = Assert.Single(mine.Tasks);
            if (!again)
                return;

            row.Description = "Order anchor bolts for 26-001";
            Assert.True(await vm.SaveRowAsync(row));
            Assert.Equal("Order anchor bolts for 26-001", Assert.Single(await tasks.MyTasks()).Description);
        });
    }

    /// <summary>
    /// A page the shell opens in a browser's circuit of the web start (the web app's services of its own scope, the
    /// browser's JS runtime bunit's, set up by <paramref name="js"/>), rendered in its tab as ShellTabHost renders it.
    /// </summary>
    static async Task<(BunitContext Circuit, ShellTabService Shell, IRenderedComponent<CascadingValue<TabGridState>> Page)>
        OpenInCircuitAsync(IServiceScope scope, string route, Action<BunitJSInterop>? js = null)
    {
        var circuit = new BunitContext();
        circuit.JSInterop.Mode = JSRuntimeMode.Loose;
        js?.Invoke(circuit.JSInterop);
        // The services that talk to the browser are the circuit's own.
        circuit.Services.AddMudServices();
        circuit.Services.AddCaltetoServices();
        circuit.Services.AddFallbackServiceProvider(scope.ServiceProvider);
        var shell = new ShellTabService(scope.ServiceProvider, scope.ServiceProvider.GetRequiredService<IShellDocumentResolver>(), new Urls());
        await shell.OpenRouteAsync(route);
        var tab = shell.Active!;
        var page = circuit.Render<CascadingValue<TabGridState>>(p => p.Add(c => c.Value, tab.GridState)
            .AddChildContent<DynamicComponent>(d => d.Add(x => x.Type, tab.ComponentType).Add(x => x.Parameters, tab.Parameters!)));
        return (circuit, shell, page);
    }

    /// <summary>
    /// A grid page opened in one browser and then in a second once the first has gone: the second circuit's grid
    /// reads its scroll through the shellTabs.js module its own circuit imported, not the first one's.
    /// </summary>
    [Fact]
    public async Task A_grid_page_opens_in_a_second_browser_after_the_first_has_gone()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "admin/job-types");

        for (var opened = 0; opened < 2; opened++)
        {
            await using var scope = CircuitScope(web, browser);
            JSRuntimeInvocationHandler<double> readScroll = null!;
            var (circuit, shell, _) = await OpenInCircuitAsync(scope, "admin/job-types",
                js => readScroll = js.SetupModule("./_content/Dorririo.UI/shellTabs.js").Setup<double>("readGridScroll", _ => true));
            await using var ____ = circuit;
            using var _____ = shell;
            // The grid reads its scroll on every render, so its calls are counted on the renderer's thread.
            await circuit.Renderer.Dispatcher.InvokeAsync(() => Assert.NotEmpty(readScroll.Invocations));
            // The browser tab closes: its circuit's JS calls fail from now on.
            readScroll.SetException(new JSDisconnectedException("The browser has gone."));
        }
    }

    /// <summary>A saved PO opens with its line in the page's grid; a line added there is saved with it.</summary>
    [Fact]
    public async Task A_po_shows_its_lines_and_saves_a_line_added_on_the_page()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "pos");

        await using var scope = CircuitScope(web, browser);
        var orders = scope.ServiceProvider.GetRequiredService<POService>();
        var po = await orders.NewPurchaseOrder();
        var line = new poitem { number = po.number, quan = 4, notes = "Hot-dip galvanize" };
        line.SetAsNew();
        Assert.Equal(HttpStatusCode.OK, (await orders.SaveDocument(line)).Item1);

        var (circuit, shell, page) = await OpenInCircuitAsync(scope, "po/" + po.number);
        await using var ____ = circuit;
        using var _____ = shell;
        page.WaitForAssertion(() => Assert.Contains("Hot-dip galvanize", page.Markup), TimeSpan.FromSeconds(10));

        page.Find("button[title='Add line (Ctrl+A)']").Click();
        page.Find("button[title='Save (Ctrl+S)']").Click();
        for (var wait = 0; wait < 100 && (await orders.LoadPOItems(po.number)).Count() < 2; wait++)
            await Task.Delay(50);
        Assert.Equal(2, (await orders.LoadPOItems(po.number)).Count());
    }

    /// <summary>Purchase Orders › Tools › Split on a line of 7: the line keeps 3, and a new line of the PO takes the other 4.</summary>
    [Fact]
    public async Task Split_on_the_po_page_keeps_half_on_the_line_and_puts_the_rest_on_a_new_line()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "pos");

        await using var scope = CircuitScope(web, browser);
        var orders = scope.ServiceProvider.GetRequiredService<POService>();
        var po = await orders.NewPurchaseOrder();
        var line = new poitem { number = po.number, quan = 7, job = "26-014", notes = "Hot-dip galvanize" };
        line.SetAsNew();
        Assert.Equal(HttpStatusCode.OK, (await orders.SaveDocument(line)).Item1);

        var page = scope.ServiceProvider.GetRequiredService<PurchaseOrderWorkbench>();
        await page.OpenByNumberAsync(po.number.ToString());
        for (var wait = 0; wait < 100 && page.CurrentOrderItems?.Any() != true; wait++)
            await Task.Delay(50);
        page.SelectedItem = Assert.Single(page.CurrentOrderItems!);
        page.SplitCurrentItem();

        Assert.Equal([(po.number, 3, "26-014", "Hot-dip galvanize"), (po.number, 4, "26-014", "Hot-dip galvanize")],
            page.CurrentOrderItems!.Select(i => (i.number, i.quan, i.job, i.notes)));
    }

    /// <summary>Job Types › Add Job Type: the new row is named in its cell, saved, and listed with its name after Refresh.</summary>
    [Fact]
    public async Task A_job_type_added_named_in_the_grid_and_saved_is_listed_after_refresh()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "admin/job-types");

        await using var scope = CircuitScope(web, browser);
        var (circuit, shell, page) = await OpenInCircuitAsync(scope, "admin/job-types");
        await using var ____ = circuit;
        using var _____ = shell;
        var types = (JobTypeViewModel)shell.Active!.Parameters["VM"]!;
        page.WaitForState(() => !types.IsBusy);

        page.Find("button[title='Add Job Type']").Click();
        page.Find("td input[value='new']").Change("Canopy");
        page.Find("button[title='Save']").Click();
        var jobTypes = scope.ServiceProvider.GetRequiredService<JobTypesService>();
        for (var wait = 0; wait < 100 && !(await jobTypes.Load()).Items.Any(t => t.Name == "Canopy"); wait++)
            await Task.Delay(50);

        page.Find("button[title='Refresh']").Click();
        page.WaitForAssertion(() => Assert.Single(page.FindAll("td input[value='Canopy']")), TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Scope Snippets opened again after a reload: the snippet the repository already holds from the first load is
    /// edited on the page and saved, and the API's store has the edit.
    /// </summary>
    [Fact]
    public async Task A_scope_snippet_loaded_again_after_a_reload_saves_an_edit()
    {
        var snippet = new scopeSnippet { Name = "Stair rail scope" };
        snippet.SetNewId();
        await LoadedTwiceAsync("bids/snippets", async (services, again) =>
        {
            var snippets = services.GetRequiredService<ScopeSnippetService>();
            if (!again)
                Assert.Equal(HttpStatusCode.OK, (await snippets.SaveDocument(snippet)).Item1);
            using var vm = services.GetRequiredService<ScopeSnippetViewModel>();
            await vm.LoadAsync();
            var shown = Assert.Single(vm.Snippets);
            if (!again)
                return;

            shown.Name = "Stair and guard rail scope";
            await vm.SaveAsync();
            Assert.Equal("Stair and guard rail scope", Assert.Single(await snippets.GetScopeSnippets()).Name);
        });
    }

    /// <summary>
    /// Purchase Orders listed again after a reload: the order picked from the list is the one the repository already
    /// holds from the first load, so its edit is saved and the API's store has it.
    /// </summary>
    [Fact]
    public async Task A_po_listed_again_after_a_reload_saves_an_edit()
    {
        long number = 0;
        await LoadedTwiceAsync("pos", async (services, again) =>
        {
            var orders = services.GetRequiredService<POService>();
            if (!again)
                number = (await orders.NewPurchaseOrder()).number;
            using var page = services.GetRequiredService<PurchaseOrderWorkbench>();
            page.ShowMore();
            for (var wait = 0; wait < 100 && !page.Orders.Any(); wait++)
                await Task.Delay(50);
            page.CurrentOrder = Assert.Single(page.Orders, o => o.number == number);
            if (!again)
                return;

            page.CurrentOrder.ShipTo = "Dock 4";
            await page.Save();
            Assert.Equal("Dock 4", Assert.Single(await orders.GetPO(number)).ShipTo);
        });
    }

    /// <summary>A work order opened again after a reload saves an edit of its header.</summary>
    [Fact]
    public async Task A_work_order_opened_again_after_a_reload_saves_an_edit()
    {
        long number = 0;
        await LoadedTwiceAsync("workorders", async (services, again) =>
        {
            var orders = services.GetRequiredService<WorkOrderService>();
            if (!again)
            {
                var wo = await orders.NewWorkOrder();
                Assert.Equal(HttpStatusCode.OK, (await orders.SaveDocument(wo)).Item1);
                number = wo.number;
            }
            using var vm = ActivatorUtilities.CreateInstance<WorkOrderViewModel>(services, EmptyBusinessList(services));
            await vm.LoadWorkOrderByNumberAsync(number);
            Assert.NotNull(vm.CurrentOrder);
            if (!again)
                return;

            vm.CurrentOrder.willCall = true;
            await vm.SaveAsync();
            Assert.True(Assert.Single(await orders.LoadPO(number)).willCall);
        });
    }

    /// <summary>A shipper opened again after a reload saves an edit of its header.</summary>
    [Fact]
    public async Task A_shipper_opened_again_after_a_reload_saves_an_edit()
    {
        long number = 0;
        await LoadedTwiceAsync("shippers", async (services, again) =>
        {
            var shippers = services.GetRequiredService<ShipperService>();
            if (!again)
            {
                var shipper = await shippers.NewShipper();
                Assert.Equal(HttpStatusCode.OK, (await shippers.SaveDocument(shipper)).Item1);
                number = shipper.number;
            }
            using var vm = ActivatorUtilities.CreateInstance<ShipperViewModel>(services, EmptyBusinessList(services));
            await vm.LoadShipperByNumberAsync(number);
            Assert.NotNull(vm.CurrentOrder);
            if (!again)
                return;

            vm.CurrentOrder.ShipTo = "Yard 2";
            await vm.SaveAsync();
            Assert.Equal("Yard 2", Assert.Single(await shippers.LoadShipper(number)).ShipTo);
        });
    }

    /// <summary>My Scopes loaded in a second circuit: its row is the repository's held scope, so an edit saves.</summary>
    [Fact]
    public async Task A_scope_of_mine_loaded_again_after_a_reload_saves_an_edit()
    {
        string id = null!;
        await LoadedTwiceAsync("scopes/my", async (services, again) =>
        {
            var scopes = services.GetRequiredService<WorkScopeService>();
            if (!again)
            {
                var made = await scopes.GetNewScope();
                made.Description = "Stair stringers";
                made.AddGlue(new Glue { Id = TestSignIn.UserId, LinkToId = TestSignIn.UserId, Label = "ManagerGlue" });
                await scopes.SaveDocument(made);
                id = made.Id;
            }
            var vm = services.GetRequiredService<MyScopeManagerViewModel>();
            await vm.LoadAsync();
            var row = Assert.Single(vm.Scopes);
            if (!again)
                return;

            row.Number = "26-001-07";
            await vm.SaveAsync();
            Assert.Equal("26-001-07", (await scopes.LoadAsync(id)).Number);
        });
    }

    /// <summary>A scope tab opened again in a second circuit edits the repository's held scope, so an edit saves.</summary>
    [Fact]
    public async Task A_scope_opened_again_after_a_reload_saves_an_edit()
    {
        string id = null!;
        await LoadedTwiceAsync("scopes", async (services, again) =>
        {
            var scopes = services.GetRequiredService<WorkScopeService>();
            if (!again)
            {
                var made = await scopes.GetNewScope();
                made.Description = "Stair stringers";
                await scopes.SaveDocument(made);
                id = made.Id;
            }
            var vm = services.GetRequiredService<WorkScopeDetailViewModel>();
            await vm.LoadAsync(id);
            Assert.NotNull(vm.Scope);
            if (!again)
                return;

            vm.Scope.Description = "Handrail at 26-001";
            await vm.SaveAsync();
            Assert.Equal("Handrail at 26-001", (await scopes.LoadAsync(id)).Description);
        });
    }

    /// <summary>Job Types loaded in a second circuit: its list is the repository's held one, so a rename saves.</summary>
    [Fact]
    public async Task A_job_type_loaded_again_after_a_reload_saves_an_edit()
    {
        await LoadedTwiceAsync("admin/job-types", async (services, again) =>
        {
            var vm = services.GetRequiredService<JobTypeViewModel>();
            await vm.LoadAsync();
            if (!again)
            {
                vm.AddJobType();
                vm.SelectedItem!.Name = "Canopy";
                await vm.SaveAsync();
                return;
            }

            vm.JobTypes.Single(t => t.Name == "Canopy").Name = "Awning";
            await vm.SaveAsync();
            var jobTypes = services.GetRequiredService<JobTypesService>();
            Assert.Contains((await jobTypes.Load()).Items, t => t.Name == "Awning");
        });
    }

    /// <summary>Bidding Rates: a classification's Base Rate edited on the selected sheet and saved is in the API's company.</summary>
    [Fact]
    public async Task A_base_rate_edited_on_the_bidding_rates_page_is_saved()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "bids/rates");

        await using var scope = CircuitScope(web, browser);
        using var page = scope.ServiceProvider.GetRequiredService<BiddingRatesViewModel>();
        await page.LoadAsync();
        page.SelectedClassification!.BaseRate = 71.25m;
        page.NotifySheetChanged();
        await page.SaveAsync();

        var company = await scope.ServiceProvider.GetRequiredService<IUserService>().Company();
        Assert.Contains(company.LaborRateSheets.SelectMany(s => s.Classifications), c => c.BaseRate == 71.25m);
    }
}
