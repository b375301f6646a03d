/*
 * Interfaces for time-clock work. One loads the active employee list and finds an employee by
 * number or by user. The other caches, stores, reloads and posts clock operations, and fetches an
 * employee's last operation.
 */
using Dorririo.Clock;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;

namespace Cards.Services;

public interface IActiveEmployeeService
{
    IEnumerable<ClockEmployee> ActiveEmployees { get; }
    Task LoadActiveEmployees();
    ClockEmployee FindEmployee(int num);
    ClockEmployee FindEmployee(user u);
}

public interface IClockOperationService
{
    Task SaveCache();
    Task LoadCache();
    Task<IEnumerable<ClockOperation>> LoadUnSaved();
    Task PostOperations();
    Task Store(ClockOperation op);
    Loader<ClockOperation> GetLast(string empId);
}
