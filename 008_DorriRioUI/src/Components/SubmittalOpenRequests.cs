using System;
using System.Collections.Concurrent;

namespace Dorririo.UI.Components;

/// <summary>
/// Remembers a request to open a submittal in another job until that job takes it.
/// </summary>
public static class SubmittalOpenRequests
{
    /// <summary>
    /// Job keys compare case-insensitively and are trimmed, so "ab1" and " AB1 " share one slot; a
    /// newer request for a job replaces the older one.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> Pending
        = new(StringComparer.OrdinalIgnoreCase);

    public static event Action<string, string>? Requested;

    public static void Request(string jobNumber, string submittalId)
    {
        if (string.IsNullOrWhiteSpace(jobNumber) || string.IsNullOrWhiteSpace(submittalId))
            return;
        var job = jobNumber.Trim();
        Pending[job] = submittalId;
        // The event carries the trimmed job, matching the key stored above; the submittal id is
        // stored and sent untrimmed.
        Requested?.Invoke(job, submittalId);
    }

    public static string? Take(string jobNumber)
    {
        if (string.IsNullOrWhiteSpace(jobNumber))
            return null;
        // Take removes the entry, so each request is delivered at most once.
        return Pending.TryRemove(jobNumber.Trim(), out var id) ? id : null;
    }

    /// <summary>Job number out of the glue row text "Submittal# {Job} {Package}".</summary>
    public static string? JobNumberFromGlue(string? numberLine)
    {
        var line = (numberLine ?? string.Empty).Trim();
        const string prefix = "Submittal# ";
        if (!line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            return null;
        var rest = line[prefix.Length..].Trim();
        if (rest.Length == 0)
            return null;
        // Needs a package after the job: "Submittal# 1234 A" gives "1234", while "Submittal# 1234"
        // alone yields null.
        var space = rest.IndexOf(' ');
        return space <= 0 ? null : rest[..space];
    }
}
