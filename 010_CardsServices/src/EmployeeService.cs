namespace Cards.Services;

using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

/// <summary>
/// Employee lookups.
/// </summary>
public class EmployeeService : QueryService<employee>
{
	/// <summary>
	/// Codes are matched exactly, so the casing variants are listed one by one; a new spelling has
	/// to be added here to count.
	/// </summary>
	private readonly string[] vacCodes = ["1001", "vac", "Vac", "VAC", "vacation", "Vacation", "VACATION"];

	/// <summary>
	/// Builds the service from a token factory and the service locator.
	/// </summary>
	/// <param name="factory">The token factory.</param>
	/// <param name="loc">The service locator.</param>
	public EmployeeService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
	{
	}

	/// <summary>
	/// Confirm a given Employee ID exists.
	/// </summary>
	/// <param name="empId">Employee Id to check for.</param>
	/// <returns>True, if found, else false.</returns>
	public async Task<bool> EmployeeExists(string empId) =>
		(await Execute(Query().Add("Id", empId))).Count == 1;

	/// <summary>
	/// The employee record matching the signed-in user's email, or
	/// <c>null</c> when nothing is logged in or no record matches.
	/// </summary>
	/// <returns>The matching employee, or <c>null</c>.</returns>
	public async Task<employee?> Me()
	{
		var email = Locator.Current.CurrentUser()?.Email;
		// Takes the first record by email; when several share an email, which one comes back
		// depends on server order.
		return email is null ? null :
			(await Execute(Query().Add(nameof(employee.Email), email))).FirstOrDefault();
	}

	/// <summary>
	/// Retrieves employees that either are active or aren't.
	/// </summary>
	/// <param name="active">Whether the employee should be active or not</param>
	/// <returns>Active or inactive employees</returns>
	public async Task<IEnumerable<employee>> ActiveEmployees(bool active = true)
	{
		return await Execute(Query().Add(nameof(employee.IsActive), active));
	}

	/// <summary>
	/// Table of Employees that works for you (departments)
	/// </summary>
	/// <param name="active">Show only active employees</param>
	/// <returns>Collection of employees</returns>
	public virtual async Task<IEnumerable<employee>> DepartmentEmployees(bool active = true)
	{
		var q1 = Query().Add((employee e) => e.IsActive, active);

		// With no department filters set, no department limit is applied and every employee of the
		// given activity comes back.
		q1 = SetDepartmentFilters(q1);

		return await Execute(q1);
	}

	private DynamicQueryParameters<employee> SetDepartmentFilters(DynamicQueryParameters<employee> q1)
	{
		// Materialized once so the count check and the filter use the same snapshot.
		var Departments = DepartmentFilters.ToList();
		if (Departments.Count > 0)
			q1 = q1.ArrayContains(Departments, (employee e) => e.Department);
		return q1;
	}

	/// <summary>
	/// Hours logged against vacation codes for an employee and calendar year.
	/// </summary>
	/// <param name="employeeId">Employee id.</param>
	/// <param name="year">Calendar year.</param>
	/// <returns>Total worked + overtime + doubletime hours.</returns>
	public async Task<decimal> UsedVacationTotal(string employeeId, int year)
	{
		var Worked = await Execute<timecard>(UsedVacationQuery(employeeId, year));
		// Counts all three hour kinds as vacation use, e.g. 8 + 2 + 0 gives 10 for one card.
		return Worked.Sum(t => t.Hours + t.OtHours + t.DtHours);
	}

	/// <summary>
	/// The vacation timecards themselves.
	/// </summary>
	/// <param name="employeeId">Employee id.</param>
	/// <param name="year">Calendar year.</param>
	/// <returns>Timecards logged against vacation codes.</returns>
	public async Task<IEnumerable<timecard>> UsedVacation(string employeeId, int year) =>
		await Execute<timecard>(UsedVacationQuery(employeeId, year));

	private DynamicQueryParameters<timecard> UsedVacationQuery(string employeeId, int year)
	{
		// Half-open range [Jan 1 of year, Jan 1 of next year), so a card timed in at midnight on
		// New Year's Day counts only toward the new year.
		var Start = new DateTime(year, 1, 1);
		var Next = Start.AddYears(1);
		return Query<timecard>()
			.Add(nameof(timecard.EmployeeId), employeeId)
			.Add(nameof(timecard.TimeIn), Start, OperationType.GreaterThanOrEqual)
			.Add(nameof(timecard.TimeIn), Next, OperationType.LessThan)
			.ArrayContains(vacCodes, nameof(timecard.Code));
	}

	/// <summary>
	/// Inactive employees within the department filters.
	/// </summary>
	/// <returns>Collection of inactive employees</returns>
	public async Task<IEnumerable<employee>> InactiveEmployees()
	{
		// Same filter as DepartmentEmployees(false), kept as a separate entry point.
		var q1 = Query().Add(nameof(employee.IsActive), false);
		q1 = SetDepartmentFilters(q1);
		return await Execute(q1);
	}
}
