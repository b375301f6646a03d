using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace DorriRio.Tools;

/// <summary>
/// Subscribes through WPF's weak event managers, so the source does not keep the listener alive.
/// </summary>
public static class WeakEventManagerHelper
{
    public static void WeakCollectionChanged(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> handler) =>
        CollectionChangedEventManager.AddHandler(source, handler);

    /// <summary>Every property's changes reach <paramref name="handler"/>.</summary>
    public static void WeakPropertyChanged(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler) =>
        PropertyChangedEventManager.AddHandler(source, handler, string.Empty);
}
