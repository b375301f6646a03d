using Cards.Documents;
using System.Threading;
using System.Threading.Tasks;

namespace Cards.Services
{
    /// <summary>
    ///     The cached material catalog. Implemented per client.
    /// </summary>
    public interface IMaterialCatalogStore
    {
        /// <summary>
        ///     The newest cached catalog, or NULL when there is none or it cannot be read.
        /// </summary>
        Task<MTypeCacheStorage?> ReadAsync(CancellationToken cancellationToken = default);

        /// <summary>Writes a snapshot, stamped, and makes it current.</summary>
        Task WriteAsync(MTypeCacheStorage snapshot, CatalogStamp stamp, CancellationToken cancellationToken = default);
    }
}
