using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Cards.Services;

namespace DorriRio.Services
{
    /// <summary>
    /// The desktop's durable store of the material type and size catalog: one JSON snapshot in this
    /// computer's local application data (the environment's own folder), kept across restarts.
    /// </summary>
    public class LocalMTypeCacheService : IMaterialCatalogStore
    {
        private static readonly JsonSerializerOptions SaveOptions = new() { WriteIndented = true };
        private readonly string _path;

        public LocalMTypeCacheService()
            : this(Path.Combine(DesktopEnvironment.AppDataDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DesktopEnvironment.Active), "mtypecache.json"))
        {
        }

        public LocalMTypeCacheService(string path)
        {
            _path = path;
        }

        /// <summary>Null when no snapshot has been written yet.</summary>
        public async Task<MTypeCacheStorage?> ReadAsync(CancellationToken cancellationToken = default)
        {
            if (!File.Exists(_path)) return null;
            await using var stream = File.OpenRead(_path);
            return await JsonSerializer.DeserializeAsync<MTypeCacheStorage>(stream, cancellationToken: cancellationToken);
        }

        public async Task WriteAsync(MTypeCacheStorage snapshot, CatalogStamp stamp, CancellationToken cancellationToken = default)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            await using var stream = File.Create(_path);
            await JsonSerializer.SerializeAsync(stream, snapshot.WithStamp(stamp), SaveOptions, cancellationToken);
        }
    }
}
