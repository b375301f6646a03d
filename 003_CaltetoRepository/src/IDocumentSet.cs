/*
 * Disposable, change-notifying set of T with a Subject<Unit> named Resorter, a held subscription
 * handle and an on-demand sort refresh.
 */
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Subjects;

namespace Calteto.Repository;

public interface IDocumentSet<out T> : IDisposable, INotifyCollectionChanged
{
    Subject<Unit> Resorter { get; set; }
    IDisposable Subscription { get; set; }
    void Dispose();
    void RefreshSort();
}
