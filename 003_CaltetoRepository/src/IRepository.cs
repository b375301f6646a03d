/*
 * Defines the repository contract: a per-type document store that tracks new, deleted and changed
 * documents, exposes them as DynamicData change sets keyed by string, and saves them
 * asynchronously. The internal member interface lets parts of a repository receive the repository
 * id as a function and report eviction candidates against cache leases.
 */
using DynamicData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Repository
{
    public interface IRepository : IStoreItems
    {
        string Id { get; set; }

        void AcceptGlobalAddedItems<T>(Func<T, bool> filter) where T : class, IDocument;
        IEnumerable<DocumentChange> Changes();
        void Clear<T>() where T : class, IDocument;
        void Clear();
        void ClearCache();
        IObservable<IChangeSet<T, string>> Connect<T>() where T : class, IDocument;
        IObservable<IChangeSet<T, string>> Connect<T>(Type type) where T : class, IDocument;
        /// <summary>
        /// T must be a subtype of T2, so the stream presents stored T documents typed as T2.
        /// </summary>
        IObservable<IChangeSet<T2, string>> Connect<T, T2>() where T : class, IDocument, T2 where T2 : class;
        bool Contains<T>(T doc) where T : class, IDocument;
        void Delete<T>(T item) where T : class, IDocument;
        void Delete(object item);
        bool HasChanges();
        void AcceptChanges();
        T Item<T>(string id) where T : class, IDocument;
        object Item(string id);
        object Item(string id, Type type);
        IEnumerable<T> Items<T>() where T : class, IDocument;
        IEnumerable<T> NewItems<T>() where T : class, IDocument;
        IEnumerable<T> DeletedItems<T>() where T : class, IDocument;
        void Pull<T>(T doc) where T : class, IDocument;
        IObservable<IChangeSet<T, string>> CacheConnect<T>() where T : class, IDocument;
        /// <summary>
        /// Unlike the other connect methods, this overload returns a DynamicSet and only requires T
        /// to be a class, not a document.
        /// </summary>
        DynamicSet<T> CacheConnect<T>(Type type) where T : class;
        void Remove<T>(T item) where T : class, IDocument;
        Task<SaveResult<T>> Save<T>(T doc) where T : class, IDocument;
        Task SaveChanges();
        Task SaveChanges(IEnumerable<IDocument> items);
        T StoreItem<T>(T item) where T : class, IDocument;
        object StoreDocument(object item);
        object StoreItemETag(Type t, IDocument item);
        IEnumerable<T> StoreItems<T>(IEnumerable<T> items) where T : class, IDocument;
        IEnumerable<object> StoreItems(IEnumerable<object> items);
        T StoreNew<T>(T item) where T : class, IDocument;
        object StoreNewItem(object item);
        void MarkItemSaved<T>(T item) where T : class, IDocument;
        void StoreNewItems<T>(IEnumerable<T> items) where T : class, IDocument;
        void ClearUnnecessary<T>() where T : class, IDocument;
        IObservable<object> CacheSync { get; }
        IObservable<object> CacheSyncDelete { get; }
    }

    /// <summary>
    /// Internal, so only code in this assembly can implement or call it.
    /// </summary>
    internal interface IRepositoryMember
    {
        /// <summary>
        /// Takes a function rather than a string, so the member can read the repository id when it
        /// needs it instead of at setup.
        /// </summary>
        void SetRepositoryId(Func<string> repositoryId);
        IReadOnlyList<EvictionCandidate> ReleaseForEviction(ICacheLeases leases);
    }
}
