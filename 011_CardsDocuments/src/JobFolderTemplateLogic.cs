using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Cards.Documents;

/// <summary>
/// Pure logic behind creating a job folder from the settings JobFolderTemplate.
/// Given the library share and a job number it finds the job's folder that
/// Teams has provisioned and writes the template tree under it. When Teams has
/// not provisioned it yet, nothing is created. No UI, no session, so it is unit
/// testable with a temporary folder.
/// </summary>
public static class JobFolderTemplateLogic
{
    /// <summary>
    /// Jobs ##-### are usually numbered by year in the shared Jobs library root
    /// such as Jobs 2026 - Documents. The job number's leading two digits give
    /// the year within that century (26-024 is 2026). A job number that does not
    /// start with two digits falls back to the current year.
    /// </summary>
    public static int YearFromJobNumber(string jobNumber, DateTime? now = null)
    {
        DateTime current = now ?? DateTime.Now;
        // For example, in 2026 the century is 2000, so "26-024" gives 2026 and "99-001" gives
        // 2099, never 1999.
        int century = current.Year / 100 * 100;
        if (string.IsNullOrWhiteSpace(jobNumber) || jobNumber.Length < 2)
        {
            return current.Year;
        }
        // int.TryParse accepts a leading sign or space, so "-5x" parses as -5 and gives 1995.
        if (!int.TryParse(jobNumber.Substring(0, 2), out int suffix))
        {
            return current.Year;
        }
        return century + suffix;
    }

    /// <summary>
    /// Characters Windows refuses in a file or folder name. A job number built
    /// from user input must not carry any of these, or directory creation would
    /// fail part way and leave a half built tree.
    /// </summary>
    private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

    /// <summary>
    /// True when a name is safe to pass to Directory.Create as one path segment:
    /// non empty after trimming, not "." or "..", with no invalid characters.
    /// On success <paramref name="sanitized"/> is the trimmed name.
    /// </summary>
    public static bool TrySanitizeFolderName(string name, out string sanitized)
    {
        sanitized = (name ?? string.Empty).Trim();
        if (sanitized.Length == 0 || sanitized == "." || sanitized == "..")
        {
            return false;
        }
        if (sanitized.IndexOfAny(InvalidNameChars) >= 0)
        {
            return false;
        }
        // Control characters are unprintable and never belong in a name.
        foreach (char c in sanitized)
        {
            if (char.IsControl(c))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The year library (for example Jobs 2026 - Documents) under the share and
    /// job year, or null when none is found. The Jobs root is preferred; a
    /// legacy search folder that is itself the year library is still accepted.
    /// </summary>
    public static string ResolveJobLibrary(string searchFolder, int year)
    {
        if (string.IsNullOrWhiteSpace(searchFolder) || !Directory.Exists(searchFolder))
        {
            return null;
        }

        string jobsRoot = Path.Combine(searchFolder, "Jobs");
        // The Jobs\<year> layout is checked first, then "Jobs <year> - Documents", then the search
        // folder itself.
        string inJobsRoot = Path.Combine(jobsRoot, year.ToString());
        if (Directory.Exists(inJobsRoot))
        {
            return inJobsRoot;
        }

        string inSearch = Path.Combine(searchFolder, $"Jobs {year} - Documents");
        if (Directory.Exists(inSearch))
        {
            return inSearch;
        }

        string folderName = new DirectoryInfo(searchFolder).Name;
        // The last fallback accepts any folder whose own name contains "job" and the year.
        if (folderName.Contains("job", StringComparison.OrdinalIgnoreCase)
            && folderName.Contains(year.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return searchFolder;
        }

        return null;
    }

    /// <summary>
    /// True when a folder name is the job alone or a Teams folder tied to this
    /// job via the job number as a prefix followed by a space, "(", "-" or "_".
    ///
    /// Bare prefix without a trailing boundary never matches, so 24-009 does not
    /// match 24-0091. 26-0000 matches Teams 26-0000 - design, not 26-00001 or
    /// 126-0000.
    /// </summary>
    public static bool IsJobFolderName(string folderName, string jobNumber)
    {
        if (string.IsNullOrWhiteSpace(folderName) || string.IsNullOrWhiteSpace(jobNumber))
        {
            return false;
        }

        string token = jobNumber.Trim();
        if (folderName.Equals(token, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return IsChannelTiedFolderName(folderName, token);
    }

    /// <summary>
    /// Teams channel or job folder that belongs to this job: exact job folder,
    /// or job number immediately followed by a space, "(", "-" or "_" before
    /// the channel name. Example: 26-0000 matches 26-0000 - design but not
    /// 26-00001.
    /// </summary>
    public static bool IsChannelTiedFolderName(string folderName, string jobNumber)
    {
        if (string.IsNullOrWhiteSpace(folderName) || string.IsNullOrWhiteSpace(jobNumber))
        {
            return false;
        }

        string token = jobNumber.Trim();
        if (folderName.Equals(token, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Requiring a separator after the number stops "24-009" from matching "24-0091".
        return folderName.StartsWith(token + " ", StringComparison.OrdinalIgnoreCase)
               || folderName.StartsWith(token + "(", StringComparison.OrdinalIgnoreCase)
               || folderName.StartsWith(token + "-", StringComparison.OrdinalIgnoreCase)
               || folderName.StartsWith(token + "_", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The existing job folder in the library: the job number alone, or any
    /// &lt;JobNumber&gt;-* / &lt;JobNumber&gt;_* channel folder Teams provisioned.
    /// When more than one matches, prefers the channel name and otherwise
    /// chooses a stable path order so every machine picks the same folder.
    /// </summary>
    public static string FindExistingJobDirectory(string library, string jobNumber)
    {
        return FindExistingJobDirectory(library, jobNumber, null, out _);
    }

    /// <summary>
    /// Same as <see cref="FindExistingJobDirectory(string,string)"/> with an
    /// optional selection log for diagnostics.
    /// </summary>
    public static string FindExistingJobDirectory(
        string library,
        string jobNumber,
        string channelName,
        out string selectionLog)
    {
        selectionLog = null;
        if (string.IsNullOrWhiteSpace(library)
            || !Directory.Exists(library)
            || string.IsNullOrWhiteSpace(jobNumber))
        {
            return null;
        }

        var candidates = new List<string>();
        foreach (string directory in Directory.GetDirectories(library))
        {
            // Only direct children are scanned, not nested folders.
            if (IsChannelTiedFolderName(Path.GetFileName(directory), jobNumber.Trim()))
            {
                candidates.Add(directory);
            }
        }

        string chosen = ChooseJobDirectory(candidates, channelName, out string reason);
        if (chosen == null)
        {
            return null;
        }

        selectionLog =
            $"Chose job folder \"{Path.GetFileName(chosen)}\" for {jobNumber.Trim()} ({reason}).";
        Trace.WriteLine(selectionLog);
        return chosen;
    }

    /// <summary>
    /// Picks one directory when several channel folders share the same job
    /// number. Exact channel name wins; otherwise a deterministic alphabetical
    /// first keeps every machine pointed at the same place. Exposed for tests.
    /// </summary>
    public static string ChooseJobDirectory(
        IReadOnlyList<string> directories,
        string channelName,
        out string reason)
    {
        reason = string.Empty;
        if (directories == null || directories.Count == 0)
        {
            return null;
        }

        var ordered = directories
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase)
            .ThenBy(path => path, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (ordered.Count == 0)
        {
            return null;
        }

        string preferred = (channelName ?? string.Empty).Trim();
        if (preferred.Length > 0)
        {
            // An exact channel name beats the alphabetical first. Without a match, the stable
            // order decides.
            string exact = ordered.FirstOrDefault(path =>
                string.Equals(
                    Path.GetFileName(path),
                    preferred,
                    StringComparison.OrdinalIgnoreCase));
            if (exact != null)
            {
                reason = "exact channel name";
                return exact;
            }
        }

        reason = "stable order";
        return ordered[0];
    }

    /// <summary>The default search folder under a user profile.</summary>
    public static string DefaultSearchFolder(string userProfileDirectory = null)
    {
        string profile = string.IsNullOrWhiteSpace(userProfileDirectory)
            ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
            : userProfileDirectory;
        return Path.Combine(profile, "PELSALOR");
    }

    /// <summary>
    /// Creates the template nodes inside the job's existing folder, a folder
    /// starting with the job number that Teams provisioned. When that folder is
    /// not there yet, nothing is created and the result reports it as not ready.
    /// Validation failures come back on the result so the caller can decide how
    /// to report them.
    /// </summary>
    public static JobFolderCreateResult CreateForJob(
        IEnumerable<JobFolderNode> template,
        string searchFolder,
        string jobNumber,
        DateTime? now = null,
        string userProfileDirectory = null,
        string channelName = null)
    {
        // The job number becomes a path segment, so it is validated before any lookup. The trimmed
        // form is used from here on.
        if (!TrySanitizeFolderName(jobNumber, out string safeJobNumber))
        {
            return JobFolderCreateResult.Failed("Job number is empty or not a valid folder name.");
        }

        if (string.IsNullOrWhiteSpace(searchFolder))
        {
            searchFolder = DefaultSearchFolder(userProfileDirectory);
        }

        int year = YearFromJobNumber(safeJobNumber, now);
        string library = ResolveJobLibrary(searchFolder, year);
        if (library is null)
        {
            return JobFolderCreateResult.Failed(
                $"Job folder location was not found for {year}. "
                + $"Set Tools → Settings → Search folder to the parent of \"Jobs {year} - Documents\" "
                + $"(the Jobs {year} library that contains 26-000). "
                + $"Current search folder: \"{searchFolder ?? ""}\".");
        }

        string jobDir = FindExistingJobDirectory(
            library,
            safeJobNumber,
            channelName,
            out string selectionLog);
        // No folder is created when none matches. The caller gets a waiting state, so a top-level
        // folder is not made ahead of Teams.
        if (jobDir is null)
        {
            return JobFolderCreateResult.ChannelNotReady(safeJobNumber, library);
        }

        var created = new List<string>();
        var skipped = new List<string>();
        // The job number is passed only as the prefix of skipped-node labels. The folders are
        // created under jobDir.
        WriteNodes(jobDir, template, created, skipped, safeJobNumber);
        return JobFolderCreateResult.Ok(jobDir, created, skipped, selectionLog);
    }

    private static void WriteNodes(
        string parent,
        IEnumerable<JobFolderNode> nodes,
        List<string> created,
        List<string> skipped,
        string path)
    {
        if (nodes is null)
        {
            return;
        }
        foreach (JobFolderNode node in nodes)
        {
            // An invalid name skips the node and its whole subtree, and the skip is recorded with
            // its path.
            if (!TrySanitizeFolderName(node?.Name, out string safeName))
            {
                skipped.Add(string.IsNullOrWhiteSpace(path)
                    ? node?.Name ?? ""
                    : path + "/" + node?.Name);
                continue;
            }

            string subPath = string.IsNullOrEmpty(path) ? safeName : path + "/" + safeName;
            string dir = Path.Combine(parent, safeName);
            EnsureDirectory(dir, created);
            WriteNodes(dir, node.Children, created, skipped, subPath);
        }
    }

    /// <summary>Creates the folder if missing and records it as created.</summary>
    private static void EnsureDirectory(string path, List<string> created)
    {
        // A folder that already exists is not listed in created, so a rerun reports only the new
        // folders.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            created.Add(path);
        }
    }
}

/// <summary>
/// Result of creating one jobs library folder. A missing Teams channel folder
/// is a normal waiting state and is not reported as an error to the user.
/// </summary>
public sealed class JobFolderCreateResult
{
    public bool Succeeded { get; init; }

    /// <summary>Full path of the job folder when <see cref="Succeeded"/> is true.</summary>
    public string JobFolder { get; init; }

    public string Error { get; init; }

    /// <summary>
    /// True when the job's channel folder is not in the library yet. Callers
    /// should stay quiet and let the next save retry once Microsoft Teams has
    /// provisioned the channel.
    /// </summary>
    public bool ChannelFolderMissing { get; init; }

    public IReadOnlyList<string> Folders { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Skipped { get; init; } = Array.Empty<string>();

    /// <summary>Why a channel folder was chosen when several could match.</summary>
    public string SelectionLog { get; init; }

    /// <summary>True when the caller should show <see cref="Error"/> to the user.</summary>
    public bool ReportToUser => !Succeeded && !ChannelFolderMissing && !string.IsNullOrWhiteSpace(Error);

    public static JobFolderCreateResult Ok(
        string jobFolder,
        IReadOnlyList<string> folders,
        IReadOnlyList<string> skipped,
        string selectionLog = null) =>
        new()
        {
            Succeeded = true,
            JobFolder = jobFolder,
            Folders = folders,
            Skipped = skipped,
            SelectionLog = selectionLog
        };

    public static JobFolderCreateResult Failed(string error) =>
        new() { Succeeded = false, Error = error };

    public static JobFolderCreateResult ChannelNotReady(string jobNumber, string library) =>
        new()
        {
            Succeeded = false,
            ChannelFolderMissing = true,
            Error =
                $"The Teams channel folder for {jobNumber} is not in \"{library}\" yet. "
                + "A top-level folder named only the job number was not created. "
                + "Create the Teams channel and Dorririo will use that folder."
        };
}
