using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Calteto.Tools;

/// <summary>WeakEventManager provides typed, thread-safe weak event subscriptions. Handlers are stored as WeakReferences to their targets, preventing event subscriptions from keeping objects alive indefinitely (eliminating memory leaks from forgotten unsubscriptions).</summary>
/// <typeparam name="TEventArgs">The event args type for this event.</typeparam>
public sealed class WeakEventManager<TEventArgs> where TEventArgs : EventArgs
{
    private readonly List<WeakReference<ListenerEntry>> _listeners = [];
    private readonly ConditionalWeakTable<object, List<ListenerEntry>> _anchors = new();
    private readonly object _gate = new();

    /// <summary>Subscribes with a weak reference to the target object. When target is GC'd, the subscription is auto-removed on next raise.</summary>
    /// <param name="target">The object owning the handler (handler's closure or receiver).</param>
    /// <param name="handler">The event handler.</param>
    /// <param name="onDetach">Optional callback invoked when the listener is detached (either by disposal or GC).</param>
    /// <returns>IDisposable that removes the subscription when disposed.</returns>
    public IDisposable Subscribe(object target, Action<object?, TEventArgs> handler, Action? onDetach = null)
    {
        if (target is null) throw new ArgumentNullException(nameof(target));
        if (handler is null) throw new ArgumentNullException(nameof(handler));

        var entry = new ListenerEntry(target, handler, onDetach);
		var weakRef = new WeakReference<ListenerEntry>(entry);

		lock (_gate)
		{
			_listeners.Add(weakRef);
			_anchors.GetOrCreateValue(target).Add(entry);
		}

		return new Subscription(this, entry);
	}

    /// <summary>Raises the event to all live listeners. Dead listeners (GC'd targets) are pruned safely during iteration.</summary>
    public void Raise(object? sender, TEventArgs args)
    {
        List<WeakReference<ListenerEntry>>? deadRefs = null;
        List<ListenerEntry>? toInvoke = null;

        lock (_gate)
        {
            for (var i = 0; i < _listeners.Count; i++)
            {
                var weakRef = _listeners[i];
                // The list holds only weak references to entries, and each entry is kept alive by its
                // target, so an entry whose target was collected can be cleared and is pruned here.
                if (!weakRef.TryGetTarget(out var entry))
                {
                    deadRefs ??= [];
                    deadRefs.Add(weakRef);
                    continue;
                }

                // If the target itself has been collected, detach it.
                if (!entry.Target.TryGetTarget(out _))
                {
                    deadRefs ??= [];
                    deadRefs.Add(weakRef);
                    entry.Detach();
                    continue;
                }

                toInvoke ??= [];
                toInvoke.Add(entry);
            }

            if (deadRefs != null)
            {
                // Removal happens after the loop because removing inside the index-based loop
                // would skip the element that shifts into slot i.
                foreach (var deadRef in deadRefs)
                    _listeners.Remove(deadRef);
            }
        }

        // Invoke outside the lock to prevent deadlocks with handler code that
        // subscribes/removes listeners synchronously.
        if (toInvoke == null) return;
        
        // This snapshot may include a listener disposed after the lock was released, so a handler
        // can still run once after its Dispose returns.
        foreach (var entry in toInvoke)
            entry.Invoke(sender, args);
    }

    private void Remove(ListenerEntry entry)
    {
		lock (_gate)
		{
			// Each call also prunes every entry whose weak reference has already cleared, not only
			// the one being removed.
			_listeners.RemoveAll(wr => !wr.TryGetTarget(out var e) || ReferenceEquals(e, entry));
			if (entry.Target.TryGetTarget(out var target) && _anchors.TryGetValue(target, out var anchored))
				anchored.Remove(entry);
		}
		// Detach runs outside the lock, so an onDetach callback can subscribe or dispose without
		// deadlocking; the _detached flag keeps it to one call even when Raise detached it first.
		entry.Detach();
	}

    private sealed class Subscription : IDisposable
    {
        private WeakEventManager<TEventArgs>? _manager;
        private ListenerEntry? _entry;

        public Subscription(WeakEventManager<TEventArgs> manager, ListenerEntry entry)
        {
            _manager = manager;
            _entry = entry;
        }

        public void Dispose()
        {
            // Both fields are swapped to null atomically, so concurrent or repeated Dispose calls
            // reach Remove at most once.
            var manager = Interlocked.Exchange(ref _manager, null);
            var entry = Interlocked.Exchange(ref _entry, null);
            if (manager == null || entry == null) return;

            manager.Remove(entry);
        }
    }

    private sealed class ListenerEntry
    {
        public WeakReference<object> Target { get; }
        private readonly Action<object?, TEventArgs> _handler;
        private readonly Action? _onDetach;
        private int _detached;

        public ListenerEntry(object target, Action<object?, TEventArgs> handler, Action? onDetach)
        {
            Target = new WeakReference<object>(target);
            _handler = handler;
            _onDetach = onDetach;
        }

        public void Invoke(object? sender, TEventArgs args) => _handler(sender, args);

		public void Detach()
		{
			// The exchange makes the first caller win, so onDetach fires at most once across
			// Dispose and Raise.
			if (Interlocked.Exchange(ref _detached, 1) == 0)
			{
				_onDetach?.Invoke();
			}
		}
	}
}
