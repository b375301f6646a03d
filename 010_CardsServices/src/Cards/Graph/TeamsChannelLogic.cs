/*
 * Holds string rules for Teams channel names and for matching a job to its team, plus the request
 * and result types the channel service uses. A name is built from the job number, customer and job
 * name: each segment is sanitized, and then the assembled name is sanitized again. Sanitizing
 * removes invalid characters, collapses periods and whitespace, trims, and truncates.
 * ValidateChannelName reports the same rules as messages, and the service rejects a name on any
 * message before calling Teams. Other helpers derive the team year from a job number, pick a team
 * or channel by display name, classify name-conflict errors, and copy a created channel's ids onto
 * the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cards.Documents;
using Cards.Graph.Models;

namespace Cards.Graph;

public static class TeamsChannelLogic
{
    /// <summary>
    /// The whole name is capped at 50 characters. The customer segment is capped at 5 and the job
    /// name at 35 before the number, space and parentheses are added.
    /// </summary>
    public const int MaxChannelNameLength = 50;
    public const int MaxCustomerSegmentLength = 5;
    public const int MaxJobNameSegmentLength = 35;

    /// <summary>
    /// Straight and curly double quotes are both listed. A single '.' is allowed and is handled
    /// separately.
    /// </summary>
    public static readonly char[] InvalidCharacters =
    {
        '~', '#', '%', '&', '*', '{', '}', '+', '/', '\\', ':', '<', '>', '?', '|', '\'', '"', '“', '”'
    };

    public static bool ContainsSpecialCharacters(string? input)
    {
        if (string.IsNullOrEmpty(input))
            return false;

        // Two periods in a row count as invalid even though a single '.' is allowed.
        if (input.Contains("..", StringComparison.Ordinal))
            return true;

        foreach (var ch in input)
        {
            if (Array.IndexOf(InvalidCharacters, ch) >= 0)
                return true;
        }

        return false;
    }

    public static string SpecialCharactersContained(string? input)
    {
        if (string.IsNullOrEmpty(input))
            return string.Empty;

        var found = new List<string>();
        if (input.Contains("..", StringComparison.Ordinal))
            found.Add("..");

        foreach (var ch in input)
        {
            // Entries are deduplicated in first-seen order after any "..", so "a..b##c/" gives
            // ".., #, /".
            if (Array.IndexOf(InvalidCharacters, ch) >= 0 && !found.Contains(ch.ToString()))
                found.Add(ch.ToString());
        }

        return string.Join(", ", found);
    }

    public static string StripSpecialCharacters(string? input)
    {
        if (string.IsNullOrEmpty(input))
            return string.Empty;

        var sb = new StringBuilder(input.Length);
        foreach (var ch in input)
        {
            // Removing a character can join periods, as "a.#.b" becomes "a..b", so the collapse
            // step must follow.
            if (Array.IndexOf(InvalidCharacters, ch) < 0)
                sb.Append(ch);
        }

        // Collapse any resulting consecutive periods
        return CollapseConsecutivePeriods(sb.ToString());
    }

    /// <summary>
    /// Steps run in this order: strip, collapse whitespace, trim, truncate to MaxChannelNameLength.
    /// </summary>
    public static string SanitizeChannelName(string? input) =>
        Truncate(CollapseWhitespace(StripSpecialCharacters(input)).Trim(), MaxChannelNameLength);

    /// <summary>
    /// Applies the same length and character validation used when creating Teams channel names.
    /// Returns validation messages; empty list means the name is valid.
    /// </summary>
    public static IReadOnlyList<string> ValidateChannelName(string? name)
    {
        var issues = new List<string>();
        // Null is treated as empty. Issues accumulate, so a 60-character name containing '#'
        // yields two messages.
        var value = name ?? string.Empty;
        if (string.IsNullOrWhiteSpace(value))
            issues.Add("Channel Name is empty");

        if (value.Length > MaxChannelNameLength)
            issues.Add($"Channel Name is too long (must be {MaxChannelNameLength} characters or fewer)");

        if (ContainsSpecialCharacters(value))
            issues.Add($"Channel Name contains invalid special characters {SpecialCharactersContained(value)}");

        return issues;
    }

    public static bool IsValidChannelName(string? name) => ValidateChannelName(name).Count == 0;

    /// <summary>
    /// Parses the first two characters and adds them to the current century start. For example,
    /// "24001" in 2025 gives 2000 + 24 = 2024. Input shorter than two characters or with a
    /// non-numeric prefix gives the current year, and the now parameter lets callers fix the date.
    /// </summary>
    public static int GetYearFromJobNumber(string? jobNumber, DateTime? now = null)
    {
        var current = now ?? DateTime.Now;
        var currentCenturyStart = (current.Year / 100) * 100;

        if (string.IsNullOrWhiteSpace(jobNumber) || jobNumber.Length < 2)
            return current.Year;

        if (!int.TryParse(jobNumber.Substring(0, 2), out var jobCentury))
            return current.Year;

        return currentCenturyStart + jobCentury;
    }

    /// <summary>
    /// Returns the first team whose display name contains both "JOB" and the year text, ignoring
    /// case. A null display name never matches, and enumeration order decides between several
    /// matches.
    /// </summary>
    public static Team? FindJobTeam(IEnumerable<Team> teams, int year)
    {
        if (teams == null)
            return null;

        var yearText = year.ToString();
        return teams.FirstOrDefault(t =>
            (t.DisplayName?.Contains("JOB", StringComparison.OrdinalIgnoreCase) ?? false)
            && (t.DisplayName?.Contains(yearText, StringComparison.OrdinalIgnoreCase) ?? false));
    }

    /// <summary>
    /// A non-blank Nickname is preferred; otherwise Name is returned as-is and may be null.
    /// </summary>
    public static string? CustomerDisplayName(IJob? job)
    {
        var customer = job?.customer;
        if (customer is null)
            return null;

        if (!string.IsNullOrWhiteSpace(customer.Nickname))
            return customer.Nickname;

        return customer.Name;
    }

    /// <summary>
    /// Example: "24001", "Acme Corp" and "Roof/Repair" give segments "Acme " and "RoofRepair". The
    /// format step gives "24001 Acme  (RoofRepair)", which the final sanitize collapses to "24001
    /// Acme (RoofRepair)".
    /// </summary>
    public static string BuildChannelName(string? jobNumber, string? customerName, string? jobName)
    {
        var number = (jobNumber ?? string.Empty).Trim();
        var customer = Truncate(SanitizeChannelName(customerName), MaxCustomerSegmentLength);
        var jobLabel = Truncate(SanitizeChannelName(jobName), MaxJobNameSegmentLength);

        string name;
        // The number alone is used only when both segments are blank. A customer with no job label
        // still produces "()".
        if (string.IsNullOrWhiteSpace(customer) && string.IsNullOrWhiteSpace(jobLabel))
            name = number;
        else if (string.IsNullOrWhiteSpace(customer))
            name = $"{number} ({jobLabel})";
        else
            name = $"{number} {customer} ({jobLabel})";

        return SanitizeChannelName(name);
    }

    /// <summary>
    /// Only the channel id decides; a team id alone does not count.
    /// </summary>
    public static bool JobAlreadyHasChannel(IJob? job) =>
        job is not null && !string.IsNullOrWhiteSpace(job.TeamChannelId);

    /// <summary>
    /// Null ids become empty strings. An empty channel id would make JobAlreadyHasChannel false
    /// again.
    /// </summary>
    public static void ApplyChannelToJob(IJob job, string? teamId, Channel channel)
    {
        job.TeamId = teamId ?? string.Empty;
        job.TeamChannelId = channel.Id ?? string.Empty;
        job.TeamChannelName = channel.DisplayName ?? string.Empty;
    }

    public static bool IsNameAlreadyExistsError(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return false;

        // "already exist" also matches "already exists" and "already existed".
        return message.Contains("already exist", StringComparison.OrdinalIgnoreCase)
            || message.Contains("nameAlreadyExists", StringComparison.OrdinalIgnoreCase);
    }

    public static Channel? FindChannelByName(IEnumerable<Channel>? channels, string? channelName)
    {
        if (channels is null || string.IsNullOrWhiteSpace(channelName))
            return null;

        // Needs an exact display-name match, ignoring case, and the first match wins.
        return channels.FirstOrDefault(c =>
            string.Equals(c.DisplayName, channelName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Cuts by UTF-16 length and turns null into empty.
    /// </summary>
    private static string Truncate(string? value, int max)
    {
        if (string.IsNullOrEmpty(value) || value.Length <= max)
            return value ?? string.Empty;

        return value.Substring(0, max);
    }

    private static string CollapseConsecutivePeriods(string value)
    {
        // Loops because one Replace pass can leave pairs, as "...." becomes ".." and only then
        // ".".
        while (value.Contains("..", StringComparison.Ordinal))
            value = value.Replace("..", ".", StringComparison.Ordinal);

        return value;
    }

    /// <summary>
    /// Each run of any whitespace, tabs and newlines included, becomes one space. Leading and
    /// trailing spaces are left for the caller's Trim.
    /// </summary>
    private static string CollapseWhitespace(string value)
    {
        var sb = new StringBuilder(value.Length);
        var previousWasWhitespace = false;
        foreach (var ch in value)
        {
            if (char.IsWhiteSpace(ch))
            {
                if (!previousWasWhitespace)
                {
                    sb.Append(' ');
                    previousWasWhitespace = true;
                }
                continue;
            }

            sb.Append(ch);
            previousWasWhitespace = false;
        }

        return sb.ToString();
    }
}

/// <summary>
/// Optional overrides for CreateForJobAsync. Null or blank fields fall back to derived values.
/// </summary>
public sealed class TeamsChannelCreateRequest
{
    public string? TeamId { get; init; }
    public string? ChannelName { get; init; }
    public string? CustomerDisplayName { get; init; }
    public string? Description { get; init; }
    public bool EnsureFolders { get; init; }
    /// <summary>Saved job folder hierarchy (including custom folders).</summary>
    public IEnumerable<JobFolderNode>? Folders { get; init; }
}

/// <summary>
/// Ok carries the channel, team id and an optional warning, Failed carries only Error, and Cancel
/// sets only Cancelled.
/// </summary>
public sealed class TeamsChannelCreateResult
{
    public bool Succeeded { get; init; }
    public bool Cancelled { get; init; }
    public string? Error { get; init; }
    public string? Warning { get; init; }
    public Channel? Channel { get; init; }
    public string? TeamId { get; init; }

    public static TeamsChannelCreateResult Ok(Channel channel, string? teamId, string? warning = null) =>
        new() { Succeeded = true, Channel = channel, TeamId = teamId, Warning = warning };

    public static TeamsChannelCreateResult Failed(string error) => new() { Error = error };

    public static TeamsChannelCreateResult Cancel() => new() { Cancelled = true };
}

/// <summary>
/// Returned by channel operations. The service also builds Ok itself when it adopts an existing
/// channel after a name conflict.
/// </summary>
public sealed class TeamsChannelMutationResult
{
    public bool Succeeded { get; init; }
    public Channel? Channel { get; init; }
    public string? Error { get; init; }

    public static TeamsChannelMutationResult Ok(Channel channel) => new() { Succeeded = true, Channel = channel };

    public static TeamsChannelMutationResult Failed(string error) => new() { Error = error };
}

public sealed class CreateChannelResponse
{
    public bool Succeed { get; set; }
    public Channel? Channel { get; set; }
    public string? Error { get; set; }
}
