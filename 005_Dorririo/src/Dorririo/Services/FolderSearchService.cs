using Cards.Services.Files;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DorriRio.Services
{
    /// <summary>
    /// Finds bid and job folders under the search folder, where the synced document libraries live:
    /// "Bids - Documents\&lt;year&gt;\&lt;bid number ...&gt;" and "Jobs &lt;year&gt; - Documents\&lt;job number ...&gt;".
    /// The year comes from the first two digits of the number.
    /// </summary>
    public class FolderSearchService
    {
        /// <summary>
        /// The bid's folder: a folder of the bid's year named for the bid number, preferring one
        /// whose name also holds the second key (a job or alternate number). Null when none exists.
        /// </summary>
        public Task<DirectoryInfo?> FindBidAsync(string searchPath, string bidNumber, string? secondKey)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(bidNumber) || !SharePointLinks.TryYear(bidNumber, out int year))
                    return null;
                var yearFolder = FindCurrentBidFolder(searchPath, year);
                if (yearFolder is not { Exists: true })
                    return null;
                var matches = yearFolder.EnumerateDirectories()
                    .Where(d => d.Name.StartsWith(bidNumber.Trim(), StringComparison.OrdinalIgnoreCase))
                    .ToList();
                if (!string.IsNullOrWhiteSpace(secondKey))
                    return matches.FirstOrDefault(d => d.Name.Contains(secondKey!.Trim(), StringComparison.OrdinalIgnoreCase));
                return matches.FirstOrDefault();
            });
        }

        /// <summary>The job's folder in the jobs library of its year, or null.</summary>
        public Task<DirectoryInfo?> FindJobAsync(string searchPath, string jobNumber)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(jobNumber) || !SharePointLinks.TryYear(jobNumber, out int year))
                    return null;
                var library = Library(searchPath, name => SharePointLinks.LibrarySite(name) == SharePointLinks.JobsSite(year)
                    && !name.Equals(SharePointLinks.BidsLibraryFolder, StringComparison.OrdinalIgnoreCase));
                return library?.EnumerateDirectories()
                    .FirstOrDefault(d => d.Name.StartsWith(jobNumber.Trim(), StringComparison.OrdinalIgnoreCase));
            });
        }

        /// <summary>The year's folder in the bids library (it may not exist yet).</summary>
        public DirectoryInfo? FindCurrentBidFolder(string searchPath, int year)
        {
            var library = Library(searchPath, name => name.Equals(SharePointLinks.BidsLibraryFolder, StringComparison.OrdinalIgnoreCase));
            return library is null ? null : new DirectoryInfo(Path.Combine(library.FullName, year.ToString()));
        }

        /// <summary>The search folder itself or the first folder below it (two levels) the test accepts.</summary>
        private static DirectoryInfo? Library(string searchPath, Func<string, bool> isLibrary)
        {
            if (string.IsNullOrWhiteSpace(searchPath) || !Directory.Exists(searchPath))
                return null;
            var root = new DirectoryInfo(searchPath);
            if (isLibrary(root.Name))
                return root;
            foreach (var child in root.EnumerateDirectories())
            {
                if (isLibrary(child.Name))
                    return child;
            }
            return root.EnumerateDirectories()
                .SelectMany(d => d.EnumerateDirectories())
                .FirstOrDefault(d => isLibrary(d.Name));
        }
    }

    /// <summary>
    /// Finds a folder named for a number anywhere up to three levels under the search folder,
    /// nearest first.
    /// </summary>
    public class FolderSearchService2
    {
        public Task<DirectoryInfo?> FindDirectoryAsync(string searchPath, string number)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(searchPath) || string.IsNullOrWhiteSpace(number) || !Directory.Exists(searchPath))
                    return null;
                var level = new[] { new DirectoryInfo(searchPath) }.AsEnumerable();
                for (int depth = 0; depth < 3; depth++)
                {
                    level = level.SelectMany(d => d.EnumerateDirectories()).ToList();
                    var found = level.FirstOrDefault(d => d.Name.StartsWith(number.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (found is not null)
                        return found;
                }
                return null;
            });
        }
    }
}
