using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Cards.Documents;
using Cards.Graph;

namespace Cards.Services.Files;

/// <summary>
/// Builds a SharePoint URL to open when an attachment's file can't be opened locally.
///
/// <para>Every site lives under <see cref="Origin" />. A job's folder is on the <c>Jobs&lt;year&gt;</c> site, by the year of the job
/// number; a bid's folder is on the <see cref="BidsSite" /> site, under its year.</para>
/// </summary>
public static class SharePointLinks
{
    /// <summary>The document root every site sits under.</summary>
    public const string Origin = "https://pelsalor.sharepoint.com";

    /// <summary>The site the bids live on.</summary>
    public const string BidsSite = "BIDS2";

    /// <summary>The document library the folders live in on every site.</summary>
    public const string DocumentsLibrary = "Shared Documents";

    /// <summary>The local folder name that stands for the bids library.</summary>
    public const string BidsLibraryFolder = "Bids - Documents";

    /// <summary>The site a job's library lives on, by the job's year - which is what the job number starts with.</summary>
    public static string JobsSite(int year) => JobsSiteOverrides.TryGetValue(year, out string site) ? site : $"Jobs{year}";

    /// <summary>The existing job folder for this job, or <see langword="null" /> if the number carries no year.</summary>
    public static string? TryJobFolder(IJob job)
    {
        // A job number without a two-digit year prefix has no Jobs site, so no URL is built.
        if (job == null || !TryYear(job.number, out int year))
        {
            return null;
        }

        string folder = JobFolderName(job);

        if (string.IsNullOrWhiteSpace(folder))
        {
            return null;
        }

        return Url(JobsSite(year), DocumentsLibrary, folder);
    }

    /// <summary>The bid FOLDER, <see langword="null" /> for no bid number or one with no year.</summary>
    public static string? TryBidFolder(IBid bid) => TryBidFolder(bid?.number);

    /// <summary>The bid FOLDER, <see langword="null" /> for no bid number or one with no year.</summary>
    public static string? TryBidFolder(string? bidNumber)
    {
        // The trimmed number is reused below; a number with no leading year gives null rather than
        // a guessed folder.
        if (string.IsNullOrWhiteSpace(bidNumber) || !TryYear(bidNumber, out int year))
        {
            return null;
        }

        // The year then the number, because the bids library holds the years.

        return Url(BidsSite, DocumentsLibrary, year.ToString(), bidNumber.Trim());
    }

    /// <summary>
    /// The folder's NAME as SharePoint/Teams hold it: the job's stored <see cref="IJob.TeamChannelName" /> when it has one,
    /// else the channel name built from number, customer and name.
    /// </summary>
    public static string JobFolderName(IJob job)
    {
        // A stored channel name wins over one rebuilt from number, customer and name, which could
        // differ after renames.
        if (!string.IsNullOrWhiteSpace(job.TeamChannelName))
        {
            return job.TeamChannelName.Trim();
        }

        return TeamsChannelLogic.BuildChannelName(job.number, TeamsChannelLogic.CustomerDisplayName(job), job.name).Trim();
    }

    /// <summary>Reads the year from the first two digits of a job or bid number; <see langword="false" /> where there is none.</summary>
    public static bool TryYear(string number, out int year)
    {
        year = 0;

        if (string.IsNullOrWhiteSpace(number))
        {
            return false;
        }

        number = number.Trim();

        // Both leading characters must be digits, so "2-100" or "B23" have no year and yield no
        // folder.
        if (number.Length < 2 || !char.IsDigit(number[0]) || !char.IsDigit(number[1]))
        {
            return false;
        }

        if (!int.TryParse(number.AsSpan(0, 2), out int yy))
        {
            return false;
        }

        // Two-digit years map into the 2000s only: "23-104" gives 2023, and "99-1" gives 2099, not
        // 1999.
        year = 2000 + yy;

        return true;
    }

    /// <summary>
    /// The SharePoint url a local path under a library folder mirrors, or <see langword="null" /> when it is not under one.
    /// </summary>
    public static string? TryFromLocalPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // Segments, not a string match, so both slash styles work.

        string[] expanded = path.Trim().Split(Separators, StringSplitOptions.RemoveEmptyEntries);

        // The first segment that names a library wins; earlier segments such as a drive or sync
        // root are dropped.
        for (int i = 0; i < expanded.Length; i++)
        {
            string? site = LibrarySite(expanded[i]);

            if (site == null)
            {
                continue;
            }

            string[] rest = expanded.Skip(i + 1).ToArray();

            // Any "." or ".." after the library folder makes the path refuse a URL rather than
            // walk out of the library.
            if (rest.Any(s => s.Trim() is "." or ".."))
            {
                return null;
            }

            // Everything after the library folder becomes the path inside "Shared Documents" on
            // that site.
            return Url(site, new[] { DocumentsLibrary }.Concat(rest).ToArray());
        }

        return null;
    }

    /// <summary>The SharePoint site a document library lives on, or <see langword="null" /> for a folder that is not a library.</summary>
    public static string? LibrarySite(string folderName)
    {
        if (string.IsNullOrWhiteSpace(folderName))
        {
            return null;
        }

        string folder = folderName.Trim();

        if (folder.Equals(BidsLibraryFolder, StringComparison.OrdinalIgnoreCase))
        {
            return BidsSite;
        }

        Match library = JobsLibraryFolder.Match(folder);

        // A "Jobs 2023 - Documents" folder resolves through JobsSite, so the 2023 override applies
        // here too.
        return library.Success && int.TryParse(library.Groups["year"].Value, out int year) ? JobsSite(year) : null;
    }

    /// <summary>Whether a stored attachment value is itself a web url, so there is nothing to construct.</summary>
    public static bool IsWebUrl(string? value) =>
        !string.IsNullOrWhiteSpace(value) &&
        Uri.TryCreate(value.Trim(), UriKind.Absolute, out Uri? u) &&
        (u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeHttp);

    /// <summary>
    /// Each segment is escaped on its own, so spaces in "Shared Documents" become %20 while the
    /// joining slashes stay literal.
    /// </summary>
    private static string Url(string site, params string[] segments) =>
        $"{Origin}/sites/{site}/{string.Join("/", segments.Select(Uri.EscapeDataString))}";

    /// <summary>The years whose jobs live on a differently named site.</summary>
    private static readonly IReadOnlyDictionary<int, string> JobsSiteOverrides = new Dictionary<int, string> { [2023] = "Jobs2023946" };

    /// <summary>
    /// Anchored and case-insensitive: the whole segment must be "Jobs yyyy - Documents" with a
    /// four-digit year.
    /// </summary>
    private static readonly Regex JobsLibraryFolder = new(@"^Jobs (?<year>\d{4}) - Documents$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly char[] Separators = ['\\', '/'];
}
