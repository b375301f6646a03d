using System;
using System.IO;
using System.Text.Json;

namespace Dorririo.UI.Shell
{
    /// <summary>Persists the Quick Search filter flags as a JSON file under the application-data folder so the toolbar remembers which document kinds were on between sessions. A missing or unreadable file yields null and the caller keeps its defaults.</summary>
    public sealed class QuickSearchFlagFile
    {
        /// <summary>The app-data subfolder the flag file lives in.</summary>
        public const string FolderName = "DorriRio";

        /// <summary>The flag file's name, within FolderName.</summary>
        public const string FileName = "quick-search-types.json";

        private readonly string _path;

        public QuickSearchFlagFile(string path)
        {
            _path = path;
        }

        /// <summary>The flag file's path under an application-data root supplied by the caller.</summary>
        public static string PathInApplicationData(string applicationDataFolder)
        {
            return Path.Combine(applicationDataFolder, FolderName, FileName);
        }

        public bool FileExists { get { return File.Exists(_path); } }

        /// <summary>The persisted flags, or null when the file is missing, unreadable, or corrupt -- the caller then keeps its defaults.</summary>
        public QuickSearchSettings Read()
        {
            // A missing file is the normal first-run case, so it returns null without entering the
            // catch.
            if (!File.Exists(_path)) return null;

            try
            {
                return QuickSearchSettingsJson.DeserializeOrNull(File.ReadAllText(_path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                // Leave the existing file to be overwritten by the next save.
                return null;
            }
        }

        /// <summary>Writes the flags; the write is atomic (temp file moved over the target) so a crash or a half-done save cannot leave a corrupt file behind.</summary>
        public void Write(QuickSearchSettings settings)
        {
            string dir = Path.GetDirectoryName(_path);
            // Path.GetDirectoryName returns empty for a bare file name, and CreateDirectory would
            // reject that.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

            // A unique temp name per save keeps two concurrent writers from clobbering each
            // other's half-written file.
            string tmp = _path + "." + Guid.NewGuid().ToString("N") + ".tmp";

            try
            {
                File.WriteAllText(tmp, QuickSearchSettingsJson.Serialize(settings));
                // The move replaces the target in one step, so readers see either the old file or
                // the new one, never a partial write.
                File.Move(tmp, _path, overwrite: true);
            }
            finally
            {
                // Reached with the temp file still present only when the write or move failed;
                // cleanup errors are swallowed so the original exception surfaces.
                if (File.Exists(tmp))
                {
                    try { File.Delete(tmp); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                }
            }
        }
    }

    /// <summary>The snapshot of the Quick Search filter flags; every document kind is on by default.</summary>
    public sealed class QuickSearchSettings
    {
        public bool Jobs { get; set; } = true;
        public bool Bids { get; set; } = true;
        public bool Scopes { get; set; } = true;
        public bool PurchaseOrders { get; set; } = true;
        public bool Shippers { get; set; } = true;
        public bool WorkOrders { get; set; } = true;
    }

    /// <summary>An in-memory IQuickSearchSettingsStore, for development and tests; it keeps the flags without any file access.</summary>
    public sealed class MemoryQuickSearchSettingsStore : IQuickSearchSettingsStore
    {
        /// <summary>
        /// Starts with every kind on, matching the defaults a missing file gives.
        /// </summary>
        private QuickSearchSettings _settings = new QuickSearchSettings();

        public System.Threading.Tasks.Task<QuickSearchSettings> LoadAsync()
        {
            return System.Threading.Tasks.Task.FromResult(_settings);
        }

        public System.Threading.Tasks.Task SaveAsync(QuickSearchSettings settings)
        {
            // Keeps the caller's instance itself, so later changes to that object show up in the
            // next load.
            _settings = settings;
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
