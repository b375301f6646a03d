/*
 * Coalesces task updates and deletions from the sync service per id and applies them to an
 * IMyTasksLiveTarget from one drain loop at a time. A batch keeps rows assigned to the current
 * user only when one FindAssignedTasks query over its ids confirms they match the filter;
 * everything else is removed. Nothing applies until SetFilter has run, and each SetFilter bumps a
 * generation that voids batches queried under an older filter. Hold leases defer changes to their
 * rows, an open grid edit defers every row, and Release replays them.
 */
using Cards.Documents;
using Cards.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using Calteto.Repository;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Keeps My Tasks aligned with one live task synchronization while work is
/// queued without running a provider query on the event path. Held rows are deferred and replayed
/// when the grid lets them go.
/// </summary>
public sealed class MyTasksLiveFeed : IDisposable
{
    private readonly TaskItemService _tasks;
    private readonly ISyncService _sync;
    // Read when a batch runs, not captured at startup: My Tasks can open before the user is set.
    private readonly Func<string> _userId;
    private readonly IMyTasksLiveTarget _target;
    private readonly object _gate = new();
    /// <summary>
    /// Latest change per id: a later event overwrites an earlier one, and null means remove.
    /// </summary>
    private readonly Dictionary<string, TaskItem> _pending = new(StringComparer.Ordinal);
    /// <summary>
    /// Hold count per id, so two holds on one row need two releases.
    /// </summary>
    private readonly Dictionary<string, int> _holds = new(StringComparer.Ordinal);
    /// <summary>
    /// Changes Apply held back until Release finds the row unheld and no grid edit open; SetFilter
    /// discards them.
    /// </summary>
    private readonly Dictionary<string, TaskItem> _deferred = new(StringComparer.Ordinal);
    private int _gridEdits;
    private TaskQueryParameters? _filter;
    /// <summary>
    /// ApplyAsync drops a batch whose captured generation no longer matches, so an older filter's
    /// result never lands.
    /// </summary>
    private int _generation;
    private Task _drain = Task.CompletedTask;
    /// <summary>
    /// Ensures at most one drain loop runs; it is reset under _gate only when that loop finds
    /// nothing pending or fails.
    /// </summary>
    private bool _draining;
    private bool _disposed;

    public MyTasksLiveFeed(
        TaskItemService tasks,
        ISyncService? sync,
        Func<string> userId,
        IMyTasksLiveTarget target)
    {
        _tasks = tasks;
        _sync = sync;
        _userId = userId;
        _target = target;

        if (_sync is not null)
        {
            _sync.DocumentUpdated += OnUpdated;
            _sync.DocumentDeleted += OnDeleted;
        }
    }

    public static MyTasksLiveFeed Create(
        TaskItemService tasks,
        ILocator locator,
        IMyTasksLiveTarget target) => new(
            tasks,
            locator.Current.GetService<ISyncService>(),
            () => locator.Current.CurrentUser()?.Id,
            target);

    /// <summary>
    /// Completes once the task work queued so far has been applied (tests). A new batch or a new
    /// drain may supersede the returned task, so this reads as "idle", not as a fixed barrier.
    /// </summary>
    public Task Idle
    {
        get { lock (_gate) { return _drain; } }
    }

    public void SetFilter(TaskQueryParameters parameters)
    {
        TaskQueryParameters snapshot = ObjectCopier.Clone(parameters);
        lock (_gate)
        {
            _filter = snapshot;
            _generation++;
            _deferred.Clear();
        }
    }

    public void Accept(TaskItem task) => Queue(task?.Id, task);

    /// <summary>
    /// Queued with no task, so ApplyAsync sends it to removal.
    /// </summary>
    public void AcceptDeleted(string id) => Queue(id, null);

    public bool IsHeld(string id)
    {
        lock (_gate)
        {
            return _holds.ContainsKey(id);
        }
    }

    /// <summary>
    /// True while an inline grid edit is open. Fresh arrivals must not move rows under the grid's
    /// virtual-scroll index; edits stay held until the grid releases the row.
    /// </summary>
    public bool KeepsRowsInPlace
    {
        get { lock (_gate) { return _gridEdits > 0; } }
    }

    public IDisposable Hold(string id, bool inGrid)
    {
        // An empty id gets the shared no-op lease and changes no counts.
        if (string.IsNullOrEmpty(id))
        {
            return Lease.None;
        }

        IDisposable cache = SyncNoticeHold.Hold(id);
        lock (_gate)
        {
            _holds[id] = _holds.TryGetValue(id, out int n) ? n + 1 : 1;
            if (inGrid)
            {
                // Counted apart from the per-id hold because an open grid edit defers every row.
                _gridEdits++;
            }
        }

        return new Lease(() => Release(id, inGrid, cache));
    }

    private void Release(string id, bool inGrid, IDisposable cache)
    {
        List<KeyValuePair<string, TaskItem?>> replay;
        lock (_gate)
        {
            if (_holds.TryGetValue(id, out int n))
            {
                if (n > 1)
                {
                    _holds[id] = n - 1;
                }
                else
                {
                    _holds.Remove(id);
                }
            }

            if (inGrid && _gridEdits > 0)
            {
                _gridEdits--;
            }
        }

        cache.Dispose();

        lock (_gate)
        {
            // While a grid edit stays open, deferred rows wait for the last grid release; after
            // Dispose they are never replayed.
            if (_disposed || _gridEdits > 0)
            {
                return;
            }

            // Only ids with no remaining hold replay: with holds on A and B (neither in the grid)
            // and deferred changes for A and C, releasing A replays A and C while B waits.
            replay = _deferred.Where(pair => !_holds.ContainsKey(pair.Key)).ToList();
            foreach (KeyValuePair<string, TaskItem?> pair in replay)
            {
                _deferred.Remove(pair.Key);
            }
        }

        // Applied outside _gate; Apply defers a row again if it was held meanwhile.
        foreach ((string key, TaskItem? latest) in replay)
        {
            Apply(key, latest);
        }
    }

    private void OnUpdated(JsonDocument json)
    {
        if (!IsTask(json))
        {
            return;
        }

        TaskItem? task;
        try
        {
            // Only the listed deserialization errors are logged and dropped; others reach the sync
            // service's event raiser.
            task = json.ToObject<TaskItem>();
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or InvalidOperationException)
        {
            Console.WriteLine($"My Tasks live update skipped: {ex.Message}");
            return;
        }

        if (task is not null)
        {
            Accept(task);
        }
    }

    private void OnDeleted(JsonDocument json)
    {
        if (IsTask(json))
        {
            AcceptDeleted(json.Id);
        }
    }

    private static bool IsTask(JsonDocument? json) =>
        json is not null && GenericsService.DocumentType(json) == typeof(TaskItem);

    private void Queue(string? id, TaskItem? task)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            _pending[id] = task;
            if (_draining)
            {
                return;
            }

            _draining = true;
            _drain = DrainAsync();
        }
    }

    private async Task DrainAsync()
    {
        try
        {
            while (true)
            {
                // Yielding first returns control to Queue's caller and lets events raised before
                // the continuation runs join this batch.
                await Task.Yield();

                Dictionary<string, TaskItem?> batch;
                TaskQueryParameters? filter;
                int generation;
                lock (_gate)
                {
                    // Reset under the same lock Queue checks, so an entry queued after this test
                    // starts a new loop.
                    if (_disposed || _pending.Count == 0)
                    {
                        _pending.Clear();
                        _draining = false;
                        return;
                    }

                    batch = new Dictionary<string, TaskItem?>(_pending, StringComparer.Ordinal);
                    _pending.Clear();
                    filter = _filter;
                    generation = _generation;
                }

                string? user = _userId();
                // Without a filter or a signed-in user the batch is discarded, not kept for later.
                if (filter is null || string.IsNullOrEmpty(user))
                {
                    continue;
                }

                await ApplyAsync(batch, filter, generation, user);
            }
        }
        catch (Exception ex)
        {
            // The flag resets but _pending is kept, so the next Queue starts a loop with those
            // entries.
            Console.WriteLine($"My Tasks live update failed: {ex.Message}");
            lock (_gate)
            {
                _draining = false;
            }
        }
    }

    private async Task ApplyAsync(
        Dictionary<string, TaskItem?> batch,
        TaskQueryParameters filter,
        int generation,
        string user)
    {
        List<string> gone = new();
        List<string> check = new();
        // Deleted tasks and tasks assigned to anyone else go straight to removal; only the user's
        // own tasks need the query.
        foreach ((string id, TaskItem? task) in batch)
        {
            if (task is not null && string.Equals(task.AssignedTo?.Id, user, StringComparison.Ordinal))
            {
                check.Add(id);
            }
            else
            {
                gone.Add(id);
            }
        }

        Dictionary<string, TaskItem> found = new(StringComparer.Ordinal);
        if (check.Count > 0)
        {
            try
            {
                IEnumerable<TaskItem> hits = await _tasks.FindAssignedTasks(filter, user, check);
                foreach (TaskItem hit in hits ?? Array.Empty<TaskItem>())
                {
                    if (hit?.Id is { Length: > 0 } hitId)
                    {
                        found.TryAdd(hitId, hit);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"My Tasks live check failed: {ex.Message}");
                // The checked ids are then neither upserted nor removed, leaving their rows as
                // they were, while gone ids are still removed.
                check.Clear();
            }
        }

        lock (_gate)
        {
            if (_disposed || generation != _generation)
            {
                return;
            }
        }

        foreach (string id in check)
        {
            // A checked id the query did not return is removed; for example, batch {A assigned to
            // the user, B deleted} with no hits removes both.
            Apply(id, found.GetValueOrDefault(id));
        }

        foreach (string id in gone)
        {
            Apply(id, null);
        }
    }

    private void Apply(string id, TaskItem? task)
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            if (_holds.ContainsKey(id) || _gridEdits > 0)
            {
                _deferred[id] = task;
                return;
            }
        }

        if (task is not null)
        {
            _target.UpsertLive(task);
        }
        else if (_target.HasRow(id))
        {
            _target.RemoveLive(id);
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            // A running drain stops at its next check, Apply ignores changes and Release skips
            // replay; a second Dispose returns early.
            _disposed = true;
            _pending.Clear();
            _deferred.Clear();
        }

        if (_sync is not null)
        {
            _sync.DocumentUpdated -= OnUpdated;
            _sync.DocumentDeleted -= OnDeleted;
        }
    }

    private sealed class Lease : IDisposable
    {
        private readonly Action? _release;
        private int _done;

        public static readonly IDisposable None = new Lease(null);

        public Lease(Action? release) => _release = release;

        public void Dispose()
        {
            // Interlocked.Exchange lets only the first Dispose, even among concurrent callers, run
            // the release.
            if (_release is null || Interlocked.Exchange(ref _done, 1) == 1)
            {
                return;
            }

            _release();
        }
    }
}
