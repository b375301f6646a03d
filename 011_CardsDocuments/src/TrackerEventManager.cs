/*
 * Subscribes handlers to property and collection change events through Rx and returns an
 * IDisposable whose disposal detaches the handler. FromEventPattern finds each event by name
 * through reflection. Each handler is called with the original source as sender, and a null
 * handler gives a subscription that does nothing.
 */
namespace Cards.Documents;

using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Linq;

public static class TrackerEventManager
{
    //  Add a handler to an instance of the object.
    public static IDisposable AddHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
    {
        // The underlying event handler is attached when Subscribe runs, not when the observable is
        // built.
        return Observable.FromEventPattern<PropertyChangedEventArgs>(source, nameof(INotifyPropertyChanged.PropertyChanged))
            .Subscribe(ob => handler?.Invoke(source, ob.EventArgs));
    }

    public static IDisposable AddHandler(INotifyPropertyChanging source, EventHandler<PropertyChangingEventArgs> handler)
    {
        return Observable.FromEventPattern<PropertyChangingEventArgs>(source, nameof(INotifyPropertyChanging.PropertyChanging))
            .Subscribe(ob => handler?.Invoke(source, ob.EventArgs));
    }

    public static IDisposable AddHandler(INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> handler)
    {
        return Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(source, nameof(INotifyCollectionChanged.CollectionChanged))
            .Subscribe(ob => handler?.Invoke(source, ob.EventArgs));
    }
}
