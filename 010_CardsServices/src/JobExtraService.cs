using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services;

/// <summary>
/// Job prices (jobExtra) by job.
/// </summary>
public class JobExtraService : QueryService<jobExtra>
{
	public JobExtraService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

	/// <summary>
	/// Every price of the given jobs; no ids, no request.
	/// </summary>
	public async Task<IEnumerable<jobExtra>> LoadJobs(IEnumerable<string> jobIds)
	{
		var ids = jobIds?.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList() ?? [];
		if (ids.Count == 0)
			return [];
		return await Query().ArrayContains(ids, "jobId").Execute();
	}
}
