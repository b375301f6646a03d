using Calteto.Services;
using DynamicData.Binding;
using System;
using System.Runtime;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using DynamicData;
using System.Runtime.CompilerServices;
using Calteto.Tools;

namespace Calteto.Repository
{
    /// <summary>
    /// In-memory store of one document type keyed by Id. Sync notices are merged into it, and it
    /// remembers evicted ids so a sync cannot bring them back.
    /// </summary>
    public class TypeCache<T> : ITypeCache<T>, ITypeCache where T : class, IDocument
    {
        private IErrorService _errors;
        private SourceCache<T, string> _cache;
        Type DocumentType = typeof(T);

        Subject<T> itemDeleted = new Subject<T>();
        Subject<T> syncDeleted = new Subject<T>();
        Subject<T> itemAdded = new Subject<T>();
        Subject<T> itemSynced = new Subject<T>();

        public TypeCache()
        {
            _errors = Services.ErrorServiceFactory.Current;
            Clear();
        }

        public IReadOnlyList<T> AllItems()
        {
            return _cache.Items;
        }

        public void Clear()
        {
            if (_evictedGate != null)
            {
                lock (_evictedGate)
                {
                    _evicted.Clear();
                    _evictedOrder.Clear();
                }
            }
            // Streams from an earlier Connect are bound to the disposed cache, not to the new one.
            _cache?.Dispose();
            _cache = new SourceCache<T, string>(t => t.Id);
        }

        public T StoreItem(T item)
        {
            if (item == null) throw new ArgumentException("item can not be null");
            return InternalUpsert(item, false);
        }

        public DynamicSet<T> Connect()
        {
            var obs = this._cache.Connect();
            return new DynamicSet<T>(obs);
        }

        public T ReplaceItem(T item)
        {
            if (item == null) throw new ArgumentException("item can not be null");
            return InternalUpsert(item, true);
        }

        public T StoreItemETag(T item)
        {
            if (item == null) throw new ArgumentException("item can not be null");
            return InternalUpsertETag(item, true);
        }

        public void SyncItem(T item)
        {
            if (item == null) return;
            if (!Contains(item.Id))
            {
                //A document this cache evicted (closed form) must not be resurrected - it
                //re-enters the cache from the middle tier the next time it is opened.
                if (WasEvicted(item.Id))
                    return;
                // If a new item is coming into the cache it should be sync accepted
                SyncedNotification(item);
            }
            else
            {
                // Contains and Find are separate lookups. The null check covers a removal between
                // them.
                var doc = Find(item.Id);
                if (doc == null)
                    return;
                //A locally open document holds changes the middle tier may not know
                //about, so a notice for an identical document is set aside until the
                //open form releases its hold - it never silently replaces unsaved work.
                if (SyncNoticeHold.TryDefer(item, SyncItem))
                    return;
                if (doc.HasChanges())
                {
                    //A document with pending changes takes a notice only when the notice is
                    //strictly newer than what it started from. Without it, a notice for the
                    //user's own last save can race the in-flight save response, arrive first
                    //and merge through the same path as a genuine conflict - producing a
                    //"concurrent changes" warning for a change that was never concurrent.
                    if (!IsNewerNotice(doc, item))
                        return;
                    // The upsert copies the notice's ETag. Restoring it keeps the version the
                    // document started from, so the next notice is still judged against that
                    // version.
                    var save = doc.ETag;
                    //A structural conflict merger reconciles unsaved local changes with the
                    //server state. Declining, or no merger, we keep the plain UpsertIDoc + ETag
                    //restore; never AcceptChanges(), which would clear the unsaved marks silently.
                    if (!(SyncNoticeMerge.Apply?.Invoke(doc, item) ?? false) &&
                        doc.CurrentChanges().Any(c => !c.Undone))
                        UpsertService.UpsertIDoc(doc, item);
                     doc.ETag = save;
                }
                else
                {
                    //So the user can update an item.

                    //Deleted items are already processed by the time the load grid gets them

                    StoreItemETag(item);

                }
            }
        }

        // Strictly newer notice. A document that never synced has no version to conflict
        // against, so any notice for it is news.
        private static bool IsNewerNotice(T doc, T item)
        {
            // Examples: a doc ETag of null with a notice ETag of "x" gives true. Both null gives
            // false. Different ETags with an equal timestamp give false.
            if (doc.ETag == null && item.ETag != null)
                return true;
            if (doc.ETag == null)
                return false;
            return !doc.ETag.Equals(item.ETag) && item.timestamp > doc.timestamp;
        }


        /// <summary>
        /// Item is no longer valid
        /// </summary>
        /// <param name="item"></param>
        public void Delete(T item)
        {
            // Delete clears the eviction mark, so a later sync notice for this id is treated as a
            // new document.
            this._cache.Remove(item.Id);
            ForgetEvicted(item.Id);
            this.DeletedNotification(item);
        }

        /// <summary>
        /// Item is no longer valid
        /// This is called from the Sync layer as a broadcast from the Server
        /// </summary>
        /// <param name="item"></param>

        public void SyncDelete(T item)
        {
            // Unlike Delete, SyncDelete leaves any eviction mark in place.
            this._cache.Remove(item.Id);
            this.SyncDeletedNotification(item);
        }

        /// <summary>
        /// Item was deleted
        /// </summary>

        public IObservable<T> ItemDeleted => itemDeleted.AsObservable();
        void DeletedNotification(T item)
        {
            itemDeleted.OnNext(item);
        }

        /// <summary>
        /// Item was deleted by the server
        /// </summary>

        public IObservable<T> SyncDeleted => syncDeleted.AsObservable();
        void SyncDeletedNotification(T item)
        {
            syncDeleted.OnNext(item);
        }

        /// <summary>
        /// Item is new and was added to the cache
        /// </summary>

        public IObservable<T> ItemAdded => itemAdded.AsObservable();

        void AddedNotification(T item)
        {
            itemAdded.OnNext(item);
        }

        /// <summary>
        /// Item was changed by the server and may be different now
        /// </summary>

        public IObservable<T> ItemSynced => itemSynced.AsObservable();
        public Type CacheType => typeof(T);
        void SyncedNotification(T item)
        {
            itemSynced.OnNext(item);
        }
        #region Helper Methods

        public T Find(string id)
        {
            if (id.NotEmpty())
            {
                var op = _cache.Lookup(id);

                if (op.HasValue)
                    return op.Value;
            }
            return null;
        }

        public bool Contains(string id)
        {
            if (id.IsEmpty()) return false;
            return this._cache.Lookup(id).HasValue;
        }

        protected virtual T InternalUpsert(T item, bool eraseChanges = false)
        {
            T doc = null;
            // Only the exact type is stored. A subclass instance is skipped and null is returned.
            if (item.GetType() == DocumentType)
            {
                try
                {
                    var id = item.Id;
                    if (id != null)
                    {
                        var op = this._cache.Lookup(id);
                        if (op.HasValue)
                        {
                            doc = op.Value;
                            // The existing instance is updated in place, so holders of that
                            // reference see the change.
                            UpsertService.UpsertIDoc(doc, item, eraseChanges);
                        }
                        else
                        {
                            // No pre-existing record so just cache item and return the original
                            doc = item;
                            // Storing a new document cancels any earlier eviction of its id.
                            this._cache.AddOrUpdate(item);
                            ForgetEvicted(id);
                            this.AddedNotification(item);
                        }
                        // Accepting applies to both a merged and a newly added document, so
                        // neither keeps change marks.
                        if (eraseChanges && doc != null)
                        {
                            doc.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported, not thrown. The caller then gets whatever doc was
                    // set, possibly null.
                    this._errors.SendAsync(ex);
                }
            }
            return doc;
        }



        protected virtual T InternalUpsertETag(T item, bool eraseChanges = true)
        {
            T doc = null;
            if (item != null)
            {
                // There are other upserts that get items from the cache and pass it back in as arguments.
                // This was resulting in AddOrUpdate being called unnecessarily as the upsert has been called from
                // one of these other processes.  So we check the timestamp and the ETag to determine whether an update is
                // required.
                var id = item.Id;
                if (id != null)
                {
                    var op = this._cache.Lookup(id);
                    if (op.HasValue)
                    {
                        var inCache = op.Value;
                        doc = inCache;
                        // If the inCache is a brand new item then save the etag and created timestamp
                        // A server creation timestamp may be "newer" than a manually entered one even though the etag is
                        // different which means the timestamp test needs to be run after the etag is saved

                        if (inCache.ETag == null && item.ETag != null)
                        {
                            UpsertService.UpsertIDoc(inCache, item, eraseChanges);
                        }
                        // If the etags are differnt and the item is newer
                        else if (inCache.ETag != null && !inCache.ETag.Equals(item.ETag) && item.timestamp > inCache.timestamp)
                        {
                            // here it may be a sync from the server after an accept on client
                            // so we don't need to accept again
                            UpsertService.UpsertIDoc(inCache, item, eraseChanges);

                            
                       }
                        else
                        {
                            // When nothing was merged, the document is not accepted, so its
                            // unsaved local changes survive.
                            eraseChanges = false;
                        }

                    }
                    else
                    {
                        // No pre-existing record so just cache item and return the original
                        doc = item;
                        this._cache.AddOrUpdate(item);
                        ForgetEvicted(id);
                        //This needs to happen separately as it has its own observable
                        this.AddedNotification(item);
                    }
                    if (eraseChanges && doc != null)
                    {
                        doc.AcceptChanges();
                        // The document now represents a merged state the middle tier may not
                        // have - snapshot it so a later notice for that server state reads as
                        // a conflict, not as the user's own save. See SyncNoticeMerge.
                        SyncNoticeMerge.RememberAccepted?.Invoke(doc);
                    }
                }
            }
            return doc;
        }

        public DynamicSet<T1> TransformConnect<T1>() where T1: class
        {
            return Connect().Transform<T1>();
        }

        // ---------------------------------------------------------------------
        // Holders - form views subscribed to this cache. See ITypeCacheHolder.
        // Weakly referenced so a view that is simply dropped can be collected.
        // ---------------------------------------------------------------------
        private readonly List<WeakReference<ITypeCacheHolder<T>>> _holders = new List<WeakReference<ITypeCacheHolder<T>>>();
        private readonly object _holdersGate = new object();

        public void AddHolder(ITypeCacheHolder<T> holder)
        {
            if (holder == null)
                return;
            lock (_holdersGate)
            {
                _holders.Add(new WeakReference<ITypeCacheHolder<T>>(holder));
            }
        }

        /// <summary>
        /// Live holders of this cache's document type, excluding any that were collected, pruning
        /// the dead entries as it goes. A copy - Save re-entrancy walks the same cache and must
        /// not invalidate the enumeration.
        /// </summary>
        public IReadOnlyList<ITypeCacheHolder<T>> Holders()
        {
            lock (_holdersGate)
            {
                var live = new List<ITypeCacheHolder<T>>(_holders.Count);
                // Dead entries are pruned under the lock before the live ones are copied out.
                _holders.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in _holders)
                {
                    if (w.TryGetTarget(out var h))
                        live.Add(h);
                }
                return live;
            }
        }

        // ---------------------------------------------------------------------
        // Eviction. InternalUpsert is add-only - it never drops a document the middle
        // tier no longer lists - so a closed form's document is still served from this
        // cache by any later lookup. Evicting a document that nothing has changed - a
        // dropped form - forces a refresh from the middle tier.
        // Bounded, because an id can be evicted, refetched, and evicted again.
        // ---------------------------------------------------------------------
        private readonly HashSet<string> _evicted = new HashSet<string>(StringComparer.Ordinal);
        private readonly Queue<string> _evictedOrder = new Queue<string>();
        private readonly object _evictedGate = new object();
        private const int MaxEvictedIds = 20000;

        /// <summary>
        /// Remove the document from the cache if, and only if, the cache still holds this
        /// exact instance. A document that has been replaced is someone else's work (it may have
        /// been saved since this form loaded it); evicting it would discard theirs.
        /// </summary>
        public bool Evict(T item)
        {
            // Null items and items with empty ids are never evicted.
            if (item == null || item.Id.IsEmpty())
                return false;
            var op = this._cache.Lookup(item.Id);
            // Reference equality, not Id equality, means only the instance this caller holds can
            // be removed.
            if (!op.HasValue || !object.ReferenceEquals(op.Value, item))
                return false;
            this._cache.Remove(item.Id);
            RememberEvicted(item.Id);
            return true;
        }

        public bool WasEvicted(string id)
        {
            if (id.IsEmpty())
                return false;
            lock (_evictedGate)
            {
                return _evicted.Contains(id);
            }
        }

        private void RememberEvicted(string id)
        {
            lock (_evictedGate)
            {
                // Evicting an already remembered id keeps its original position in the age order.
                if (!_evicted.Add(id))
                    return;
                _evictedOrder.Enqueue(id);
                // The oldest ids are forgotten first once 20000 are remembered. A forgotten id can
                // be added again by a sync notice.
                while (_evictedOrder.Count > MaxEvictedIds)
                    _evicted.Remove(_evictedOrder.Dequeue());
            }
        }

        private void ForgetEvicted(string id)
        {
            if (id.IsEmpty())
                return;
            lock (_evictedGate)
            {
                // The id stays in the age queue until it is dequeued later.
                _evicted.Remove(id);
            }
        }

        #endregion
    }
}
