/*
 * Checks the employee vacation extensions against the shared live API, with accruals saved through
 * SaveVacationAccrual and time cards saved through EmployeeService. Only this year's accruals (40
 * + 16) and this year's vacation cards count. Cards coded VAC and 1001 are vacation and 100 is
 * not, so 8 + 4 = 12 hours are used and 44 remain. Removing the spring accrual leaves 16 − 12 = 4.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using DorriRio.Tests.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Payroll;

/// <summary>
/// Vacation available to use (EmployeeVacExtensions): this year's accruals less this year's vacation time cards,
/// read through the services from the API replacement.
/// </summary>
[Collection(ApiTests.Collection)]
public class VacationAccrualTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    /// <summary>
    /// Gives a document a fresh id before it is saved, and returns it so it can be used inline.
    /// </summary>
    static T New<T>(T doc) where T : TDocument
    {
        doc.SetNewId();
        return doc;
    }

    [Fact]
    public async Task Available_vacation_is_this_years_accruals_less_this_years_vacation_cards()
    {
        var loc = provider.GetRequiredService<ILocator>();
        var emp = New(new employee { FirstName = "Ann", LastName = "Field", IsActive = true });
        var year = DateTime.Today.Year;
        var spring = New(new AccruedVacation { EmployeeId = emp.Id, Date = new DateTime(year, 3, 1), Hours = 40m });
        await emp.SaveVacationAccrual(spring, loc);
        await emp.SaveVacationAccrual(New(new AccruedVacation { EmployeeId = emp.Id, Date = new DateTime(year, 6, 1), Hours = 16m }), loc);
        await emp.SaveVacationAccrual(New(new AccruedVacation { EmployeeId = emp.Id, Date = new DateTime(year - 1, 12, 31), Hours = 80m }), loc);
        var cards = provider.GetRequiredService<EmployeeService>();
        foreach (var (code, day, hours) in new[] { ("VAC", new DateTime(year, 4, 2), 8m), ("1001", new DateTime(year, 4, 3), 4m), ("100", new DateTime(year, 4, 4), 8m), ("VAC", new DateTime(year - 1, 12, 30), 8m) })
            Assert.True((await cards.SaveDocument(New(new timecard { EmployeeId = emp.Id, Code = code, TimeIn = day, Hours = hours }))).Item3);

        Assert.Equal(2, (await emp.VacationAccrued(year, loc)).Count());
        Assert.Equal(2, (await emp.VacationUsed(year, loc)).Count());
        // SetVacationAvailable stores the figure on the employee, where VacationAvailable reads
        // it.
        await emp.SetVacationAvailable(loc);
        Assert.Equal(56m - 12m, emp.VacationAvailable);

        await emp.RemoveVacationAccrual(spring, loc);
        // VacationAvailableToUse returns the figure directly, from the accruals still stored.
        Assert.Equal(16m - 12m, await emp.VacationAvailableToUse(loc));
    }
}
