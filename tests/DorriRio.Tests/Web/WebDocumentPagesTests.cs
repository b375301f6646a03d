using System.Net;
using Bunit;
using Cards.Documents;
using Calteto.Repository;
using Cards.Services;
using Calteto.Tools;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Payroll;
using Dorririo.UI.Shell;
using Dorririo.UI.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using static DorriRio.Tests.Web.WebStartTests;

namespace DorriRio.Tests.Web;

/// <summary>
/// Pages of the web start that make a document (also the desktop's hybrid tabs), through their view models as the
/// web start registers them, against the API replacement.
/// </summary>
[Collection(DorriRio.Tests.Services.ApiTests.Collection)]
public class WebDocumentPagesTests : IDisposable
{
    public void Dispose() => BaseHttpService2.SetBaseURL(ApiBaseUrl.Production);

    /// <summary>Job page › SOV › Add SOV: the row shows its hours in the SOV grid, and saves and comes back with the job.</summary>
    [Fact]
    public async Task An_SOV_added_on_the_job_page_shows_its_hours_and_comes_back_after_saving()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "jobs");

        using var scope = CircuitScope(web, browser);
        var jobs = scope.ServiceProvider.GetRequiredService<JobFunctionService>();
        var job = await jobs.GetNewJob();
        job.name = "Mill Road Canopy";
        Assert.Equal(HttpStatusCode.OK, (await jobs.SaveDocument(job)).Item1);

        var page = scope.ServiceProvider.GetRequiredService<JobInfoViewModel>();
        await page.LoadJobByNumberAsync(job.number);
        var sov = page.SovTakeoff;
        await sov.BindAsync(page.Job, page.Repository);
        sov.CreateItem();

        await using var grid = new BunitContext();
        grid.JSInterop.Mode = JSRuntimeMode.Loose;
        grid.Services.AddMudServices();
        var rows = grid.Render<CascadingValue<SOVTakeoffViewModel>>(p => p
            .Add(c => c.Value, sov)
            .AddChildContent<JobSOVDataGrid>(g => g.Add(x => x.CurrentItem, page.Job).Add(x => x.Items, sov.CurrentChildren!.ToList())));
        Assert.Contains("New SOV", rows.Markup);

        await page.SaveAsync();
        using var again = CircuitScope(web, browser);
        var reopened = again.ServiceProvider.GetRequiredService<JobInfoViewModel>();
        await reopened.LoadJobByNumberAsync(job.number);
        var saved = Assert.Single(reopened.Repository!.Items<jobSOV>());
        Assert.Equal(("New SOV", 0m), (saved.SOVName, saved.Calculation.ShopTotalHours));
    }

    /// <summary>Time Cards › New › ADD, then Save: the card reaches the API, is listed after Refresh and is in the week's payroll data.</summary>
    [Fact]
    public async Task A_time_card_added_and_saved_is_listed_after_refresh_and_in_the_weeks_payroll_data()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "payroll/timecards");

        using var scope = CircuitScope(web, browser);
        var ann = new employee { FirstName = "Ann", LastName = "Field", Department = "SHOP", IsActive = true };
        ann.SetNewId();
        Assert.Equal(HttpStatusCode.OK, (await scope.ServiceProvider.GetRequiredService<EmployeeService>().SaveDocument(ann)).Item1);

        using var shell = new ShellTabService(scope.ServiceProvider, scope.ServiceProvider.GetRequiredService<IShellDocumentResolver>(), new Urls());
        await shell.OpenRouteAsync("payroll/timecards");
        var cards = (TimeCardViewModel)shell.Active!.Parameters["VM"]!;
        await cards.LoadAsync();
        var monday = cards.WeekEndingDate!.Value.Date.AddDays(-5);
        await cards.AddTimeAsync(new QuickAddTimecardEntry([ann], monday, new(7, 0, 0), new(15, 30, 0), null, "100", "26-001", false, false), false);
        Assert.True(await cards.SaveAsync());

        var week = cards.WeekEndingDate.Value.ToLong();
        var card = Assert.Single(await scope.ServiceProvider.GetRequiredService<TimeCardService>().TimeByWeekEnding(week));
        Assert.Equal(("26-001", ann.Id), (card.Job, card.EmployeeId));
        await cards.ReloadAsync();
        cards.SelectEmployee(ann.Id);
        Assert.Equal(card.Id, Assert.Single(cards.CurrentTimeCards).Id);
        var (_, payroll) = await scope.ServiceProvider.GetRequiredService<TimeCardService>().DataByWeekEndingDatePayDate(week, card.PayDate);
        Assert.Equal(card.Hours, Assert.Single(payroll).Hours);
    }

    /// <summary>
    /// New on the Work Orders and Shippers lists makes an order that the tab opened for its number finds: on the web
    /// another tab's view model, on the desktop the classic one, each asks the server for the number. (The lookup is
    /// made through the services those view models call, since the vendor and customer lists they load first keep
    /// the API address of the first start in the test process.)
    /// </summary>
    [Fact]
    public async Task A_new_work_order_or_shipper_is_found_by_the_tab_opened_for_its_number()
    {
        var (api, web, browser) = await StartAsync();
        await using var _ = api;
        await using var __ = web;
        using var ___ = browser;
        await OpenedAsync(browser, "workorders");

        using var lists = CircuitScope(web, browser);
        var wo = await lists.ServiceProvider.GetRequiredService<WorkOrderViewModel>().NewWorkOrderAsync();
        var shipper = await lists.ServiceProvider.GetRequiredService<ShipperManagerViewModel>().NewShipperAsync();

        using var tab = CircuitScope(web, browser);
        Assert.Equal(wo.Id, Assert.Single(await tab.ServiceProvider.GetRequiredService<WorkOrderService>().LoadPO(wo.number)).Id);
        Assert.Equal(shipper!.Id, Assert.Single(await tab.ServiceProvider.GetRequiredService<ShipperService>().LoadShipper(shipper.number)).Id);
    }
}
