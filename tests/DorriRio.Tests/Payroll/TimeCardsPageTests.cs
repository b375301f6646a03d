using Bunit;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Pages;
using Dorririo.UI.ViewModels;
using DorriRio.Tests.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace DorriRio.Tests.Payroll;

/// <summary>The Timecards page as the desktop's Blazor tab has it (no ShellTabService), over the API replacement.</summary>
[Collection(ApiTests.Collection)]
public class TimeCardsPageTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    /// <summary>
    /// Go to › CLOCK PUNCH without a tab shell: the address handed to the navigation (the desktop's
    /// WpfNavigationService, which opens Edit Punches in a tab of its own) carries the card's employee and week.
    /// </summary>
    [Fact]
    public async Task Clock_punch_without_a_tab_shell_navigates_with_the_cards_employee_and_week()
    {
        var ann = await Saved(new employee { FirstName = "Ann", LastName = "Field", Department = "SHOP", IsActive = true });
        await Saved(new timecard { EmployeeId = ann.Id, Department = "SHOP", Job = "26-001", Code = "100", Hours = 8m,
            TimeIn = new DateTime(2026, 3, 4, 7, 0, 0), WeekEndingDate = new DateTime(2026, 3, 7).ToLong() });
        await using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        var vm = new TimeCardViewModel(Get<TimeCardService>(), Get<EmployeeService>(), Get<TemplateService>(), new BusyService(), ctx.Services.GetRequiredService<ISnackbar>(), Get<ILocator>());
        await vm.SetWeekEndingAsync(new DateTime(2026, 3, 7));
        vm.SelectEmployee(ann.Id);
        vm.SelectedTimeCard = Assert.Single(vm.CurrentTimeCards);
        var menus = ctx.Render<MudPopoverProvider>();
        var page = ctx.Render<TimeCardsPage>(p => p.Add(x => x.VM, vm));

        await page.InvokeAsync(() => page.Find(".timecards-menu-goto button").Click());
        await menus.InvokeAsync(() => menus.FindAll(".mud-menu-item").Single(i => i.TextContent.Contains("CLOCK PUNCH")).Click());

        Assert.EndsWith($"/payroll/clock-punches?employee={Uri.EscapeDataString(ann.Id)}&week=2026-03-04",
            ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    /// <summary>
    /// Post Salary on a week ending that carries the time of day (the page starts on this Saturday, now): Monday
    /// to Friday, five days of a fifth of the weekly salary each.
    /// </summary>
    [Fact]
    public async Task Post_salary_posts_five_days_when_the_week_ending_carries_a_time_of_day()
    {
        var bob = new employee { FirstName = "Bob", LastName = "Office", Department = "SHOP", IsActive = true };
        bob.Salaries.Add(new salary { Amount = 1000m, ChangedOn = new DateTime(2026, 1, 1), JobCode = "100" });
        bob = await Saved(bob);
        await using var ctx = new BunitContext();
        ctx.Services.AddMudServices();
        var vm = new TimeCardViewModel(Get<TimeCardService>(), Get<EmployeeService>(), Get<TemplateService>(), new BusyService(), ctx.Services.GetRequiredService<ISnackbar>(), Get<ILocator>());
        await vm.SetWeekEndingAsync(new DateTime(2026, 3, 7, 14, 30, 0));
        vm.SelectEmployee(bob.Id);

        vm.PostSalary();

        Assert.Equal(5, vm.CurrentTimeCards.Count);
        Assert.Equal(1000m, vm.CurrentTimeCards.Sum(c => c.Cost));
    }
}
