/*
 * Tracks documents of one type T for a session, layered over a shared ITypeCache<T>. It keeps a
 * local SourceCache of loaded items plus caches of items created and deleted since the last save.
 * Stores go to the type cache first and then into the local cache, and subscriptions to the type
 * cache's events keep the local view in step. SaveChanges splits pending work into new, changed
 * and deleted sets and sends each item through ISaveService in that order. It then updates the
 * tracking caches from the returned HTTP status. _loc must be assigned before anything resolves
 * the type cache.
 */
using DynamicData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Calteto.Data;
using Calteto.Documents;
using Calteto.Services;

namespace Calteto.Repository
{
  public partial class UnitOfWork<T> : IUnitOfWork where T : class, IDocument
  {
    private readonly ISaveService _saves;

    private readonly ITypeCache<T> _typeCache;
    /// <summary>
    /// Local view of the documents this unit has loaded, keyed by Id; an Id appears at most once.
    /// </summary>
    private readonly DynamicData.SourceCache<T, string> _scache;
    /// <summary>
    /// Documents stored through StoreNew that have not yet been saved successfully; a successful
    /// save or a Delete takes them out.
    /// </summary>
    private readonly DynamicData.SourceCache<T, string> _newItems;
    /// <summary>
    /// Documents deleted locally that still need a server delete; entries leave only after a delete
    /// call reports success.
    /// </summary>
    private readonly DynamicData.SourceCache<T, string> _deletedItems;
    /// <summary>
    /// Store and StoreNew refuse any document whose Id is listed here.
    /// </summary>
    private readonly List<string> _deletedKeys;
    private readonly IErrorService _errors;
    private ILocator? _loc;

    /// <summary>
    /// The default rejects every document added to the type cache elsewhere, so such documents only
    /// raise CacheSync and never join the local cache.
    /// </summary>
    private Func<T, bool> _acceptGlobalAddedItems = t => false;

    public UnitOfWork(IErrorService errors, ISaveService saves, ILocator loc)
    {
      // Must come first: GetTypeCache resolves through _loc.Current.
      _loc = loc;
      _typeCache = this.GetTypeCache<T>();
      SetupTypeCache();
      _errors = errors;
      _saves = saves;
      _scache = new(t => t.Id);
      _newItems = new(t => t.Id);
      _deletedItems = new(t => t.Id);
      _deletedKeys = new();
      ObserveChanges();
    }
    private ITypeCache<T1> GetTypeCache<T1>() where T1 : class, IDocument
    {
      return _loc.Current.Resolve<ITypeCache<T1>>();
    }

    public Func<T, bool> AcceptGlobalAddedItems
    {
      get => _acceptGlobalAddedItems;
      // Setting a predicate replays the type cache's current contents through TryInsert. Bind
      // fills `added` synchronously and the using disposes the subscription right after, so each
      // existing document is retested once with the new rule.
      set
      {
        _acceptGlobalAddedItems = value;
        using var connection = _typeCache.Connect().Bind(out var added).Subscribe();
        foreach (var item in added)
        {
          TryInsert(item);
        }
      }
    }
    public void AcceptChanges()
    {
      // Calls AcceptChanges on each locally cached document that reports changes; _newItems and
      // _deletedItems are left as they are.
      ChangedItems().Apply(d =>
      {
        d.AcceptChanges();
      });
    }

    /// <summary>
    /// Sync deletions remove the document locally and raise CacheSyncDelete, while plain deletions
    /// only remove it. Additions go through TryInsert, and syncs only raise CacheSync.
    /// </summary>
    private void SetupTypeCache()
    {
      _typeCache.SyncDeleted.Subscribe(doc =>
      {
        LocalDelete(doc);
        NotifyOfSyncDelete(doc);
      });
      _typeCache.ItemDeleted.Subscribe(doc =>
      {
        LocalDelete(doc);
      });
      _typeCache.ItemAdded.Subscribe(doc =>
      {
        TryInsert(doc);
      });
      _typeCache.ItemSynced.Subscribe(doc =>
      {
        NotifyOfSync(doc);
      });
    }

    private void TryInsert(T doc)
    {
      if (AcceptGlobalAddedItems(doc))
      {
        LocalInsert(doc);
      }
      else
      {
        NotifyOfSync(doc);
      }
    }

    private Subject<T> cacheInsertObservable = new();
    /// <summary>
    /// Emits for documents the type cache reports as synced, and for added documents rejected by
    /// AcceptGlobalAddedItems.
    /// </summary>
    public IObservable<T> CacheSync => cacheInsertObservable;
    private void NotifyOfSync(T doc) => cacheInsertObservable.OnNext(doc);

    private Subject<T> synccachedelete = new();

    public IObservable<T> CacheSyncDelete => synccachedelete;
    private void NotifyOfSyncDelete(T doc) => synccachedelete.OnNext(doc);

    private void ObserveChanges()
    {
      _scache.Connect().WhenAnyPropertyChanged().Throttle(TimeSpan.FromSeconds(5)).Subscribe(b => { });
    }


    public Type DocumentType => typeof(T);

    public ILocator Locator => _loc;

    public void Clear()
    {
      _scache.Clear();
      _deletedItems.Clear();
      _newItems.Clear();
      _deletedKeys.Clear();
    }

    /// <summary>
    /// Drops from the local view every document with no pending edits that is not flagged new; a
    /// null IsNew counts as not new. It iterates a ToList copy so removals happen outside the
    /// enumeration.
    /// </summary>
    public void ClearUnnecessary()
    {
      foreach (var item in _scache.Items.ToList())
      {
        if (!item.HasChanges())
        {
          if (item.IsNew != true)
          {
            _scache.Remove(item);
          }
        }
      }
    }

    /// <summary>
    /// Returns the instance the type cache stored, which need not be the argument. It returns null
    /// for a null argument or a refused Id.
    /// </summary>
    public T? Store(T item)
    {
      if (item == null)
      {
        return null;
      }
      if (_deletedKeys.Contains(item.Id))
      {
        return null;
      }
      return Insert(item);
    }
    public IDocument? StoreItemETag(object item)
    {
      if (item is T t)
      {
        return StoreETag(t);
      }
      return null;
    }
    /// <summary>
    /// Skips the _deletedKeys check that Store applies.
    /// </summary>
    public T? StoreETag(T item)
    {
      return InsertETag(item);
    }
    /// <summary>
    /// _newItems receives the instance returned by Insert, but the method returns the argument it
    /// was given.
    /// </summary>
    public T? StoreNew(T? item)
    {
      if (_deletedKeys.Contains(item.Id))
      {
        return null;
      }
      var res = Insert(item);
      _newItems.AddOrUpdate(res);

      return item;
    }
    public object? StoreNewItem(object item)
    {
      if (item is T t)
      {
        return StoreNew(t);
      }
      return null;
    }

    public bool Contains(T doc)
    {
      var s = _scache.Lookup(doc.Id);
      return s.HasValue;
    }

    /// <summary>
    /// When the local lookup yields nothing, Pull copies the document from the type cache into the
    /// local view. The result is null only if neither cache holds the Id.
    /// </summary>
    public T? Item(string? id)
    {
      if (id == null)
      {
        return null;
      }
      var cc = _scache.Lookup(id).Value();
      cc ??= Pull(id);
      return cc;
    }
    public IEnumerable<T> Items() => _scache.Items;

    IEnumerable<IDocument> IUnitOfWork.Items() => Items();

    public object? StoreItem(object item)
    {
      if (item is T t)
      {
        return Store(t);
      }
      return null;
    }
    private T Insert(T doc)
    {
      var store = _typeCache.StoreItem(doc);
      return LocalInsert(store);
    }
    /// <summary>
    /// Like Insert, but asks the type cache to overwrite its entry, which the save paths use to
    /// install the server's copy.
    /// </summary>
    private T Replace(T doc)
    {
      var store = _typeCache.ReplaceItem(doc);
      return LocalInsert(store);
    }
    /// <summary>
    /// Skips the write only if an equal item is already cached. Otherwise AddOrUpdate replaces any
    /// entry with the same Id.
    /// </summary>
    private T LocalInsert(T item)
    {
      if (!_scache.Items.Contains(item))
      {
        _scache.AddOrUpdate(item);
      }
      return item;
    }

    private T? InsertETag(T doc)
    {
      var store = _typeCache.StoreItemETag(doc);
      AddIfNew(store);
      return store;
    }

    /// <summary>
    /// T is a class, so != compares references here. The local entry is left alone only when this
    /// exact instance is already cached under that Id.
    /// </summary>
    private void AddIfNew(T doc)
    {
      var s = _scache.Lookup(doc.Id);
      if (!s.HasValue)
      {
        _scache.AddOrUpdate(doc);
      }
      else if (s.Value != doc)
      {
        _scache.AddOrUpdate(doc);
      }
    }

    public IObservable<IChangeSet<T, string>> Connect()
    {
      return _scache.Connect();
    }

    /// <summary>
    /// The Do runs on every subscription, copying each document the type cache adds into the local
    /// view as it streams past.
    /// </summary>
    public IObservable<IChangeSet<T, string>> CacheConnect()
    {
      return _typeCache.Connect().Do(OnCacheChange).DynamicSet();
    }
    public DynamicSet<object> DynamicCacheConnect()
    {
      return _typeCache.Connect().Do(OnDynamicCacheChange).DynamicSet().Transform<object>();
    }

    /// <summary>
    /// Returns null when T1 cannot hold a T. For example, with T a document type, asking for string
    /// yields null, while asking for object or IDocument wraps each item.
    /// </summary>
    public DynamicSet<T1>? CacheConnect<T1>() where T1 : class
    {
      if (typeof(T1).IsAssignableFrom(typeof(T)))
      {
        return new DynamicSet<T1>(CacheConnect().Transform(t => t as T1));
      }
      return null;
    }
    /// <summary>
    /// Does nothing unless the document is in the local view. A document still in _newItems is only
    /// dropped from that set, since it was never saved, while any other is queued for a server
    /// delete. Either way it is then deleted from the type cache.
    /// </summary>
    public void Delete(T item)
    {
      if (LocalDelete(item))
      {
        if (IsNew(item))
        {
          _newItems.Remove(item);
        }
        else
        {
          _deletedItems.AddOrUpdate(item);
        }
        _typeCache.Delete(item);
      }
    }

    public void Delete(object item)
    {
      if (item is T t)
      {
        Delete(t);
      }
    }
    private bool LocalDelete(T item)
    {
      if (Contains(item))
      {
        _scache.Remove(item);
        return true;
      }
      return false;
    }
    /// <summary>
    /// Forgets the Id locally without queuing a delete or touching the type cache.
    /// </summary>
    public void Remove(T item)
    {
      _scache.Remove(item.Id);
      _newItems.Remove(item.Id);
      _deletedItems.Remove(item.Id);
    }
    internal T? Pull(T doc)
    {
      var cc = _typeCache.Find(doc.Id);
      if (cc == null)
      {
        return null;
      }
      return LocalInsert(cc);
    }
    internal void Push(T? item)
    {
      if (item == null)
      {
        return;
      }
      LocalInsert(item);
    }
    internal T? Pull(string id)
    {
      var cc = _typeCache.Find(id);
      if (cc == null)
      {
        return null;
      }
      return LocalInsert(cc);
    }

    /// <summary>
    /// ToList snapshots, so later changes to the tracking caches during a save do not alter a
    /// sequence already taken.
    /// </summary>
    public IEnumerable<T> NewItems() => _newItems.Items.ToList();
    public IEnumerable<T> DeletedItems() => _deletedItems.Items.ToList();

    /// <summary>
    /// Lazy: the local view is read each time the result is enumerated.
    /// </summary>
    public IEnumerable<T> ChangedItems() => _scache.Items.Where(HasChanges);
    public IEnumerable<T> ChangedItems(IEnumerable<T> docs) => docs.Where(HasChanges);

    public bool HasChanges()
    {
      if (_newItems.Count > 0 || _deletedItems.Count > 0)
      {
        return true;
      }
      return _scache.Items.Any(t => HasChanges(t));
    }

    public IEnumerable<DocumentChange> Changes()
    {
      return ChangedItems().SelectMany(t => Changes(t));
    }

    private IEnumerable<DocumentChange> Changes(object t)
    {
      return new DocumentChange[] { };
    }

    /// <summary>
    /// A null item fails the `is` test and counts as unchanged.
    /// </summary>
    public virtual bool HasChanges(T item) => item is T t && (t.HasChanges() || IsDeleted(t));

    protected bool IsDeleted(T item) => item is T t ? _deletedItems.Lookup(t.Id).HasValue : false;

    public async Task SaveChanges()
    {
      await InternalSaveChanges();
    }

    public async Task SaveChanges(IEnumerable<T> docs)
    {
      await InternalSaveChanges(docs);
    }
    public async Task SaveChanges(IEnumerable items)
    {
      var docs = items.OfType<T>();
      await InternalSaveChanges(docs);
    }

    /// <summary>
    /// Deleted wins over new, and changed excludes both, so each document gets at most one request.
    /// citems stays lazy, so it reads the local view only when SaveChangedItems enumerates it,
    /// after the new items were saved. The first Yield returns control to the caller before any
    /// request starts.
    /// </summary>
    internal async Task InternalSaveChanges()
    {
      var nitems = NewItems();
      var citems = ChangedItems();
      var ditems = DeletedItems();
      nitems = nitems.Except(ditems);
      citems = citems.Except(nitems).Except(ditems);
      await Task.Yield();
      await SaveNewItems(nitems);
      await Task.Yield();
      await SaveChangedItems(citems);
      await Task.Yield();
      await SaveDeletedItems(ditems);
    }
    /// <summary>
    /// Intersect uses T's default equality, so only documents equal to entries in the pending sets
    /// are saved.
    /// </summary>
    internal async Task InternalSaveChanges(IEnumerable<T> docs)
    {
      var nitems = NewItems().Intersect(docs);
      var citems = ChangedItems().Intersect(docs);
      var ditems = DeletedItems().Intersect(docs);
      nitems = nitems.Except(ditems);
      citems = citems.Except(nitems).Except(ditems);
      await Task.Yield();
      await SaveNewItems(nitems);
      await Task.Yield();
      await SaveChangedItems(citems);
      await Task.Yield();
      await SaveDeletedItems(ditems);
    }

    /// <summary>
    /// Success means the response status was OK or Created. Any exception is reported to _errors
    /// and becomes a BadRequest result carrying the original item. When the response holds a
    /// document, TransferRepositories is called on the original with that document.
    /// </summary>
    public async Task<SaveResult<T>> SaveDoc(T item)
    {
      try
      {
        var result = await _saves.SaveDocument(item);
        if (result.Item2 != null)
        {
          item.TransferRepositories(result.Item2);
        }
        return new SaveResult<T>
        {
          Success = result.Item1 is HttpStatusCode.OK or HttpStatusCode.Created,
          Item = result.Item2,
          Code = result.Item1
        };
      }
      catch (Exception ex)
      {
        await _errors.SendAsync(ex);
      }
      return new SaveResult<T>
      {
        Success = false,
        Item = item,
        Code = HttpStatusCode.BadRequest
      };
    }


    /// <summary>
    /// Items are deleted one at a time, and only successful results leave _deletedItems.
    /// </summary>
    private async Task SaveDeletedItems(IEnumerable<T> ditems)
    {
      if (!ditems.Any())
        return;
      foreach (var item in ditems)
      {
        var res = await DeleteDoc(item);
        if (res.Success)
        {
          DeleteSucessfull(res.Item);
          MarkSaved(res.Item.Id);
        }
      }
    }
    public async Task<DeleteResult<T>> DeleteDoc(T item)
    {
      var res = await _saves.DeleteDocument(item);
      return new DeleteResult<T>()
      {
        Success = IsDeleted(res.Item1),
        Item = res.Item2,
        Code = res.Item1
      };
    }

    /// <summary>
    /// NotFound counts as success, so a document already missing on the server is treated as
    /// deleted.
    /// </summary>
    private bool IsDeleted(HttpStatusCode code)
    {
      return code switch
      {
        HttpStatusCode.OK => true,
        HttpStatusCode.NotFound => true,
        HttpStatusCode.NoContent => true,
        _ => false
      };
    }

    private void DeleteSucessfull(T item)
    {
      if (_deletedItems.Lookup(item.Id).HasValue)
      {
        _deletedItems.Remove(item);
      }
    }
    internal bool IsNew(T item)
    {
      return _newItems.Lookup(item.Id).HasValue;
    }
    internal bool IsModified(T item)
    {
      return ChangedItems().Contains(item);
    }

    /// <summary>
    /// Only one set is touched: a document found in _newItems is not also checked against
    /// _deletedItems.
    /// </summary>
    internal void MarkItemSaved(T item)
    {
      if (IsNew(item))
      {
        _newItems.Remove(item.Id);
      }
      else if (IsDeleted(item))
      {
        _deletedItems.Remove(item.Id);
      }
    }

    /// <summary>
    /// Swaps in the saved copy via Replace only for documents still tracked as new.
    /// </summary>
    internal void NewToStored(T item)
    {
      if (IsNew(item))
      {
        _newItems.Remove(item.Id);
        Replace(item);
      }
    }

    /// <summary>
    /// On success the server copy replaces the local one and the document leaves _newItems. On 412
    /// PreconditionFailed the returned copy is installed but the document stays in _newItems, so
    /// the next save sends it again. An exception on one item is reported and the loop continues.
    /// </summary>
    private async Task SaveNewItems(IEnumerable<T> nitems)
    {
      if (!nitems.Any())
      {
        return;
      }
      foreach (var item in nitems)
      {
        try
        {
          SaveResult<T> res = null;
          res = await SaveDoc(item);
          if (res.Success)
          {
            NewToStored(res.Item);
            MarkSaved(res.Item.Id);
          }
          else if (res.Code == HttpStatusCode.PreconditionFailed)
          {
            Replace(res.Item);
          }
        }
        catch (Exception ex)
        {
          await _errors.SendAsync(ex);
        }
      }
    }
    private async Task SaveChangedItems(IEnumerable<T> citems)
    {
      if (!citems.Any())
      {
        return;
      }
      foreach (var item in citems)
      {
        SaveResult<T> res = null;
        res = await SaveDoc(item);
        if (res.Success)
        {
          // AcceptChanges on the stored instance stops it from counting as changed on the next
          // save.
          Replace(res.Item).AcceptChanges();
        }
        else if (res.Code == HttpStatusCode.PreconditionFailed)
        {
          // The server's copy overwrites the local document, replacing the unsaved edits.
          Replace(res.Item);
        }
      }
    }

    /// <summary>
    /// Beyond this unit's tracking, it also empties the type cache itself.
    /// </summary>
    public void ClearCache()
    {
      Clear();
      _typeCache.Clear();
    }
    IDocument? IUnitOfWork.Item(string? id) => Item(id);

    public DynamicSet<T1>? Connect<T1>() where T1 : class
    {
      if (typeof(T1).IsAssignableFrom(typeof(T)))
      {
        return new DynamicSet<T1>(Connect().Transform(t => t as T1));
      }
      return null;
    }

    /// <summary>
    /// Only later lookups see the new locator; _typeCache was resolved in the constructor and
    /// stays.
    /// </summary>
    public void SetLocator(ILocator? locator)
    {
      _loc = locator;
    }

    /// <summary>
    /// Only Add reasons are copied into the local view here. Removals reach it through the
    /// ItemDeleted and SyncDeleted subscriptions instead.
    /// </summary>
    private void OnCacheChange(IChangeSet<T, string> cs)
    {
      foreach (var item in cs)
      {
        if (item.Reason == ChangeReason.Add)
        {
          Push(item.Current);
        }
      }
    }

    private void OnDynamicCacheChange(IChangeSet<T, string> cs)
    {
      foreach (var item in cs)
      {
        if (item.Reason == ChangeReason.Add)
        {
          Push(item.Current);
        }
      }
    }
  }
}
