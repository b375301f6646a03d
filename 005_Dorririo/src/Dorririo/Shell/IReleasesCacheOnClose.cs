using Calteto.Repository;

namespace DorriRio.Shell;

/// <summary>
/// A view or view model whose cached repository data should be released when it closes.
/// </summary>
public interface IReleasesCacheOnClose
{
    /// <summary>Whether the cache is released when this closes.</summary>
    bool ReleasesCacheOnClose { get; }

    /// <summary>The repository whose cache is released.</summary>
    IRepository CacheRepository { get; }

    /// <summary>Whether the repository itself is dropped when this closes.</summary>
    bool DropsRepositoryOnClose { get; }

    /// <summary>Default no-op: no other caches to release.</summary>
    int ReleaseExtraCaches() => 0;

    /// <summary>Called after the cache has been released.</summary>
    void OnCacheReleased()
    {
    }
}
