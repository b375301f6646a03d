/*
 * Turns observable collections into DynamicData change-set streams and merges the PropertyChanged
 * events of their items into one stream of (item, property name) pairs. The collection overloads
 * convert to a change set and delegate to the change-set overload. That overload uses MergeMany,
 * which subscribes to each item's event stream while the item is in the set, so added items start
 * reporting and removed items stop. The single-item overload attaches a PropertyChanged handler on
 * subscription and detaches it when the subscription is disposed.
 */
using DynamicData;
using DynamicData.Binding;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace Calteto.Blazor;

public static class DynamicDataExtensions
{
    /// <summary>
    /// Subscribers first receive the collection's current contents as adds, then one change set per
    /// later collection change.
    /// </summary>
    public static IObservable<IChangeSet<TObject>> WatchCollectionChanged<TObject>(this
        ObservableCollection<TObject> source
        ) where TObject : INotifyPropertyChanged
    {
        if (source == null)
            throw new ArgumentNullException("source");
        return source.ToObservableChangeSet();
    }
    public static IObservable<IChangeSet<TObject>> WatchCollectionChanged<TObject>(this
        ReadOnlyObservableCollection<TObject> source
        ) where TObject : INotifyPropertyChanged
    {
        if (source == null)
            throw new ArgumentNullException("source");
        return source.ToObservableChangeSet();
    }

    public static IObservable<(TObject item, string prop)> WatchAnyPropertyChanged<TObject>(this
        ObservableCollection<TObject> source,
        params string[]
        propertiesToMonitor
        ) where TObject : INotifyPropertyChanged
    {
        if (source == null)
            throw new ArgumentNullException("source");
        var o = source.ToObservableChangeSet();
        return o.WatchAnyPropertyChanged(propertiesToMonitor);
    }

    public static IObservable<(TObject item, string prop)> WatchAnyPropertyChanged<TObject>(this
        ReadOnlyObservableCollection<TObject> source,
        params string[]
        propertiesToMonitor
        ) where TObject : INotifyPropertyChanged
    {
        if (source == null)
            throw new ArgumentNullException("source");
        var o = source.ToObservableChangeSet();
        return o.WatchAnyPropertyChanged(propertiesToMonitor);
    }

    public static IObservable<(TObject item, string prop)> WatchAnyPropertyChanged<TObject>(this
        IObservable<IChangeSet<TObject>> source,
        params string[]
        propertiesToMonitor
        ) where TObject : INotifyPropertyChanged
    {
        if (source == null)
            throw new ArgumentNullException("source");
        // Each item's stream uses the same property filter, so the merged output holds only the
        // properties asked for.
        return source.MergeMany(t => t.WatchAnyPropertyChanged(propertiesToMonitor));
    }

    /// <summary>
    /// Builds a cold stream, so every subscriber adds its own handler to source.
    /// </summary>
    public static IObservable<(TObject item, string prop)> WatchAnyPropertyChanged<TObject>(this
        TObject source,
        params string[]
        propertiesToMonitor
        ) where TObject : INotifyPropertyChanged
    {
        if (source == null)
            throw new ArgumentNullException("source");
        // add handler to all source properties
        return Observable
            .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                handler => source.PropertyChanged += handler,
                handler => source.PropertyChanged -= handler)
            .Where(x => propertiesToMonitor.Length == 0 || propertiesToMonitor.Contains(x.EventArgs.PropertyName))
            .Select(a => (source, a.EventArgs.PropertyName));
    }


}
