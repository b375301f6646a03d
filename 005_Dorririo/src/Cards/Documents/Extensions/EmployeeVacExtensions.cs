/*
 * Vacation helpers on IEmployee: each resolves AccruedVacationService or EmployeeService from
 * loc.Current and passes it the employee's Id and a year, or a document. The balance methods cover
 * only the current calendar year.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Cards.Documents.Extensions;

public static class EmployeeVacExtensions
{
    /// <summary>
    /// Accrued minus used for the year of DateTime.Today; no floor is applied, so use beyond
    /// accrual gives a negative value.
    /// </summary>
    public static async Task<decimal> VacationAvailableToUse(this IEmployee emp, ILocator loc)
    {
        var aVac = loc.Current.Resolve<AccruedVacationService>();
        var empData = loc.Current.Resolve<EmployeeService>();

        var today = DateTime.Today;

        var accrued = await aVac.AccruedVacationTotal(emp.Id, today.Year);

        var used = await empData.UsedVacationTotal(emp.Id, today.Year);

        return accrued - used;
    }

    public static async Task<IEnumerable<AccruedVacation>> VacationAccrued(this IEmployee emp, int year, ILocator loc)
    {
        var aVac = loc.Current.Resolve<AccruedVacationService>();

        return await aVac.AccruedVacationAsync(emp.Id, year);
    }

    public static async Task<IEnumerable<timecard>> VacationUsed(this IEmployee emp, int year, ILocator loc)
    {
        var empData = loc.Current.Resolve<EmployeeService>();
        return await empData.UsedVacation(emp.Id, year);
    }

    /// <summary>
    /// Recomputes the balance and writes it to emp.VacationAvailable; only that property is set
    /// here.
    /// </summary>
    public static async Task SetVacationAvailable(this IEmployee emp, ILocator loc)
    {
        emp.VacationAvailable = (await VacationAvailableToUse(emp, loc));
    }

    public static async Task SaveVacationAccrual(this IEmployee emp, AccruedVacation vac, ILocator loc)
    {
        var aVac = loc.Current.Resolve<AccruedVacationService>();
        await aVac.SaveDocument(vac);
    }

    public static async Task RemoveVacationAccrual(this IEmployee emp, AccruedVacation vac, ILocator loc)
    {
        var aVac = loc.Current.Resolve<AccruedVacationService>();
        await aVac.DeleteDocument(vac);
    }
}
