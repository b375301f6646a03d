using System;

namespace Calteto.Repository
{
    /// <summary>
    /// Extension helpers for <see cref="ILocator"/>.
    /// </summary>
    public static class CacheLeaseLocatorExtensions
    {
        /// <summary>
        /// Resolves <see cref="ICacheLeases"/> from the locator's current container and opens a lease.
        /// Returns <see cref="CacheLease.None"/> if the service is not registered.
        /// </summary>
        public static CacheLease OpenCacheLease(this ILocator locator, string owner)
        {
            // A missing locator, container or unregistered service all fall through to
            // CacheLease.None rather than throwing, so callers can dispose the result
            // unconditionally.
            var leases = locator?.Current?.GetService(typeof(ICacheLeases)) as ICacheLeases;
            return leases != null ? leases.Open(owner) : CacheLease.None;
        }

        /// <summary>
        /// Releases the leases held for a repository and, optionally, removes the repository from the
        /// keyed repository cache. A repository holding unsaved changes is left untouched.
        /// </summary>
        /// <param name="locator">Used to resolve <see cref="ICacheLeases"/> and, when dropping, the repository cache. May be null (no-op).</param>
        /// <param name="repository">The repository whose leases are released. Null is a no-op.</param>
        /// <param name="dropRepository">
        /// When true, the repository is also removed from the keyed repository cache, unless its
        /// <see cref="IRepository.Id"/> is empty or names the DEFAULT repository.
        /// </param>
        /// <returns>The number of released leases.</returns>
        public static int ReleaseCacheRepository(this ILocator locator, IRepository repository, bool dropRepository = false)
        {
            if (repository == null) return 0;

            // resolve lease management once; without lease management there is nothing to do
            var leases = locator?.Current?.GetService(typeof(ICacheLeases)) as ICacheLeases;
            if (leases == null) return 0;

            // Checked before any lease is released, so a dirty repository keeps both its leases
            // and its cache entry; the caller sees 0 either way.
            if (repository.HasChanges()) return 0; // never evict/detach a repository holding unsaved changes

            var released = leases.ReleaseRepository(repository);
            if (dropRepository)
            {
                // Never drop the DEFAULT repository.
                var id = repository.Id;
                // The DEFAULT check ignores case, so "default" or "Default" is also kept; an empty
                // or null id is never used as a cache key.
                if (!string.IsNullOrEmpty(id) && !string.Equals(id, "DEFAULT", StringComparison.OrdinalIgnoreCase))
                {
                    // Only reached when leases resolved above, so locator and Current are known to
                    // be non-null here.
                    var repoCache = locator.Current.GetService(typeof(IKeyedServiceCache<IRepository>)) as IKeyedServiceCache<IRepository>;
                    repoCache?.TryRemove(id);
                }
            }
            return released;
        }
    }
}
