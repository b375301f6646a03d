using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

/// <summary>
/// Job billings (invoices) by date, job and payment state.
/// </summary>
public class JobBillingService : QueryService<jobBilling>
{
	public JobBillingService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

	/// <summary>
	/// Billings dated in the range (QueryDateRangeEX rules); a range without value loads every
	/// billing.
	/// </summary>
	public async Task<IList<jobBilling>> LoadDateRange(DateRange dates) =>
		await Query().QueryRange(dates).Execute();

	/// <summary>
	/// Billings of a job number (contains, case-insensitive), paid (no balance left) or unpaid,
	/// in a date range; each filter is left out when empty or null.
	/// </summary>
	public async Task<IEnumerable<jobBilling>> LoadSearch(string jobNumber, bool? paid, DateRange dates)
	{
		var q = Query();
		if (jobNumber.NotEmpty())
			q.AddContains(nameof(jobBilling.jobNumber), jobNumber.Trim());
		if (paid.HasValue)
			q.Add(nameof(jobBilling.Balance), 0m, optype: paid.Value ? OperationType.Equals : OperationType.NotEquals);
		return await q.QueryRange(dates).Execute();
	}

	/// <summary>
	/// Every billing with a balance still open, for the AR aging.
	/// </summary>
	public async Task<IEnumerable<jobBilling>> LoadOpenBalances() =>
		await Query().Add(nameof(jobBilling.Balance), 0m, optype: OperationType.NotEquals).Execute();
}
