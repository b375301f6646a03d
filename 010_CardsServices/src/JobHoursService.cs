namespace Cards.Services;

using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;

/// <summary>
/// Service to retrieve Job Labor Time Card Hours by Job number
/// </summary>
public class JobHoursService : BaseHttpService2
{
	/// <summary>
	/// The endpoint to get job hours
	/// </summary>
	public readonly string JobHoursURL = $"{BaseURL}JobHoursSummary";
	/// <summary>
	/// The endpoint to get hours for several jobs
	/// </summary>
	public readonly string MultiJobHoursURL = $"{BaseURL}MultiJobHoursSummary";
    /// <summary>
    /// The endpoint to get job hours by price
    /// </summary>
    public readonly string ExtrasJobHoursURL = $"{BaseURL}ExtrasJobHoursSummary";

    /// <summary>
    /// Creates a new instance of the JobHours service.
    /// </summary>
    /// <param name="factory">The token provider factory</param>
    /// <param name="loc">The service locator</param>
    /// <param name="standardScope">Use the standard scope by default</param>
    public JobHoursService(ITokenProviderFactory factory, ILocator loc, bool standardScope = true) : base(factory, loc, standardScope)
    {
    }

    /// <summary>
    /// Get job hours from parameters
    /// </summary>
    /// <param name="jobno">The job number</param>
    /// <param name="date">The date</param>
    /// <returns>The <see cref="JobHoursSummary"/></returns>
    public async Task<JobHoursSummary> GetHours(string jobno, DateTime date)
    {
        // The single-job and by-price calls send the same request shape; only the endpoint and the
        // result type differ.
        var param = new JobDateParameters { Date = date, JobNumber = jobno };
        var resp = await PostAsJsonAsync(JobHoursURL, param);
        return await resp.ConvertContent<JobHoursSummary>();
    }

    /// <summary>
    /// Get job hours by price from parameters
    /// </summary>
    /// <param name="jobno">The job number</param>
    /// <param name="date">The date</param>
    /// <returns>The <see cref="MultiJobHoursSummary"/></returns>
    public async Task<MultiJobHoursSummary> GetHoursByPrice(string jobno, DateTime date)
    {
        var param = new JobDateParameters { Date = date, JobNumber = jobno };
        var resp = await PostAsJsonAsync(ExtrasJobHoursURL, param);
        // The by-price endpoint returns the multi-job shape even for one job, split by price line.
        return await resp.ConvertContent<MultiJobHoursSummary>();
    }

    /// <summary>
    /// Gets the summary of hours
    /// </summary>
    /// <param name="jobnos">The jobs</param>
    /// <param name="date">Date to load summary values</param>
    /// <returns>A Task with a new MultiJobHoursSummary</returns>
    public async Task<MultiJobHoursSummary> GetHours(IEnumerable<string> jobnos, DateTime date)
    {
        // Lazy projection, enumerated once when serialized; every entry shares the same date.
        var jps = jobnos.Select(j => new JobDateParameters { Date = date, JobNumber = j });
        var resp = await PostAsJsonAsync(MultiJobHoursURL, jps);
        return await resp.ConvertContent<MultiJobHoursSummary>();
    }
}
