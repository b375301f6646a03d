using System;
using System.IO;
using Cards.Documents;
using Cards.Services;
using Newtonsoft.Json;

namespace DorriRio.Services
{
    /// <summary>
    /// Keeps the one LocalSettings object in a JSON file per user under this computer's local
    /// application data (the environment's own folder), so each user of the computer has their own
    /// settings.
    /// </summary>
    public class LocalSettingsService
    {
        private readonly LocalSettings _settings;
        private readonly string _folder;
        private string? _path;

        public LocalSettingsService(LocalSettings settings)
            : this(settings, DesktopEnvironment.AppDataDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DesktopEnvironment.Active))
        {
        }

        public LocalSettingsService(LocalSettings settings, string folder)
        {
            _settings = settings;
            _folder = folder;
        }

        /// <summary>
        /// Reads the user's file into the shared settings object and returns it. A missing or
        /// unreadable file leaves the settings as they are.
        /// </summary>
        public LocalSettings Load(user? u)
        {
            var name = u?.Id is { Length: > 0 } id ? id : "default";
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            _path = Path.Combine(_folder, $"localsettings.{name}.json");
            try
            {
                if (File.Exists(_path))
                {
                    JsonConvert.PopulateObject(File.ReadAllText(_path), _settings,
                        new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                // Settings are a convenience: a bad file starts from the defaults.
            }
            return _settings;
        }

        /// <summary>Writes the settings to the file of the user last loaded (the default file if none was).</summary>
        public void Save()
        {
            _path ??= Path.Combine(_folder, "localsettings.default.json");
            Directory.CreateDirectory(_folder);
            File.WriteAllText(_path, JsonConvert.SerializeObject(_settings, Formatting.Indented));
        }
    }
}
