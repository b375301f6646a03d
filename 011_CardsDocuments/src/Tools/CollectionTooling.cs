/*
 * Post runs work through a caller-supplied deferral hook, or at once when none is given.
 * CollectionChangedManager turns collection change notifications into per-item AddItem and
 * RemoveItem callbacks plus a Reset callback.
 */
using System;
using System.Collections.Specialized;

namespace Cards.Documents.Tools;

public static class CollectionChangeDeferral
{
    public static void Post(Action work, Action<Action> defer)
    {
        ArgumentNullException.ThrowIfNull(work);

        if (defer == null)
        {
            // Fallback to sync if no dispatcher hook is wired.
            work();
            return;
        }

        defer(work);
    }
}

public class CollectionChangedManager
{
    public IDisposable Watch(INotifyCollectionChanged inc)
    {
        // Returns the IDisposable that AddHandler gives for this subscription.
        return inc.AddHandler<NotifyCollectionChangedEventArgs>(ItemsChanged);
    }

    public void ItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Add and Remove skip null item lists; Move actions reach no callback.
        if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems is not null)
        {
            foreach(var item in e.NewItems)
            {
                AddItem?.Invoke(item);
            }
        }

        if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems is not null)
        {
            foreach (var item in e.OldItems)
            {
                RemoveItem?.Invoke(item);
            }
        }

        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            Reset?.Invoke();
        }

        // A Replace is reported as removals of all old items followed by additions of all new
        // ones.
        if (e.Action == NotifyCollectionChangedAction.Replace)
        {
            foreach (var item in e.OldItems!)
            {
                RemoveItem?.Invoke(item); 
            }
            foreach(var item in e.NewItems!)
            {
                AddItem?.Invoke(item);
            }
        }
    }

    public Action<object>? AddItem { get; set; }
    public Action<object>? RemoveItem { get; set; }
    public Action? Reset { get; set; }
    public Action<object?, object?>? Replace { get; set; }

}
