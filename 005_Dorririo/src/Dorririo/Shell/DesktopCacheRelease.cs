using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;

namespace DorriRio.Shell
{
    /// <summary>
    /// Releases the cached repository data of a closing tab unless another open tab still uses it.
    /// Tab hosts register how to list their open tabs, so a key can be checked against every tab open
    /// in the program.
    /// </summary>
    public static class DesktopCacheRelease
    {
        private static readonly List<Func<List<object>>> OpenTabSources = new();

        /// <summary>Adds a source of open tabs until the returned registration is disposed.</summary>
        public static IDisposable RegisterOpenTabs(Func<List<object>> openTabs)
        {
            ArgumentNullException.ThrowIfNull(openTabs);
            lock (OpenTabSources)
                OpenTabSources.Add(openTabs);
            return new Registration(openTabs);
        }

        /// <summary>Whether any registered open tab holds cache under the repository key.</summary>
        public static bool KeyInUseByOpenTab(string key) => AllOpenTabs().Any(t => UsesKey(t, key));

        /// <summary>
        /// Releases what <paramref name="tab"/> cached: its repository when no other open tab shares it
        /// (dropped from the repository cache when the tab asks for that), its extra caches, and the
        /// tab-scoped caches of a hybrid host for keys no other open tab uses. Returns the count released.
        /// </summary>
        public static int ReleaseOnClose(ILocator loc, object tab, List<object> openTabs)
        {
            if (loc == null || tab == null) return 0;
            var others = (openTabs ?? new List<object>()).Where(t => !ReferenceEquals(t, tab)).ToList();
            var released = 0;

            if (tab is IReleasesCacheOnClose closing && closing.ReleasesCacheOnClose)
            {
                var repository = closing.CacheRepository;
                if (repository != null && !others.Any(t => t is IReleasesCacheOnClose o && ReferenceEquals(o.CacheRepository, repository)))
                    released += loc.ReleaseCacheRepository(repository, closing.DropsRepositoryOnClose);
                released += closing.ReleaseExtraCaches();
            }

            if (tab is IHostsTabCacheLease lease)
                released += lease.ReleaseTabCache(key => others.Any(t => UsesKey(t, key)));

            (tab as IReleasesCacheOnClose)?.OnCacheReleased();
            return released;
        }

        private static bool UsesKey(object tab, string key) =>
            tab is IHostsTabCacheLease lease && lease.UsesRepositoryKey(key)
            || tab is IReleasesCacheOnClose r && string.Equals(r.CacheRepository?.Id, key, StringComparison.Ordinal);

        private static List<object> AllOpenTabs()
        {
            List<Func<List<object>>> sources;
            lock (OpenTabSources)
                sources = OpenTabSources.ToList();
            return sources.SelectMany(s => s() ?? new List<object>()).ToList();
        }

        private sealed class Registration(Func<List<object>> source) : IDisposable
        {
            public void Dispose()
            {
                lock (OpenTabSources)
                    OpenTabSources.Remove(source);
            }
        }
    }
}
