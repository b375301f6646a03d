/*
 * Reads one employee's accrued vacation records for one calendar year, either as the list of
 * records or as their summed hours. Both methods build the same query from the inherited Query()
 * builder: the employee id plus a date range. Each runs it with Execute.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace Cards.Services;

public class AccruedVacationService : QueryService<AccruedVacation>
{
    public AccruedVacationService
        (
        Cards.Documents.Authorization.ITokenProviderFactory factory,
        ILocator loc)
        : base(factory, loc)
    {
    }

    public async Task<IEnumerable<AccruedVacation>> AccruedVacationAsync(string employeeId, int year)
    {
        // new DateTime throws ArgumentOutOfRangeException when year is outside 1 to 9999.
        var firstDayOfYear = new DateTime(year, 1, 1);
        // The range is half-open: it starts at January 1 and ends before January 1 of the next
        // year, so a record timed late on December 31 still counts.
        var firstDayOfNextYear = firstDayOfYear.AddYears(1);
        return await Query()
            .Add(nameof(AccruedVacation.EmployeeId), employeeId)
            .Add(nameof(AccruedVacation.Date), firstDayOfYear, OperationType.GreaterThanOrEqual)
            .Add(nameof(AccruedVacation.Date), firstDayOfNextYear, OperationType.LessThan)
            .Execute();
    }

    public async Task<decimal> AccruedVacationTotal(string employeeId, int year)
    {
        var firstDayOfYear = new DateTime(year, 1, 1);
        var firstDayOfNextYear = firstDayOfYear.AddYears(1);
        // The Hours values of the returned records are added up, so an empty result gives a total
        // of 0.
        return (await Query()
            .Add(nameof(AccruedVacation.EmployeeId), employeeId)
            .Add(nameof(AccruedVacation.Date), firstDayOfYear, OperationType.GreaterThanOrEqual)
            .Add(nameof(AccruedVacation.Date), firstDayOfNextYear, OperationType.LessThan)
            .Execute()).Select(d => d.Hours).Sum();
    }
}
