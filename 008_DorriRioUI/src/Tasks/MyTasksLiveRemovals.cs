/*
 * Tracks ids removed while at least one load is running, so that load can filter them out of its
 * query result. BeginLoad stamps the load with the current clock, Removed stamps each removal with
 * a higher value, and Load.Dropped compares the two; Added lifts an id's mark. When the last
 * overlapping load is disposed, all marks are cleared.
 */
namespace Dorririo.UI.Tasks;

/// <summary>
/// Remembers task ids removed from My Tasks while a load was running. Those events may already be gone from
/// the live feed, so a stale slow query result must not bring them back during that load.
/// </summary>
public sealed class MyTasksLiveRemovals
{
    private readonly object _gate = new();
    private readonly Dictionary<string, long> _removed = new(StringComparer.Ordinal);
    private long _clock;
    /// <summary>
    /// Count of open loads; removals outside any load are not recorded.
    /// </summary>
    private int _loading;

    public Load BeginLoad()
    {
        lock (_gate)
        {
            _loading++;
            return new Load(this, _clock);
        }
    }

    public void Removed(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        lock (_gate)
        {
            if (_loading > 0)
            {
                _removed[id] = ++_clock;
            }
        }
    }

    public void Added(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        lock (_gate)
        {
            _removed.Remove(id);
        }
    }

    private bool RemovedSince(string id, long start)
    {
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }

        lock (_gate)
        {
            // A stamp above start means the removal came after this load began: with the clock at
            // 5 at BeginLoad and the removal stamped 6, Dropped is true, while a load begun at 6
            // keeps the id.
            return _removed.TryGetValue(id, out long stamp) && stamp > start;
        }
    }

    private void End()
    {
        lock (_gate)
        {
            if (--_loading == 0)
            {
                _removed.Clear();
            }
        }
    }

    public sealed class Load : IDisposable
    {
        private readonly MyTasksLiveRemovals _owner;
        private readonly long _start;
        private int _ended;

        internal Load(MyTasksLiveRemovals owner, long start)
        {
            _owner = owner;
            _start = start;
        }

        public bool Dropped(string? id) => _owner.RemovedSince(id!, _start);

        public List<T> Keep<T>(IEnumerable<T> found, Func<T, string?> id) =>
            found.Where(item => !Dropped(id(item))).ToList();

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _ended, 1) == 0)
            {
                _owner.End();
            }
        }
    }
}
