using System.Net;
using System.Net.Http;
using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

/// <summary>
/// Jobs from the server: the job analogue of BidFunctionService. A job's tree (prices, SOV,
/// billings, change orders, submittals ...) is every document whose id or jobId is the job's id.
/// </summary>
public class JobFunctionService : QueryService<job>, IJobFunctionService
{
	private readonly string NewJobConnection = $"{BaseURL}NewJob";
	private readonly string FindJobsConnection = $"{BaseURL}FindJobs";
	private readonly string DeleteJobConnection = $"{BaseURL}DeleteJob";
	private readonly string QueryItemsConnection = $"{BaseURL}QueryItems";

	/// <summary>
	/// The schedule of values of a job: the job, its prices and their SOV items.
	/// </summary>
	static readonly string[] SOVTypeFilters = ["job", "jobExtra", "jobSOV", "sovGroup", "sovPart", "sovPrice", "sovNest"];

	/// <summary>
	/// The job information screen: the job, its prices, billings, change orders, submittals,
	/// requirements and notes.
	/// </summary>
	static readonly string[] BillingTypeFilters = [.. TypeQueryFilters.JobInfoTypeFiltes, "jobSubmittal", "jobRequirement", "jobNote"];

	readonly BidFunctionService _bids;

	public JobFunctionService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
	{
		_bids = new BidFunctionService(factory, loc);
	}

	public async Task<job> GetNewJob() => await NewItem<job>(NewJobConnection);

	/// <summary>
	/// The id of the job with this number, or null when there is none.
	/// </summary>
	public async Task<string> JobId(string number)
	{
		if (number.IsEmpty()) return null;
		var j = await Query().Add("number", number).Take(1).ExecuteOne();
		return j?.Id;
	}

	/// <summary>
	/// The number of the job with this id, or null when there is none.
	/// </summary>
	public async Task<string> JobNumber(string jobId)
	{
		if (jobId.IsEmpty()) return null;
		return (await LoadJobById(jobId))?.number;
	}

	public Task<job> LoadJobById(string jobId) => LoadAsync(jobId, null);

	public async Task<job> LoadJobByNumber(string number)
	{
		if (number.IsEmpty()) return null;
		return await Query().Add("number", number).Take(1).ExecuteOne();
	}

	public async Task<IEnumerable<job>> LoadJobs(IEnumerable<string> jobIds) =>
		await LoadAsync(jobIds?.Where(id => id.NotEmpty()).Distinct().ToList() ?? []);

	public async Task<IEnumerable<job>> FindJobs(JobQueryParameters parameters)
	{
		var res = await PostFindAsync(FindJobsConnection, parameters);
		return await res.SafeConvertMany<job>();
	}

	/// <summary>
	/// The audit screen searches the same way as the job manager.
	/// </summary>
	public Task<IEnumerable<job>> FindAuditJobs(JobQueryParameters parameters) => FindJobs(parameters);

	public Task<IEnumerable<job>> ActiveJobs() => FindJobs(new JobQueryParameters { Active = true });

	/// <summary>
	/// The whole tree of a job; with a stamp, only what changed since.
	/// </summary>
	public Task<IEnumerable<object>> LoadJob(string jobId, DateTime? stamp = null) =>
		LoadTree(jobId, stamp, null, false);

	public Task<IEnumerable<object>> LoadJobSOV(string jobId) =>
		LoadTree(jobId, null, SOVTypeFilters, false);

	public Task<IEnumerable<object>> LoadJobBilling(string jobId) =>
		LoadTree(jobId, null, BillingTypeFilters, false);

	/// <summary>
	/// Like LoadJobBilling, but a failed request throws instead of reading as an empty job.
	/// </summary>
	public Task<IEnumerable<object>> LoadJobBillingStrict(string jobId) =>
		LoadTree(jobId, null, BillingTypeFilters, true);

	public async Task<IEnumerable<jobExtra>> LoadJobPrices(string jobId)
	{
		if (jobId.IsEmpty()) return [];
		return await Query<jobExtra>(null).Add("jobId", jobId).Execute();
	}

	/// <summary>
	/// Job prices created between from and to (both inclusive): the bids awarded in that time.
	/// </summary>
	public async Task<IEnumerable<jobExtra>> LoadPrices(DateTime from, DateTime to) =>
		await Query<jobExtra>(null)
			.AddDate("DateCreated", from, OperationType.GreaterThanOrEqual)
			.AddDate("DateCreated", to, OperationType.LessThanOrEqual)
			.Execute();

	/// <summary>
	/// The signed-in user's job pins.
	/// </summary>
	public async Task<IEnumerable<jobPin>> LoadJobPins() =>
		await Query<jobPin>(null).Add("userId", User().Id).Execute();

	/// <summary>
	/// Fills in the bid id of a job price from its bid number when it has none.
	/// </summary>
	public async Task VerifyBidId(IJobExtra ex)
	{
		if (ex == null || ex.BidId.NotEmpty() || ex.BidNo.IsEmpty())
			return;
		ex.BidId = await _bids.BidId(ex.BidNo);
	}

	/// <summary>
	/// The bid a job price was awarded from, or null when it has no bid id.
	/// </summary>
	public async Task<bid> LoadBid(IJobExtra ex)
	{
		if (ex == null || ex.BidId.IsEmpty())
			return null;
		return await _bids.GetBidFromId(ex.BidId);
	}

	public async Task<IEnumerable<bidPrice>> LoadBidPrices(IJobExtra ex)
	{
		if (ex == null || ex.BidId.IsEmpty())
			return [];
		return await _bids.LoadBidPrices(ex.BidId);
	}

	/// <summary>
	/// Saves a job only when no job has its number yet; with overwrite, an existing job of that
	/// number is replaced by this one.
	/// </summary>
	public async Task<bool> SaveIfNew(job j, bool overwrite)
	{
		var existing = await LoadJobByNumber(j.number);
		if (existing != null)
		{
			if (!overwrite)
				return false;
			j.Id = existing.Id;
			j.ETag = existing.ETag;
		}
		var (_, _, saved) = await SaveDocument(j);
		return saved;
	}

	/// <summary>
	/// Deletes a job with its tree on the server. Only 200 counts as deleted.
	/// </summary>
	public async Task<bool> DeleteJob(job j)
	{
		if (j == null || j.Id.IsEmpty())
			return false;
		var res = await PostAsync(DeleteJobConnection + "/" + j.Id);
		return res.StatusCode == HttpStatusCode.OK;
	}

	async Task<IEnumerable<object>> LoadTree(string jobId, DateTime? stamp, string[] types, bool strict)
	{
		if (jobId.IsEmpty()) return [];
		var q = new DynamicQueryParameters { Timestamp = stamp };
		q.OpenParenthesis().AddString("id", jobId).Or().AddString("jobId", jobId).CloseParenthesis();
		if (types != null)
			q.ArrayContains(types, "docType");
		var res = await PostAsync(QueryItemsConnection, q);
		if (!res.IsSuccessStatusCode)
		{
			if (strict)
				throw new HttpRequestException(HttpUserMessage.ForStatus(res.StatusCode), null, res.StatusCode);
			return [];
		}
		var docs = await res.UnSafeConvertMany<JsonDocument>();
		return docs.Select(d => d.AsDocument()).Where(o => o != null).ToList();
	}
}
