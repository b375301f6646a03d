/*
 * Wraps a typed handler in the event's own delegate type, so it can be attached to
 * CollectionChanged or PropertyChanged and later detached through an IDisposable.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Disposables;

namespace Cards.Documents.Tools;

/// <summary>
/// Subscribes a handler to a change event; disposing the result unsubscribes it.
/// </summary>
public static class EventHandlerEX
{
    public static IDisposable AddHandler<TArgs>(this INotifyCollectionChanged source, EventHandler<TArgs> handler)
        where TArgs : NotifyCollectionChangedEventArgs
    {
        // The cast throws InvalidCastException if the source raises arguments that are not a
        // TArgs.
        NotifyCollectionChangedEventHandler h = (s, e) => handler(s, (TArgs)e);
        source.CollectionChanged += h;
        // The same wrapper h is removed, so disposing detaches exactly this subscription;
        // Disposable.Create runs the removal only on the first Dispose.
        return Disposable.Create(() => source.CollectionChanged -= h);
    }

    public static IDisposable AddHandler<TArgs>(this INotifyPropertyChanged source, EventHandler<TArgs> handler)
        where TArgs : PropertyChangedEventArgs
    {
        PropertyChangedEventHandler h = (s, e) => handler(s, (TArgs)e);
        source.PropertyChanged += h;
        return Disposable.Create(() => source.PropertyChanged -= h);
    }
}
