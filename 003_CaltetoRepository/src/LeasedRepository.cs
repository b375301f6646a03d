/*
 * Wraps one repository together with one cache lease. The constructor strips any existing wrapper
 * and uses CacheLease.None for a null lease. The typed item lookups, Pull, the store calls and the
 * saves each open the lease's scope around the forwarded call. Identity, change tracking,
 * connections, deletes and the other reads go straight to the inner repository. Equality follows
 * the inner instance, so wrappers of the same repository compare equal.
 */
using DynamicData;

using Calteto.Documents;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Repository
{
    /// <summary>
    /// IRepository decorator that holds a cache lease for its lifetime and keeps <see cref="CacheLease.Current"/>
    /// set for the duration of the calls that load, pull, store or save, so the wrapped repository's work runs
    /// against that one lease's working state rather than a fresh implicit one per operation.
    /// All other members pass straight through to the wrapped repository.
    /// </summary>
    public sealed class LeasedRepository : IRepository, IStoreItems, IHaveLocator
    {
        /// <summary>
        /// Always an unwrapped repository, so every call reaches the real implementation in one
        /// hop.
        /// </summary>
        private readonly IRepository _inner;
        /// <summary>
        /// Never null after construction, because CacheLease.None is used when null is passed.
        /// </summary>
        private readonly CacheLease _lease;

        /// <summary>
        /// the underlying repository this wrapper fronts; never another <see cref="LeasedRepository"/>,
        /// since the constructor unwraps it.
        /// </summary>
        public IRepository Inner => _inner;

        public LeasedRepository(IRepository inner, CacheLease lease)
        {
            // Unwrap runs before the null check, so a null inner still throws. Wrapping a wrapper
            // yields a single level of wrapping that holds the new lease.
            _inner = Unwrap(inner) ?? throw new ArgumentNullException(nameof(inner));
            _lease = lease ?? CacheLease.None;
        }

        /// <summary>
        /// strips a <see cref="LeasedRepository"/> wrapper off <paramref name="repository"/>, returning
        /// the underlying instance (or the input itself, if it was not a wrapper).
        /// </summary>
        public static IRepository? Unwrap(IRepository? repository)
        {
            // Reads the private field of another instance, which C# allows within the same class.
            // Only one level is stripped, which is enough because the constructor never stores a
            // wrapper.
            if (repository is LeasedRepository leased)
            {
                return leased._inner;
            }
            return repository;
        }

        /// <summary>
        /// the lease this wrapper holds for its lifetime
        /// </summary>
        public CacheLease Lease => _lease;

        /// <summary>
        /// Each call returns a fresh disposable from EnterIfNone. The using blocks below dispose it
        /// as soon as the forwarded call returns or throws.
        /// </summary>
        private IDisposable Scope() => _lease.EnterIfNone();

        // === pure identity: no lease involved ========

        public string Id
        {
            get => _inner.Id;
            set => _inner.Id = value;
        }

        public ILocator Locator => _inner.Locator;

        public void SetLocator(ILocator locator) => _inner.SetLocator(locator);

        // === forwarded work: loads, pulls, stores and saves run inside the lease =============================

        public IEnumerable<IDocument> AllItems()
        {
            // These pass-throughs open no scope, so they run under whatever lease, if any, is
            // current for the caller.
            return _inner.AllItems();
        }

        public void AcceptGlobalAddedItems<T>(Func<T, bool> filter) where T : class, IDocument
        {
            _inner.AcceptGlobalAddedItems(filter);
        }

        public IEnumerable<DocumentChange> Changes()
        {
            return _inner.Changes();
        }

        public void Clear<T>() where T : class, IDocument
        {
            _inner.Clear<T>();
        }

        public void Clear()
        {
            _inner.Clear();
        }

        public void ClearCache() => _inner.ClearCache();

        public IObservable<IChangeSet<T, string>> Connect<T>() where T : class, IDocument
        {
            return _inner.Connect<T>();
        }

        public IObservable<IChangeSet<T, string>> Connect<T>(Type type) where T : class, IDocument
        {
            return _inner.Connect<T>(type);
        }

        public IObservable<IChangeSet<T2, string>> Connect<T, T2>() where T : class, IDocument, T2 where T2 : class
        {
            return _inner.Connect<T, T2>();
        }

        public bool Contains<T>(T doc) where T : class, IDocument
        {
            return _inner.Contains(doc);
        }

        public void Delete<T>(T item) where T : class, IDocument
        {
            _inner.Delete(item);
        }

        public void Delete(object item)
        {
            _inner.Delete(item);
        }

        public bool HasChanges() => _inner.HasChanges();

        public void AcceptChanges() => _inner.AcceptChanges();

        public T Item<T>(string id) where T : class, IDocument
        {
            using (Scope()) return _inner.Item<T>(id);
        }

        /// <summary>
        /// Unlike the typed overloads, this untyped lookup forwards without a scope.
        /// </summary>
        public object Item(string id) => _inner.Item(id);

        public object Item(string id, Type type)
        {
            using (Scope()) return _inner.Item(id, type);
        }

        public IEnumerable<T> Items<T>() where T : class, IDocument => _inner.Items<T>();

        public IEnumerable<T> NewItems<T>() where T : class, IDocument
        {
            return _inner.NewItems<T>();
        }

        public IEnumerable<T> DeletedItems<T>() where T : class, IDocument
        {
            return _inner.DeletedItems<T>();
        }

        public void Pull<T>(T doc) where T : class, IDocument
        {
            using (Scope()) _inner.Pull(doc);
        }

        public IObservable<IChangeSet<T, string>> CacheConnect<T>() where T : class, IDocument
        {
            return _inner.CacheConnect<T>();
        }

        public DynamicSet<T> CacheConnect<T>(Type type) where T : class
        {
            return _inner.CacheConnect<T>(type);
        }

        public void Remove<T>(T item) where T : class, IDocument => _inner.Remove(item);

        public async Task<SaveResult<T>> Save<T>(T doc) where T : class, IDocument
        {
            // The await sits inside the using, so the scope stays open until the inner save
            // finishes, not just until it hands back a task.
            using (Scope()) return await _inner.Save(doc);
        }

        public async Task SaveChanges()
        {
            using (Scope()) await _inner.SaveChanges();
        }

        public async Task SaveChanges(IEnumerable<IDocument> items)
        {
            using (Scope()) await _inner.SaveChanges(items);
        }

        public T StoreItem<T>(T item) where T : class, IDocument
        {
            using (Scope()) return _inner.StoreItem(item);
        }

        public object StoreDocument(object item)
        {
            using (Scope()) return _inner.StoreDocument(item);
        }

        public object? StoreItemETag(Type t, IDocument item)
        {
            using (Scope()) return _inner.StoreItemETag(t, item);
        }

        public IEnumerable<T> StoreItems<T>(IEnumerable<T> items) where T : class, IDocument
        {
            // The scope closes when the inner call returns, so any work that the returned sequence
            // defers until enumeration runs outside it.
            using (Scope()) return _inner.StoreItems(items);
        }

        public IEnumerable<object> StoreItems(IEnumerable<object> items)
        {
            using (Scope()) return _inner.StoreItems(items);
        }

        public T StoreNew<T>(T item) where T : class, IDocument
        {
            using (Scope()) return _inner.StoreNew(item);
        }

        public object StoreNewItem(object item)
        {
            using (Scope()) return _inner.StoreNewItem(item);
        }

        /// <summary>
        /// Marking items saved and clearing unneeded items are plain forwards that do not use the
        /// lease.
        /// </summary>
        public void MarkItemSaved<T>(T item) where T : class, IDocument => _inner.MarkItemSaved(item);

        public void StoreNewItems<T>(IEnumerable<T> items) where T : class, IDocument
        {
            using (Scope()) _inner.StoreNewItems(items);
        }

        public void ClearUnnecessary<T>() where T : class, IDocument => _inner.ClearUnnecessary<T>();
        public IObservable<object> CacheSync => _inner.CacheSync;
        public IObservable<object> CacheSyncDelete => _inner.CacheSyncDelete;

        /// <summary>
        /// A wrapper equals its inner repository and every other wrapper of that same instance,
        /// because both sides are unwrapped before a reference comparison.
        /// </summary>
        public override bool Equals(object? obj) => obj is IRepository r && ReferenceEquals(_inner, Unwrap(r));

        /// <summary>
        /// Using the inner hash keeps equal wrappers in the same hash bucket.
        /// </summary>
        public override int GetHashCode() => _inner.GetHashCode();
    }
}
