/*
 * Keeps one working set per document type and routes every typed operation to the working set for
 * that type. The working sets are held in a DynamicData cache keyed by document type. A working
 * set is resolved from the locator the first time its type is used, and then registered.
 * Registration gives it a delegate that reads this repository's Id and forwards its cache-sync
 * streams into this repository's own streams. Bulk operations such as clearing, accepting, change
 * checks and saving run only over the working sets already registered. Most store paths stamp the
 * repository Id onto each stored document.
 */
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Services;

namespace Calteto.Repository;

public class CacheRepository : IRepository, IStoreItems, IHaveLocator
{
    /// <summary>
    /// One subject is shared by every registered working set, so a subscriber to CacheSync receives
    /// the sync notifications of all document types.
    /// </summary>
    private Subject<object> _cacheSynced = new();
    private Subject<object> _cacheSyncDelete = new();
    private string _id;
    /// <summary>
    /// Keyed by each working set's DocumentType, so there is at most one working set per type, and
    /// AddOrUpdate with the same type replaces the earlier entry.
    /// </summary>
    private SourceCache<IWorkingSet, Type> workingSetCache;
    private readonly IErrorService _errorService;
    private ILocator _loc;

    public CacheRepository(IErrorService errorService, ILocator loc)
    {
        _loc = loc;
        _errorService = errorService;
        workingSetCache = new SourceCache<IWorkingSet, Type>(u => u.DocumentType);
    }

    /// <summary>
    /// Takes the error service from the locator, so failures caught in the store paths are reported
    /// through it.
    /// </summary>
    public CacheRepository(ILocator loc) : this(loc.ErrorService(), loc)
    { }

    /// <summary>
    /// Working sets read this through a delegate rather than a copied value, so a later change of
    /// Id is seen by them too.
    /// </summary>
    public string Id { get => _id; set => _id = value; }

    /// <summary>
    /// Creates and registers the working set for T if none exists yet, then clears it.
    /// </summary>
    public void Clear<T>() where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        set.Clear();
    }

    /// <summary>
    /// Touches only working sets that are already registered; no working set is created for types
    /// never used.
    /// </summary>
    public void Clear()
    {
        foreach (var item in workingSetCache.Items)
        {
            item.Clear();
        }

    }



    public void AcceptChanges()
    {
        foreach (var item in workingSetCache.Items)
        {
            item.AcceptChanges();
        }
    }

    public void ClearCache()
    {
        foreach(var ws in workingSetCache.Items)
        {
            ws.ClearCache();
        }
    }

    /// <summary>
    /// signals at the specified type has changes
    /// </summary>
    public IObservable<Object> CacheSync => _cacheSynced;

    /// <summary>
    /// raises so cache's sync
    /// </summary>
    /// <param name="obj"></param>
    private void RaiseCacheSync(object obj)
    {
        _cacheSynced.OnNext(obj);
    }

    /// <summary>
    /// A type change synchronization for cache
    /// </summary>
    public IObservable<Object> CacheSyncDelete => _cacheSyncDelete;



    public ILocator Locator
    {
        get { return _loc; }
    }

    /// <summary>
    /// raises so cache's sync
    /// </summary>
    /// <param name="obj"></param>
    private void RaiseCacheSyncDelete(object obj)
    {
        _cacheSyncDelete.OnNext(obj);
    }

    /// <summary>
    /// Returns any changes since the last accept
    /// </summary>
    /// <returns></returns>
    public bool HasChanges()
    {
        // Stops at the first working set that reports changes; with no working sets registered it
        // returns false.
        foreach (var item in workingSetCache.Items)
        {
            if (item.HasChanges())
                return true;
        }

        return false;
    }

    public IEnumerable<DocumentChange> Changes()
    {
        return workingSetCache.Items.SelectMany(u => u.Changes());
    }

    /// <summary>
    /// Replaces the filter on the working set for T, creating that working set if it does not exist
    /// yet.
    /// </summary>
    public void AcceptGlobalAddedItems<T>(Func<T, bool> filter) where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        set.AcceptGlobalAddedItems = filter;
    }

    /// <summary>
    /// The saves run concurrently. WhenAll completes only after every task ends and faults if any
    /// of them failed; with no working sets it completes at once.
    /// </summary>
    public async Task SaveChanges()
    {
        //save all of them
        List<Task> tasks = new List<Task>();
        foreach (var ws in workingSetCache.Items)
        {
            var workingSetTask = ws.SaveChanges();
            tasks.Add(workingSetTask);
        }

        //wait until done
        await Task.WhenAll(tasks);
    }

    public async Task<SaveResult<T>> Save<T>(T doc) where T : class, IDocument
    {
        var ws = GetWorkingSet<T>();
        
        var result = await ws.SaveDoc(doc);

        return result;
        
    }

    /// <summary>
    /// Every working set receives the whole list, so picking out the documents of its own type is
    /// left to each working set.
    /// </summary>
    public async Task SaveChanges(IEnumerable<IDocument> items)
    {
        //save all of them
        List<Task> tasks = new List<Task>();
        foreach (var ws in workingSetCache.Items)
        {
            var workingSetTask = ws.SaveChanges(items);
            tasks.Add(workingSetTask);
        }

        //wait until done
        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Returns a specific working set
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    protected IWorkingSet GetWorkingSet(Type t)
    {
        var lk = workingSetCache.Lookup(t);

        if (lk.HasValue)
            return lk.Value;
        else
        {
            return CreateWorkingSet(t);
        }

    }

    /// <summary>
    /// Closes the open generic over the runtime type, so a type Invoice yields
    /// WorkingSet&lt;Invoice&gt;, which is then resolved from the locator.
    /// </summary>
    private IWorkingSet CreateWorkingSet(Type t)
    {
        Type wstype = typeof(WorkingSet<>);
        var worksettype = wstype.MakeGenericType(t);

        var ws = (IWorkingSet)Locator.Resolve(worksettype);

        return RegisterWorkingSet(ws);
    }

    public WorkingSet<T> GetWorkingSet<T>() where T : class, IDocument
    {
        var lk = workingSetCache.Lookup(typeof(T));

        if (lk.HasValue)
        {
            // If the cached entry for T is not a WorkingSet<T>, a new one is resolved, and because
            // it has the same type key it replaces that entry.
            if (lk.Value is WorkingSet<T> wst)
                return wst;
        }

        var ws = Locator.Resolve<WorkingSet<T>>();
        return (WorkingSet<T>)RegisterWorkingSet(ws);
    }

    private IWorkingSet RegisterWorkingSet(IWorkingSet ws)
    {
        switch (ws)
        {
            case IWorkingSet workingSet:
               // The Id is passed as a delegate so the working set always sees this repository's
               // current Id.
               if (workingSet is IRepositoryMember repositoryMember) repositoryMember.SetRepositoryId(() => Id);
               break;
        }

        // Forwards the working set's notifications into this repository's streams. This must
        // happen before the set is added, so the repository forwards from the moment the working
        // set becomes reachable.
        ws.CacheSync.Subscribe(RaiseCacheSync);
        ws.CacheSyncDelete.Subscribe(RaiseCacheSyncDelete);
        workingSetCache.AddOrUpdate(ws);
        return ws;
    }

    /// <summary>
    /// Releases, under <paramref name="leases"/>, the eviction protection held by every working set
    /// of this repository that is an <see cref="IRepositoryMember"/>. Returns the
    /// <see cref="EvictionCandidate"/>s whose protection is now gone.
    /// </summary>
    internal IReadOnlyList<EvictionCandidate> ReleaseForEviction(ICacheLeases leases)
    {
        var all = new List<EvictionCandidate>();
        // Iterates a snapshot list of the working sets; working sets that are not repository
        // members contribute nothing.
        foreach (var ws in workingSetCache.Items.ToList())
        {
            if (ws is IRepositoryMember member)
                all.AddRange(member.ReleaseForEviction(leases));
        }
        return all;
    }

    public bool Contains<T>(T doc) where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        return set.Contains(doc);
    }

    public T Item<T>(string id) where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        return set.Item(id);
    }

    public object Item(string id)
    {
        // Searches only the registered working sets and returns the first document with a matching
        // Id in any type, or null. No working set is created.
        return AllItems().FirstOrDefault(t => t.Id == id);
    }

    public object Item(string id, Type type)
    {
        var set = GetWorkingSet(type);
        return set.Item(id);
    }

    public IEnumerable<IDocument> AllItems()
    {
        return workingSetCache.Items.SelectMany(u => u.Items());
    }

    public IEnumerable<T> Items<T>() where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        return set.Items();
    }

    public void Delete<T>(T item) where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        set.Delete(item);
    }

    public void Delete(object item)
    {
        // Non-documents are ignored. The working set is chosen by runtime type, so a subclass
        // instance goes to its own type's set and not to its base type's set.
        if (item is IDocument doc)
        {
            var set = GetWorkingSet(item.GetType());
            set.Delete(item);
        }
    }

    public IEnumerable<T> NewItems<T>() where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        return set.NewItems();
    }

    public IEnumerable<T> DeletedItems<T>() where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        return set.DeletedItems();
    }

    public void Remove<T>(T item) where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        set.Remove(item);
    }

    public T StoreItem<T>(T item) where T : class, IDocument
    {
        // When T is a base type or interface of the item, the item goes through StoreDocument. For
        // example, StoreItem<IDocument>(invoice) stores into the Invoice working set rather than
        // an IDocument one.
        if(typeof(T) != item.GetType())
        {
            return StoreDocument(item) as T;
            
        }
       var result =  GetWorkingSet<T>().Store(item);
        result.AddRepository(Id);
        return result;
    }

    /// <summary>
    /// This implements the etag caching functionality
    /// </summary>
    /// <param name="t">The type you want to add the item to</param>
    /// <param name="item">The item that needs to be added to the cache</param>
    public object StoreItemETag(Type t, IDocument item)
    {
        // Any exception is sent to the error service and null is returned instead of being thrown.
        try
        {
            var value = GetWorkingSet(t).StoreItemETag(item);
            value?.AddRepository(Id);
            return value as IDocument  ;
        }
        catch (Exception e)
        {
            // Report rather than crash.
            _errorService.SendAsync(e);
        }
        return null;
    }

    public object StoreDocument(object item)
    {
        try
        {
            // Non-documents return null, so StoreItems drops them.
            if (!(item is IDocument doc))
                return null;

            var t = item.GetType();

            var value = GetWorkingSet(t).StoreItem(item);
            if (value is IDocument val)
                val.AddRepository(Id);
            return value;
        }
        catch (Exception e)
        {
            _errorService.SendAsync(e);
        }
        return null;
        
    }

    public void Pull<T>(T doc) where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        set.Pull(doc);
    }

    public ReadOnlyObservableCollection<T> docu<T>() where T : class, IDocument
    {

        var set = GetWorkingSet<T>();

        // Binds the set's change stream into a read-only collection that is updated as the working
        // set changes.
        var cacheconnect = set.Connect();
        cacheconnect.Bind(out var ro).Subscribe();
        return ro;
    }

    public IObservable<IChangeSet<T, string>> Connect<T>() where T : class, IDocument
    {
        var set = GetWorkingSet<T>();

        return set.Connect();
    }

    public IObservable<IChangeSet<T, string>> Connect<T>(Type type) where T : class, IDocument
    {
        var set = GetWorkingSet(type);
        return set.Connect<T>();
    }

    /// <summary>
    /// Reads the working set of T but exposes its items as the base type T2.
    /// </summary>
    public IObservable<IChangeSet<T2, string>> Connect<T, T2>() where T : class, IDocument, T2 where T2 : class
    {
        var set = GetWorkingSet<T>();

        return set.Connect<T2>();
    }

    public IObservable<IChangeSet<T, string>> CacheConnect<T>() where T : class, IDocument
    {

        var set = GetWorkingSet<T>();

        var docs = set.CacheConnect();
        return docs;

    }

    public DynamicSet<T> CacheConnect<T>(Type type) where T : class
    {
        var set = GetWorkingSet(type);
        return set.CacheConnect<T>();
    }


    /// <summary>
    /// Items for which StoreDocument returns null are left out of the result, whether they were not
    /// documents or failed to store.
    /// </summary>
    public IEnumerable<object> StoreItems(IEnumerable<object> items)
    {
        List<object> host = new List<object>();
        foreach (object document in items)
        {
            var so = StoreDocument(document);
            
            if(so != null)
                host.Add(so);
        }

        return host.AsEnumerable();
    }

    public IEnumerable<T> StoreItems<T>(IEnumerable<T> items) where T : class, IDocument
    {
        // A null sequence yields an empty array. Unlike the non-generic overload, every returned
        // value is kept, even when StoreItem returns null.
        if (items is null)
            return Array.Empty<T>();

        List<T> host = new List<T>();
        foreach (T document in items)
        {
            host.Add(StoreItem(document));
        }

        return host;
    }

    public T StoreNew<T>(T item) where T : class, IDocument
    {
        //disregard null
        if (item == null)
            return null;

        // An exact type match goes to the typed working set. Any other type falls through to
        // StoreNewItem, which picks the working set by runtime type. In both paths the Id is
        // stamped before the item is stored.
        if (item is { } && item.GetType() == typeof(T))
        {
            var set = GetWorkingSet<T>();
            item.AddRepository(Id);
            return set.StoreNew(item);
        }

      return  StoreNewItem(item) as T;
        
    }

    public object StoreNewItem(object item)
    {
        if(item is IDocument doc)
        {
            var realtype = item.GetType();
            var set = GetWorkingSet(realtype);

            doc.AddRepository(Id);
            return set.StoreNewItem(item);
            
        }

        return null;
    }

    public void StoreNewItems<T>(IEnumerable<T> items) where T : class, IDocument
    {
        // Every item goes into the working set for T whatever its runtime type, unlike StoreNew,
        // which routes subclasses by runtime type.
        var set = GetWorkingSet<T>();
        foreach (T document in items)
        {
            document.AddRepository(Id);
            set.StoreNew(document);
        }
    }

    public void MarkItemSaved<T>(T item) where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        set.MarkItemSaved(item);
    }

    public void SetLocator(ILocator locator)
    {
        // Working sets created after this call are resolved through the new locator.
        _loc = locator;
    }

    public void ClearUnnecessary<T>() where T : class, IDocument
    {
        var set = GetWorkingSet<T>();
        set.ClearUnnecessary();
    }
}
