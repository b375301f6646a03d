using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.ViewModels.Jobs;

/// <summary>
/// Rules the job screens share: numbering a job's extras, loading the user's pinned jobs and the
/// flag filters of the job list.
/// </summary>
public static class JobManagerLogic
{
    /// <summary>
    /// "BASE" while no extra has a number yet; otherwise one past the highest whole number among
    /// the extras' numbers (an extra being added has none yet and is passed over).
    /// </summary>
    public static string NextExtraNumber(IEnumerable<jobExtra>? extras)
    {
        var numbers = extras?.Select(e => e.Number).Where(n => !string.IsNullOrWhiteSpace(n)).ToList() ?? [];
        if (numbers.Count == 0) return "BASE";
        var highest = numbers.Select(n => int.TryParse(n.Trim(), out var value) ? value : 0).DefaultIfEmpty(0).Max();
        return (highest + 1).ToString();
    }

    /// <summary>
    /// The current user's pinned jobs: the pins are stored first so the jobs can find them, and a
    /// job pinned twice loads once.
    /// </summary>
    public static async Task<IReadOnlyList<job>> LoadPinnedJobsAsync(
        JobFunctionService jobService,
        ILocator locator,
        CancellationToken cancellationToken = default)
    {
        var pins = await jobService.LoadJobPins().WaitAsync(cancellationToken);
        if (pins is null || !pins.Any())
            return [];
        locator.Repository(null).StoreItems(pins);
        var jobs = await jobService.LoadJobs(pins.Select(p => p.jobId).Distinct()).WaitAsync(cancellationToken);
        return jobs?.ToList() ?? [];
    }

    /// <summary>Keeps the jobs that have every flag asked for; a flag not asked for filters nothing.</summary>
    public static IEnumerable<job> ApplyFlagFilters(
        IEnumerable<job> jobs,
        bool active,
        bool unBilled,
        bool pinned,
        bool billing,
        bool retention,
        bool detailing,
        bool fieldMeasure,
        bool rush,
        ILocator locator) =>
        jobs.Where(j =>
            (!active || j.IsActive)
            && (!unBilled || JobUnbilledFilter.IsUnbilled(j))
            && (!pinned || j.IsPinned(locator))
            && (!billing || j.IsFlagged)
            && (!retention || j.FlagForRetention)
            && (!detailing || j.FlagForDetailing)
            && (!fieldMeasure || j.FlagForFieldMeasure)
            && (!rush || j.FlagForRush));
}
