using Cards.Documents;

namespace Cards.Services.Web;

/// <summary>
/// The time clock's active employees for one circuit, loaded from the server through the clock
/// service and looked up by clock number or by the signed-in user's employee id.
/// </summary>
public sealed class ActiveEmployeeService(IClockService clock) : IActiveEmployeeService
{
    private List<ClockEmployee> _employees = [];

    public IEnumerable<ClockEmployee> ActiveEmployees => _employees;

    public async Task LoadActiveEmployees() => _employees = (await clock.GetActiveEmployees()).ToList();

    public ClockEmployee FindEmployee(int num) => _employees.FirstOrDefault(e => e.Number == num);

    public ClockEmployee FindEmployee(user u) =>
        string.IsNullOrEmpty(u?.EmployeeId) ? null : _employees.FirstOrDefault(e => e.Id == u.EmployeeId);
}
