using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services;

/// <summary>
/// Field time tickets by week.
/// </summary>
public class TimeTicketService : QueryService<TimeTicket>
{
	public TimeTicketService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

	/// <summary>
	/// Every ticket of the week ending on the given date (as a yyyyMMdd number).
	/// </summary>
	public async Task<IEnumerable<TimeTicket>> TicketsByWeekEnding(int weekEndingDate) =>
		await Query().Add(nameof(TimeTicket.WeekEndingDate), weekEndingDate).Execute();
}
