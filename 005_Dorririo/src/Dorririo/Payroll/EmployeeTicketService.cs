using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Payroll;

/// <summary>
/// An employee's own time tickets by week.
/// </summary>
public class EmployeeTicketService : QueryService<EmployeeTicket>
{
	public EmployeeTicketService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

	/// <summary>
	/// The employee's tickets of the week ending on the given date (as a yyyyMMdd number).
	/// </summary>
	public async Task<IEnumerable<EmployeeTicket>> TicketsByWeekEnding(int weekEndingDate, string employeeId) =>
		await Query()
			.Add(nameof(EmployeeTicket.WeekEndingDate), weekEndingDate)
			.Add(nameof(EmployeeTicket.EmployeeId), employeeId)
			.Execute();
}
