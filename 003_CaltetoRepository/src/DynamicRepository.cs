using Calteto.Tools;
using Calteto.Documents;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using System.Reflection;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace Calteto.Repository
{
    /// <summary>
    /// This should be the initial point of contact with the data objects.  Never use a Unit of work.
    /// <para>All IDocument updates should pass through here</para>
    /// </summary>
    public class DynamicRepository : IRepository
    {
        string _id;
        SourceCache<IUnitOfWork, Type> uowCache;
        ILocator _loc;

        public ILocator Locator => _loc;

        public void SetLocator(ILocator locator) => _loc = locator;

        public DynamicRepository()
        {
            // Keyed by document type, so there is at most one unit of work per type in this store.
            uowCache = new SourceCache<IUnitOfWork, Type>(u => u.DocumentType);
        }



        public string Id 
        { 
            get { return _id; }
            set { _id = value; }
        }



        #region Information

        /// <summary>
        /// Clears out the internal cache being used for queries so it can refetch the data.
        /// </summary>
        public void Clear<T>() where T : class, IDocument
        {
            GetUoW<T>().Clear();
        }

        /// <summary>
        /// Clears all of the caches
        /// </summary>
        public void Clear()
        {
            foreach (var uow in uowCache.Items)
            {
                uow.Clear();
            }
        }

        /// <summary>
        /// Marks the current NewDocuments as CleanDocuments and assigns the CleanDocuments as one of the cached items.
        /// </summary>
        public void AcceptChanges()
        {
            foreach (var uow in uowCache.Items)
            {
                uow.AcceptChanges();
            }
        }

        /// <summary>
        /// Clears out the current cachemanager so no references exist if I'm dynamically loading it.
        /// </summary>
        public void ClearCache()
        {
            foreach (var uow in uowCache.Items)
            {
                uow.ClearCache();
            }
        }


        Subject<object> _cacheSynced = new Subject<object>();
        /// <summary>
        /// Cache item has been updated
        /// </summary>
        public IObservable<object> CacheSync { get { return _cacheSynced; } }
        /// <summary>
        /// Re-publishes sync events from every unit of work on one stream for the whole repository.
        /// </summary>
        void RaiseCacheSync(object obj)
        {
            _cacheSynced.OnNext(obj);
        }

        Subject<object> _cacheSyncDelete = new Subject<object>();
        /// <summary>
        /// Cache item has been deleted
        /// </summary>
        public IObservable<object> CacheSyncDelete { get { return _cacheSyncDelete; } }
        void RaiseCacheSyncDelete(object obj)
        {
            _cacheSyncDelete.OnNext(obj);
        }

        public bool HasChanges()
        {
            foreach (var uow in uowCache.Items)
            {
                if (uow.HasChanges())
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerable<DocumentChange> Changes()
        {
            return uowCache.Items.SelectMany(u => u.Changes());
        }

        /// <summary>
        /// No new item in the global list will be included by default.  You must set this with a filter
        /// if you want new items added.  It will then check for them each time the new items are requested.
        /// </summary>
        public void AcceptGlobalAddedItems<T>(Func<T, bool> filter) where T : class, IDocument
        {
            GetUoW<T>().AcceptGlobalAddedItems = filter;
        }

        #endregion

        #region Saves

        /// <summary>
        /// The units of work save concurrently. Task.WhenAll waits for all of them, then rethrows
        /// the first failure.
        /// </summary>
        public async Task SaveChanges()
        {
            List<Task> tasms = new List<Task>();
            foreach (var uow in uowCache.Items)
            {
                Task m = uow.SaveChanges();
                tasms.Add(m);
            }

            await Task.WhenAll(tasms);
        }


        public async Task<SaveResult<T>> Save<T>(T doc) where T : class, IDocument
        {
            return await GetUoW<T>().SaveDoc(doc);
        }
        /// <summary>
        /// Saves a specific collection
        /// </summary>
        public async Task SaveChanges(IEnumerable<IDocument> items)
        {
            List<Task> tasms = new List<Task>();
            foreach (var uow in uowCache.Items)
            {
                Task m = uow.SaveChanges(items);
                tasms.Add(m);
            }

            await Task.WhenAll(tasms);
        }
        #endregion

        #region Cached UOW

        protected IUnitOfWork GetUoW(Type t)
        {
            var all = uowCache.Lookup(t);
            if (all.HasValue)
            {
                return all.Value;
            }

            return CreateUoW(t);
        }

        private IUnitOfWork CreateUoW(Type t)
        {
            // Builds InternalCreateUOW<T> by reflection so that a runtime Type reaches the generic
            // factory and gets the same subscriptions. Renaming that method breaks this lookup.
            object o = typeof(DynamicRepository).GetMethod("InternalCreateUOW", BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(t).Invoke(this, null);

            return o as IUnitOfWork;
            
        }

        /// <summary>
        /// Checks the data repository for this unit of work to see if it exists, if so, gets from the repo.  If not, 
        /// calls an internal function (this may not work for all IUnitOfWork implementations, but seems to be OK Here)
        /// </summary>
        public UnitOfWork<T> GetUoW<T>() where T : class, IDocument
        {
            var all = uowCache.Lookup(typeof(T));
            if (all.HasValue)
            {
                // If the cached unit of work for this type is not a UnitOfWork<T>, this returns
                // null.
                return all.Value as UnitOfWork<T>;
            }

            return InternalCreateUOW<T>();
        }
        UnitOfWork<T> InternalCreateUOW<T>() where T : class, IDocument
        {
            UnitOfWork<T> w = new UnitOfWork<T>(_loc.ErrorService(), _loc.Current.Resolve<ISaveService>(), _loc);

            // The subscriptions are made before the unit of work is cached, so no event it raises
            // once it is visible is lost.
            w.CacheSync.Subscribe(t =>
            {
                RaiseCacheSync(t);
            });

            w.CacheSyncDelete.Subscribe(t =>
            {
                RaiseCacheSyncDelete(t);
            });

            uowCache.AddOrUpdate(w);

            return w;
        }

        #endregion

        #region Querying

        /// <summary>
        /// Does the current set of vms contain this document.  Does not check New Documents.
        /// </summary>
        public bool Contains<T>(T doc) where T : class, IDocument
        {
            return GetUoW<T>().Contains(doc);
        }

        /// <summary>
        /// Currently only looks in the cached result of all typed docs
        /// </summary>
        public T Item<T>(string id) where T : class, IDocument
        {
            return GetUoW<T>().Item(id);
        }

        /// <summary>
        /// Scans the items of every cached type in turn and returns the first match by Id. Types
        /// with no unit of work yet are not searched.
        /// </summary>
        public object Item(string id)
        {
            return AllItems().FirstOrDefault(t => t.Id == id);
        }

        public object Item(string id, Type type)
        {

            return GetUoW(type).Item(id);
        }

        /// <summary>
        /// Gets all Items in the uow Cache
        /// </summary>
        public IEnumerable<IDocument> AllItems()
        {
            return uowCache.Items.SelectMany(u => u.Items());
        }

        /// <summary>
        /// Gets a cached copy of all Items
        /// </summary>
        public IEnumerable<T> Items<T>() where T : class, IDocument
        {
            return GetUoW<T>().Items();
        }


        public void Delete<T>(T item) where T : class, IDocument
        {
            GetUoW<T>().Delete(item);
        }

        public void Delete(object item)
        {
            // Anything that is not an IDocument is silently ignored.
            if (item is IDocument)
            {
                GetUoW(item.GetType()).Delete(item);
            }
        }

        /// <summary>
        /// NewItems not yet saved to the DataSource
        /// </summary>
        public IEnumerable<T> NewItems<T>() where T : class, IDocument
        {
            return GetUoW<T>().NewItems();
        }

        public IEnumerable<T> DeletedItems<T>() where T : class, IDocument => GetUoW<T>().DeletedItems();

        public void ClearUnnecessary<T>() where T : class, IDocument => GetUoW<T>().ClearUnnecessary();

        #endregion


        #region Storing

        public void Remove<T>(T item) where T : class, IDocument
        {
            GetUoW<T>().Remove(item);
        }



        public T StoreItem<T>(T item) where T : class, IDocument
        {
            // When the runtime type is a subclass of T, the item is routed by its actual type, so
            // it lands in that type's unit of work instead of T's.
            if (typeof(T) != item.GetType())
            {
                return StoreDocument(item) as T;
            }

            

            // Store may return an existing instance rather than the argument, so the repository
            // key is added to the returned object.
            T ret = GetUoW<T>().Store(item);

            ret.AddRepository(this.Id);

            return ret;
        }

        public object StoreItemETag(Type t, IDocument item)
        {
            try
            {
                // Any failure is reported to the error service and null is returned, so callers
                // must handle null.
                IDocument ret = GetUoW(t).StoreItemETag(item);

                if (ret != null)
                {
                    ret.AddRepository(Id);
                }

                return ret;
            }
            catch (Exception ex)
            {
                AutoLocator.SendError(ex);
            }

            return null;
        }

        public object StoreDocument(object item)
        {
            try
            {
                // This throws on a null item, and the catch turns that into a reported error with
                // a null result.
                Type t = item.GetType();
                
                object ret = GetUoW(t).StoreItem(item);

                IDocument itemDoc = ret as IDocument;
                
                if (itemDoc != null)
                {
                    itemDoc.AddRepository(this.Id);
                }

                return ret;
            }
            catch (Exception ex)
            {
                AutoLocator.SendError(ex);
            }

            return null;
        }

        /// <summary>
        /// Pull the latest version from the dataprovider
        /// </summary>
        public void Pull<T>(T doc) where T : class, IDocument
        {
            GetUoW<T>().Pull(doc);
        }

        #endregion

        #region cache as collections

        public ReadOnlyObservableCollection<T> docu<T>() where T : class, IDocument
        {
            ReadOnlyObservableCollection<T> r;
            // The subscription is never disposed, so the bound collection keeps tracking changes
            // for as long as the unit of work lives.
            GetUoW<T>().Connect().Bind(out r).Subscribe();

            return r;
        }

        public IObservable<IChangeSet<T, string>> Connect<T>() where T : class, IDocument
        {
            return GetUoW<T>().Connect();
        }
        public IObservable<IChangeSet<T, string>> Connect<T>(Type type) where T : class, IDocument
        {
            return GetUoW(type).Connect<T>();
        }

        public IObservable<IChangeSet<T2, string>> Connect<T, T2>()
            where T : class, T2, IDocument

            where T2 : class
        {
            return GetUoW<T>().Connect<T2>();
        }


        public IObservable<IChangeSet<T, string>> CacheConnect<T>() where T : class, IDocument
        {
            return GetUoW<T>().CacheConnect();
        }

        public DynamicSet<T> CacheConnect<T>(Type type) where T : class 
        {
            return GetUoW(type).CacheConnect<T>();
        }

        /// <summary>
        /// Stores items
        /// </summary>
        public IEnumerable<object> StoreItems(IEnumerable<object> items)
        {
            var ret = new List<object>();

            foreach (var t in items)
            {
                // Failed stores show up as null entries, so the result lines up position by
                // position with the input.
                ret.Add(StoreDocument(t));
            }

            return ret.AsEnumerable();
        }

        /// <summary>
        /// A null input gives an empty result rather than an exception.
        /// </summary>
        public IEnumerable<T> StoreItems<T>(IEnumerable<T> items) where T : class, IDocument
        {
            if (items == null)
            {
                return Enumerable.Empty<T>();
            }

            var ret = new List<T>();

            foreach (var t in items)
            {
                ret.Add(StoreItem(t));
            }

            return ret;
        }

        public T StoreNew<T>(T item) where T : class, IDocument
        {
            // For a reference type, default is null, so a null item returns null.
            if (item == default)
            {
                return default;
            }

            if (item != null && item.GetType() == typeof(T))
            {
                UnitOfWork<T> u = GetUoW<T>();

                // The repository key is added before storing, which differs from StoreItem, where
                // it is added to the returned instance.
                item.AddRepository(Id);

                return u.StoreNew(item);
            }

            return StoreNewItem(item) as T;
        }
        public object StoreNewItem(object item)
        {
            // Anything that is not an IDocument returns null without being stored.
            if (item is IDocument doc)
            {
                IUnitOfWork uow = GetUoW(item.GetType());

                doc.AddRepository(Id);

                return uow.StoreNewItem(item);

            }

            return null;
        }


        public void StoreNewItems<T>(IEnumerable<T> items) where T : class, IDocument
        {
            var u = GetUoW<T>();

            // Every item goes to the T unit of work, even when its runtime type is a subclass.
            foreach (var t in items)
            {
                t.AddRepository(Id);

                u.StoreNew(t);
            }
        }
        #endregion
        #region Modifications

        public void MarkItemSaved<T>(T item) where T : class, IDocument
        {
            GetUoW<T>().MarkItemSaved(item);
        }

        #endregion

    }


}
