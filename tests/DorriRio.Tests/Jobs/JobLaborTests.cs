using Bunit;
using Calteto.Blazor;
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Pages;
using Dorririo.UI.ViewModels;
using DorriRio.Tests.Services;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace DorriRio.Tests.Jobs;

/// <summary>
/// The Labor page (Payroll › Labor, on the web and in the desktop's Blazor tab) over the API replacement: what is
/// typed in its filter is what LaborService searches.
/// </summary>
[Collection(ApiTests.Collection)]
public class JobLaborTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    [Fact]
    public async Task The_labor_page_finds_the_labor_of_the_job_typed_in_its_filter()
    {
        var ann = await Saved(new employee { FirstName = "Ann", LastName = "Field", Department = "SHOP", IsActive = true });
        foreach (var (job, hours) in new[] { ("26-001", 8m), ("26-001", 6m), ("26-014", 7m) })
            await Saved(new timecard { EmployeeId = ann.Id, Job = job, TimeIn = new DateTime(2026, 3, 2, 7, 0, 0), Hours = hours });
        await using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        var vm = new LaborViewModel(Get<LaborService>(), new BusyService(), ctx.Services.GetRequiredService<ISnackbar>(), Get<ILocator>());
        ctx.Render<MudPopoverProvider>();
        var page = ctx.Render<LaborPage>(p => p.Add(x => x.VM, vm));
        Assert.Empty(vm.LaborItems);    // no filter, no search

        page.FindComponents<MudTextField<string>>()[0].Find("input").Change("26-001");
        await page.InvokeAsync(() => page.Find("button[title='Refresh']").Click());

        page.WaitForAssertion(() => Assert.Equal(new[] { 6m, 8m }, vm.LaborItems.Select(l => l.Hours).Order()), TimeSpan.FromSeconds(10));
    }
}
