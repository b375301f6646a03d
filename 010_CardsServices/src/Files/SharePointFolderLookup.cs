using System;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Services.Files;

/// <summary>
/// Finds the SharePoint folder of the job or bid a <see cref="Glue" /> row links to.
/// </summary>
public static class SharePointFolderLookup
{
	/// <summary>Loads a job by id, falling back to its number - both may be null on an old row.</summary>
	public delegate Task<IJob?> JobLoader(string? jobId, string? jobNumber);

	/// <summary>
	/// A <see cref="JobLoader" /> that loads through the locator's JobFunctionService, by id first and then by number.
	/// Yields <see langword="null" /> when no such service is available.
	/// </summary>
	public static JobLoader LoaderFor(ILocator? loc) =>
		async (jobId, jobNumber) =>
		{
			// A missing locator, scope or service yields null and not an exception, so callers
			// fall back to NotFound.
			JobFunctionService? service = loc?.Current?.GetService<JobFunctionService>();

			if (service == null)
			{
				return null;
			}

			IJob? job = null;

			if (!string.IsNullOrWhiteSpace(jobId))
			{
				job = await service.LoadJobById(jobId);
			}

			// The number lookup runs only when the id gave nothing; the number is trimmed because
			// descriptions may carry spaces.
			if (job == null && !string.IsNullOrWhiteSpace(jobNumber))
			{
				job = await service.LoadJobByNumber(jobNumber.Trim());
			}

			return job;
		};

	/// <summary>The job's folder (number or id) from its IJob, or <see langword="null" /> when it never existed.</summary>
	public static Task<string?> JobFolderAsync(ILocator loc, string? jobId, string? jobNumber) =>
		JobFolderAsync(LoaderFor(loc), jobId, jobNumber);

	/// <summary>The job (number or id) folder's SharePoint URL, or <see langword="null" /> when it never existed.</summary>
	public static async Task<string?> JobFolderAsync(JobLoader load, string? jobId, string? jobNumber)
	{
		// With neither id nor number there is nothing to load, so the loader is never called.
		if (string.IsNullOrWhiteSpace(jobId) && string.IsNullOrWhiteSpace(jobNumber))
		{
			return null;
		}

		try
		{
			return SharePointLinks.TryJobFolder(await load(jobId, jobNumber));
		}
		catch (OperationCanceledException)
		{
			// Cancellation propagates; every other load failure is treated as no folder.
			throw;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>The folder the glue points at.</summary>
	public static Task<string?> GlueFolderAsync(Glue glue, ILocator loc) => GlueFolderAsync(glue, LoaderFor(loc));

	/// <summary>Whether the glue has a folder at all - used to decide whether to show the Folder menu entry.</summary>
	public static bool HasFolder(Glue glue) => IsJobLink(glue) || IsBidLink(glue);

	/// <summary>Whether the glue links to a job - the id is job~&lt;id&gt;.</summary>
	public static bool IsJobLink(Glue glue) => glue?.LinkToId?.StartsWith("job~", StringComparison.Ordinal) == true;

	/// <summary>Whether the glue links to a bid - the id is bid~&lt;id&gt;.</summary>
	public static bool IsBidLink(Glue glue) => glue?.LinkToId?.StartsWith("bid~", StringComparison.Ordinal) == true;

	/// <summary>The folder the glue points at.</summary>
	public static Task<string?> GlueFolderAsync(Glue glue, JobLoader load)
	{
		if (IsJobLink(glue))
		{
			// The glue's LinkToId doubles as the job id, and the description's number is the
			// fallback.
			return JobFolderAsync(load, glue.LinkToId, GlueNumber(glue));
		}

		if (IsBidLink(glue))
		{
			// Bids need no load: the folder comes from the number alone.
			return Task.FromResult(SharePointLinks.TryBidFolder(GlueNumber(glue)));
		}

		return Task.FromResult<string?>(null);
	}

	/// <summary>The job or bid number off the glue row. The description line is the number and then the NAME.</summary>
	public static string? GlueNumber(Glue glue)
	{
		// Only the number line of the description matters; an empty one means no number.
		string line = TaskGlueSearch.NumberLine(glue?.Description).Trim();

		if (line.Length == 0)
		{
			return null;
		}

		// The number ends at the first space or tab, so "23-104 Main St" gives "23-104".
		int space = line.IndexOfAny(new[] { ' ', '\t' }); // numbers are just one word

		return space < 0 ? line : line.Substring(0, space);
	}
}
