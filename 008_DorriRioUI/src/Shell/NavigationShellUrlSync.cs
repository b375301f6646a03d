namespace Dorririo.UI.Shell;

using Microsoft.AspNetCore.Components;

/// <summary>
/// Writes and consumes canonical page URLs through Blazor's navigation manager.
/// </summary>
public sealed class NavigationShellUrlSync : IShellUrlSync
{
    // Long enough to cover a delayed LocationChanged after a URL we wrote,
    // short enough that a stale write record cannot swallow a later Back.
    internal const int EchoLifetimeMs = 2000;

    private readonly record struct PendingWrite(long Id, string Path, long WrittenAt);

    private NavigationManager nav;

    private readonly object _gate = new();
    private readonly Queue<PendingWrite> _pending = new();
    private int _applying;
    private long _nextId;

    /// <summary>
    /// Tick source. Tests replace it to cross the lifetime without sleeping.
    /// </summary>
    internal Func<long> Clock { get; set; } = () => Environment.TickCount64;

    /// <summary>Construct from the app's <see cref="NavigationManager"/>.</summary>
    public NavigationShellUrlSync(NavigationManager navigation) => nav = navigation;

    /// <summary>True while the shell is writing a URL.</summary>
    public bool IsApplying => Volatile.Read(in _applying) > 0;

    /// <inheritdoc />
    public void SetUrl(string route)
    {
        var path = ToPath(route);

        // Already at this address: issuing NavigateTo would raise no
        // LocationChanged echo to consume the pending write.
        if (string.Equals(ToPath(ShellRoutes.Normalize(nav.Uri, nav.BaseUri)), path, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        long id;
        lock (_gate)
        {
            // Expired records are pruned before each enqueue so the queue stays bounded by what
            // was written in the last two seconds.
            DropExpired();
            // Ids tell apart writes of the same path, so a failed write removes only its own
            // record.
            id = ++_nextId;
            _pending.Enqueue(new PendingWrite(id, path, Clock()));
        }

        // Counted rather than a flag, so overlapping writes keep IsApplying true until the last
        // NavigateTo returns.
        Interlocked.Increment(ref _applying);
        try
        {
            nav.NavigateTo(path, forceLoad: false, replace: false);
        }
        catch
        {
            // A failed NavigateTo raises no echo, so its record is removed at once instead of
            // lingering to swallow a real navigation to that path.
            lock (_gate)
            {
                RemoveId(id);
            }

            throw;
        }
        finally
        {
            Interlocked.Decrement(ref _applying);
        }
    }

    /// <inheritdoc />
    public bool IgnoreLocationChange(string location)
    {
        var path = ToPath(location);
        lock (_gate)
        {
            DropExpired();
            // Consumes only the oldest matching record, so writing the same path twice absorbs
            // exactly two echoes.
            if (RemoveOldestMatch(path))
            {
                return true;
            }
        }

        // No record of writing this URL; ignore it only while a write is in progress.
        return IsApplying;
    }

    /// <summary>Rebase an app-relative target to the comparison key the sync uses.</summary>
    public static string ToPath(string route)
    {
        var key = ShellRoutes.Normalize(route);
        // The empty key stands for the app root, so it maps to "/" to match what a root echo
        // normalizes to.
        return key.Length == 0 ? "/" : "/" + key;
    }

    private void DropExpired()
    {
        var now = Clock();
        // Records are enqueued in clock order, so expiry only ever needs to look at the head; one
        // written at 1000 expires once the clock reads 3000.
        while (_pending.Count > 0 && now - _pending.Peek().WrittenAt >= EchoLifetimeMs)
        {
            _pending.Dequeue();
        }
    }

    private bool RemoveId(long id)
    {
        var removed = false;
        // Queue has no remove-by-key, so the queue is rebuilt, keeping the order of the remaining
        // records.
        var kept = new Queue<PendingWrite>(_pending.Count);
        while (_pending.Count > 0)
        {
            var item = _pending.Dequeue();
            if (!removed && item.Id == id)
            {
                removed = true;
            }
            else
            {
                kept.Enqueue(item);
            }
        }

        while (kept.Count > 0)
        {
            _pending.Enqueue(kept.Dequeue());
        }

        return removed;
    }

    private bool RemoveOldestMatch(string path)
    {
        var removed = false;
        var kept = new Queue<PendingWrite>(_pending.Count);
        while (_pending.Count > 0)
        {
            var item = _pending.Dequeue();
            if (!removed && string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase))
            {
                removed = true;
            }
            else
            {
                kept.Enqueue(item);
            }
        }

        while (kept.Count > 0)
        {
            _pending.Enqueue(kept.Dequeue());
        }

        return removed;
    }
}
