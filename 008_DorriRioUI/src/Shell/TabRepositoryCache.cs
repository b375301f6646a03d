using System.Runtime.CompilerServices;
using Calteto.Repository;

namespace Dorririo.UI.Shell;

// Hands each tab a wrapper around the circuit's repositories, tied to that tab's lease.
internal sealed class TabRepositoryCache : IKeyedServiceCache<IRepository>, IKeyedServiceCache
{
    // Which of the cache's keys are currently held open, and by how many tabs. Per cache object.
    private static readonly ConditionalWeakTable<IKeyedServiceCache<IRepository>, Dictionary<string, int>> OpenKeys = new();
    /// <summary>
    /// Shared by every tab on the circuit; this wrapper only counts and wraps what it returns.
    /// </summary>
    private readonly IKeyedServiceCache<IRepository> _circuit;
    private readonly CacheLease _lease;
    /// <summary>
    /// Keys compare ignoring case here and in the shared counts, so "Main" and "MAIN" are one
    /// connection.
    /// </summary>
    private readonly Dictionary<string, LeasedRepository> _wrappers = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Once set, the wrapper no longer counts new keys and Release does nothing.
    /// </summary>
    private bool _released;
    public TabRepositoryCache(IKeyedServiceCache<IRepository> circuit, CacheLease lease)
    {
        _circuit = circuit;
        _lease = lease;
    }

    public CacheLease Lease => _lease;

    // Whether this tab handed out a repository under `key` since it was last released.
    public bool UsesKey(string key)
    {
        // A released tab reports no keys, even though _wrappers is not cleared.
        lock (_wrappers)
            return !_released && _wrappers.ContainsKey(key);
    }

    public IRepository GetOrCreate(string key, Func<IRepository> factory) => Wrap(key, _circuit.GetOrCreate(key, factory));

    public object GetOrCreate(string key, Func<object> factory) =>
        Wrap(key, (IRepository)((IKeyedServiceCache)_circuit).GetOrCreate(key, factory));

    /// <summary>
    /// Drops the tab's wrapper and its share of the shared count; the circuit entry is removed
    /// for every tab.
    /// </summary>
    public bool TryRemove(string key)
    {
        lock (_wrappers)
            if (_wrappers.Remove(key) && !_released)
            {
                var open = OpenKeys.GetValue(_circuit, _ => new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase));
                lock (open)
                    if (open.TryGetValue(key, out var count) && count > 1)
                        open[key] = count - 1;
                    else
                        open.Remove(key);
            }
        return _circuit.TryRemove(key);
    }

    private IRepository Wrap(string key, IRepository inner)
    {
        // A wrapper is reused only while the circuit still returns the same inner repository;
        // otherwise it is replaced.
        lock (_wrappers)
            if (_wrappers.TryGetValue(key, out var existing) && ReferenceEquals(existing.Inner, LeasedRepository.Unwrap(inner)))
                return existing;
            else
            {
                var wrapper = new LeasedRepository(inner, _lease);
                // Only the first wrapper for a key adds to the count, so a replaced wrapper is not
                // counted twice.
                var fresh = !_wrappers.ContainsKey(key);
                _wrappers[key] = wrapper;
                if (fresh && !_released)
                {
                    // Counts are kept per circuit cache object, so tabs on other circuits do not
                    // share them.
                    var open = OpenKeys.GetValue(_circuit, _ => new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase));
                    lock (open)
                        open[key] = open.TryGetValue(key, out var count) ? count + 1 : 1;
                }

                return wrapper;
            }
    }

    /// <summary>
    /// Returns the sum of what the locator reports for the repositories it released; 0 on a second
    /// call.
    /// </summary>
    public int Release(ILocator locator, Func<string, bool> keyInUse = null)
    {
        List<(string key, IRepository inner)> open;
        lock (_wrappers)
        {
            // The flag is flipped under the lock so two concurrent calls cannot both decrement the
            // counts.
            if (_released)
                return 0;
            _released = true;
            open = _wrappers.Select(w => (w.Key, w.Value.Inner)).ToList();
        }

        // More than one tab can name the same connection, so it is counted and released only
        // when the last of them lets it go.
        var open_keys = OpenKeys.GetValue(_circuit, _ => new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase));
        var inner = 0;
        foreach (var (key, repository) in open)
        {
            bool closed;
            lock (open_keys)
            {
                // A key with no recorded count is treated as closed, e.g. one first handed out
                // after release.
                var remaining = open_keys.TryGetValue(key, out var count) ? count - 1 : 0;
                if (remaining > 0)
                    open_keys[key] = remaining;
                else
                    open_keys.Remove(key);
                closed = remaining <= 0;
            }

            // The last holder still keeps a repository when it is "DEFAULT", when keyInUse reports
            // it in use, or when it has unsaved changes.
            if (closed && !string.Equals(key, "DEFAULT", StringComparison.OrdinalIgnoreCase) &&
                (keyInUse is null || keyInUse(key) is false) &&
                repository.HasChanges() is false)
                inner += locator.ReleaseCacheRepository(repository, true);
        }
        return inner;
    }
}
