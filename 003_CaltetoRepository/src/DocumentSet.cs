/*
 * A read-only observable collection over a backing ObservableCollection. It also carries a
 * Resorter subject for resort requests and a subscription that is released on Dispose.
 */
using DynamicData;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;

namespace Calteto.Repository
{
    public class DocumentSet<T> : ReadOnlyObservableCollection<T>, IDisposable, IDocumentSet<T>
    {
        DynamicSet<T> _observable;

        public DocumentSet(ObservableCollection<T> list) : base(list)
        { }

        internal DynamicSet<T> Observable { get => _observable; set => _observable = value; }

        /// <summary>
        /// Notify the UI to refresh sorting because a property value has changed
        /// </summary>
        public void RefreshSort()  =>  Resorter?.OnNext(System.Reactive.Unit.Default);
        
        /// <summary>
        /// RefreshSort does nothing while this is null.
        /// </summary>
        public Subject<System.Reactive.Unit> Resorter { get; set; }
        public IDisposable Subscription { get; set; }

        /// <summary>
        /// Disposes only Subscription; neither Resorter nor the backing list is touched.
        /// </summary>
        public void Dispose()
        {
           Subscription?.Dispose();
        }

        public static DocumentSet<T> Empty()
        {
            return new DocumentSet<T>(new ObservableCollection<T>());
        }
    }
}
