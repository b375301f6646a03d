/*
 * Describes a per-type document cache that raises observable streams for added, deleted,
 * sync-deleted and synced items, and offers lookup, store, replace, ETag store and sync
 * operations. The default members do nothing with holders, and Evict and WasEvicted report false
 * unless an implementation replaces them.
 */
using System.Reactive;

namespace Calteto.Repository;

public interface ITypeCache<T> : ITypeCache where T : class, IDocument
{
    IObservable<T> SyncDeleted { get; }
    IObservable<T> ItemDeleted { get; }
    IObservable<T> ItemAdded { get; }
    IObservable<T> ItemSynced { get; }


    DynamicSet<T> Connect();

    void Delete(T item);

    T Find(string id);

    T ReplaceItem(T item);
    T StoreItem(T item);
    T StoreItemETag(T item);
    void SyncItem(T item);

    IReadOnlyList<T> AllItems();

    public void AddHolder(ITypeCacheHolder<T> holder)
    {
    }

    public IReadOnlyList<ITypeCacheHolder<T>> Holders()
    {
        return Array.Empty<ITypeCacheHolder<T>>();
    }

    public bool Evict(T item) => false;
    public bool WasEvicted(string id) => false;
}
