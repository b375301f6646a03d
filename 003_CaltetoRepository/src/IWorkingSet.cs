/*
 * Untyped working-set contract for the single document type given by DocumentType: it stores,
 * tracks and saves changes, returns items, and exposes change streams over both the working set
 * and the wider cache, plus cache sync notifications.
 */
namespace Calteto.Repository
{
    public interface IWorkingSet : IHaveLocator
    {
        Type DocumentType { get; }
        void Clear();
        void AcceptChanges();
        void ClearCache();
        bool HasChanges();
        IEnumerable<DocumentChange> Changes();
        Task SaveChanges();
        /// <summary>
        /// Takes a non-generic IEnumerable, so the items passed in can be of any element type.
        /// </summary>
        Task SaveChanges(System.Collections.IEnumerable items);
        IDocument StoreItemETag(object item);
        object StoreItem(object item);
        object StoreNewItem(object item);

        IEnumerable<IDocument> Items();
        IDocument Item(string id);
        void Delete(object item);
        DynamicSet<T> Connect<T>() where T : class;

        DynamicSet<T> CacheConnect<T>() where T : class;

        /// <summary>
        /// Access the entire cache.
        /// </summary>
        DynamicSet<object> DynamicCacheConnect();

        void ClearUnnecessary();

        IObservable<object> CacheSync { get; }
        IObservable<object> CacheSyncDelete { get; }
    }
}
