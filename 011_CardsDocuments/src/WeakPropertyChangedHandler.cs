/*
 * Fans out PropertyChanged events from each source to handlers held only by weak references.
 * Sources are keyed in a ConditionalWeakTable, so the table does not keep them alive. It
 * subscribes to a source once, when the first handler arrives, and unsubscribes when RemoveHandler
 * empties that source's list. A handler delegate that nothing else references can be collected,
 * and it then stops receiving events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cards.Documents;

public sealed class WeakPropertyChangedHandler
{
    private readonly ConditionalWeakTable<INotifyPropertyChanged, List<WeakReference<EventHandler<PropertyChangedEventArgs>>>> _handlers = new();

    public void AddHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
    {
        if (source == null || handler == null)
            return;

        var isNew = !_handlers.TryGetValue(source, out var list);
        if (isNew)
            list = _handlers.GetOrCreateValue(source);

        //Prune dead references sometimes so the list doesn’t grow forever
        if ((list.Count % 8) == 0)
            Cleanup(list);

        list.Add(new WeakReference<EventHandler<PropertyChangedEventArgs>>(handler));
        if (isNew)
            source.PropertyChanged += OnPropertyChanged;
    }

    public void RemoveHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
    {
        if (source == null || handler == null)
            return;

        if (_handlers.TryGetValue(source, out var list))
        {
            // Remove by reference identity – reverse loop to safely RemoveAt
            for (int i = list.Count - 1; i >= 0; i--)
            {
                // Delegates compare equal by target and method, and only the first match is
                // removed.
                if (list[i].TryGetTarget(out var h) && h == (EventHandler<PropertyChangedEventArgs>)handler)
                {
                    list.RemoveAt(i);
                    break;
                }
            }

            if (list.Count == 0)
            {
                source.PropertyChanged -= OnPropertyChanged;
                _handlers.Remove(source);
            }
        }
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is not INotifyPropertyChanged source)
            return;

        if (_handlers.TryGetValue(source, out var list))
        {
            // Clean as we go (and while over it)
            Cleanup(list);

            // Invoke alive handlers
            var invoke = new List<EventHandler<PropertyChangedEventArgs>>(list.Count);
            // Live handlers are copied out first, so a handler that adds or removes handlers
            // during the call does not alter the list being walked.
            foreach (var wr in list)
            {
                if (wr.TryGetTarget(out var h))
                    invoke.Add(h);
            }

            foreach (var handler in invoke)
                handler(sender, e);
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries still to be checked.
    /// </summary>
    private static void Cleanup(List<WeakReference<EventHandler<PropertyChangedEventArgs>>> list)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (!list[i].TryGetTarget(out _))
                list.RemoveAt(i);
        }
    }
}
