/*
 * WorkingSet keeps a per-type local set of documents in _scache, backed by a shared type cache
 * resolved from the locator, and tracks pending additions and deletions in separate caches. Store
 * paths write through the type cache first and then insert locally, while _suppressCacheSyncDepth
 * stops the type cache's ItemAdded echo from re-entering. Pins and ambient leases decide what
 * Release and ReleaseForEviction may drop. SaveChanges splits pending work into new, changed and
 * deleted groups and saves them in that order through the save service, replacing local instances
 * with the documents the server returns.
 */
using Calteto.Services;
using Calteto.Tools;
using Calteto.Data;
using DynamicData.Binding;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Calteto.Repository;

using DynamicData;
using Documents;

/// <summary>
/// Local library of <see cref="IDocument"/> along with a record of unsaved changed items.
/// </summary>
public partial class WorkingSet<T> : IWorkingSet, IHaveLocator, ITypeCacheHolder<T>, IRepositoryMember where T : class, IDocument
{
	private readonly ISaveService _saves;
	private readonly ITypeCache<T> _typeCache;
	private readonly SourceCache<T, string> _scache; // collection itself
	private readonly SourceCache<T, string> _newItems; // new items to be added
	private readonly SourceCache<T, string> _deletedItems; // items to be deleted
	private readonly List<string> _deletedKeys; // deleted items to not be added
	private readonly IErrorService _errors;
	private int _suppressCacheSyncDepth;
	
	private ILocator _loc; 
	private Func<string> _repositoryId;
	private CacheLeases _leases;
	
	/// <summary>
	/// By default every globally added item is rejected, so type cache adds are only announced on
	/// CacheSync until a filter is set.
	/// </summary>
	private Func<T, bool> _acceptGlobalAddedItems = (t) => false;

	// Ids of documents pinned by this set; a pinned document is not released from the cache.
	private readonly HashSet<string> _pinned = new HashSet<string>(StringComparer.Ordinal);
	/// <summary>
	/// This lock guards _pinned only; the source caches and _deletedKeys are accessed without it.
	/// </summary>
	private readonly object _pinGate = new object();

	public WorkingSet(IErrorService errors, ISaveService saves, ILocator loc)
	{
		_loc = loc;
		// _loc is assigned before this line because GetTypeCache resolves through it.
		_typeCache = GetTypeCache<T>();
		SetupTypeCache();
		_errors = errors;
		_saves = saves;
		_scache = new SourceCache<T, string>(t => t.Id);
		_newItems = new SourceCache<T, string>(t => t.Id);
		_deletedItems = new SourceCache<T, string>(t => t.Id);
		_deletedKeys = new List<string>();
		ObserveChanges();
	}

	private ITypeCache<T1> GetTypeCache<T1>() where T1 : class, IDocument
	{
		return _loc.Current.Resolve<ITypeCache<T1>>();
	}
	
	public Func<T, bool> AcceptGlobalAddedItems
	{
		get => _acceptGlobalAddedItems;
		set
		{
			_acceptGlobalAddedItems = value;
			// Bind takes a snapshot of the type cache's items. Each one is offered to TryInsert
			// under the new filter, and the subscription is then dropped, so setting the filter
			// also re-checks existing items.
			var collectionChange = _typeCache.Connect().Bind(out var col).Subscribe();
            foreach (var t in col)
                TryInsert(t);
            collectionChange.Dispose();
        }
	}
	
	public void AcceptChanges() => ChangedItems().Apply(d => d.AcceptChanges());
	
	public string RepositoryId => _repositoryId?.Invoke();

	void IRepositoryMember.SetRepositoryId(Func<string> repositoryId) => _repositoryId = repositoryId;

	bool ITypeCacheHolder<T>.Holds(T item)
	{
		var id = item?.Id;
		// A null item or a null or empty Id is never held.
		if (id is not { Length: > 0 })
			return false;
		var lookup = _scache.Lookup(id);
		// The match is by reference, so a different instance with the same Id does not count as
		// held.
		return lookup.HasValue && ReferenceEquals(lookup.Value, item);
	}

	bool ITypeCacheHolder<T>.IsPinned(T item)
	{
		var id = item?.Id;
		if (id is not { Length: > 0 })
			return false;
		lock (_pinGate)
			return _pinned.Contains(id);
	}

	private void Unpin(string id)
	{
		if (string.IsNullOrEmpty(id))
			return;
		lock (_pinGate)
			_pinned.Remove(id);
	}

	private void Claim(T doc, bool passive = false)
	{
		var id = doc?.Id;
		if (id is not { Length: > 0 })
			return;

		// Resolved lazily - the lease service may be registered after this set.
		_leases ??= _loc?.Current?.GetService(typeof(ICacheLeases)) as CacheLeases;
		_leases?.NoteStore(RepositoryId);

		// Under an ambient lease the lease holds the document, so no pin is taken.
		if (!passive)
		{
			var lease = CacheLease.Current;
			if (lease != null && lease.HoldStored(_typeCache, RepositoryId, doc))
				return;
		}

		lock (_pinGate)
			_pinned.Add(id);
	}

	IReadOnlyList<EvictionCandidate> IRepositoryMember.ReleaseForEviction(ICacheLeases leases)
		=> ReleaseForEviction(leases);

	// Cache eviction for this set. Documents with pending changes stay; documents held by
	// a lease stay but lose their pin. Every other document is removed from this set and
	// returned as an eviction candidate.
	internal IReadOnlyList<EvictionCandidate> ReleaseForEviction(ICacheLeases leases)
	{
		var candidates = new List<EvictionCandidate>();
		// Types that CacheEviction does not mark as evictable keep everything and return an empty
		// list.
		if (!CacheEviction.IsEvictable(typeof(T)))
			return candidates;
		// The loop works on a copy because it removes entries from _scache.
		foreach (var item in _scache.Items.ToList())
		{
			var id = item?.Id;
			if (id is not { Length: > 0 })
				continue;
			if (((ITypeCacheHolder<T>)this).HasPending(item))
				continue;
			// Held by a lease: keep it.
			if (leases.IsHeld(typeof(T), id))
			{
				Unpin(id);
				continue;
			}
			_scache.Remove(id);
			Unpin(id);
			var doc = item;
			// Removal from the type cache is deferred to the candidate's callback; doc is captured
			// once per iteration.
			candidates.Add(new EvictionCandidate(typeof(T), doc, () => CacheEviction.TryEvict(_typeCache, doc, leases)));
		}
		// Drop pins of documents no longer cached.
		lock (_pinGate)
			_pinned.RemoveWhere(id => !_scache.Lookup(id).HasValue);
		return candidates;
	}

	bool ITypeCacheHolder<T>.HasPending(T item)
	{
		var id = item?.Id;
		if (id is not { Length: > 0 })
			return false;
		// An item is pending if it is new, deleted, listed in _deletedKeys, or if the instance
		// cached under its Id (not necessarily the one passed in) reports changes.
		return _newItems.Lookup(id).HasValue
			   || _deletedItems.Lookup(id).HasValue
			   || _deletedKeys.Contains(id)
			   || (_scache.Lookup(id) is { HasValue: true } c && c.Value.HasChanges());
	}

	void ITypeCacheHolder<T>.Release(T item)
	{
		var id = item?.Id;
		if (id is not { Length: > 0 })
			return;
		// Items pending a save as new or deleted are never released.
		if (_newItems.Lookup(id).HasValue || _deletedItems.Lookup(id).HasValue)
			return;
		lock (_pinGate)
			if (_pinned.Contains(id))
				return;
		// Only the exact instance is dropped - never a different instance bought later.
		var lookup = _scache.Lookup(id);
		if (lookup.HasValue && ReferenceEquals(lookup.Value, item) && !item.HasChanges())
			_scache.Remove(id);
	}

	private void SetupTypeCache()
	{
		// Register this set as a holder with the type cache.
		_typeCache.AddHolder(this);

		// From synced collection to the working set
		_typeCache.SyncDeleted
				  .Subscribe(doc =>
				  {
					  // A sync deletion removes the item locally and then signals CacheSyncDelete.
					  // ItemDeleted only removes it locally.
					  LocalDelete(doc);
					  NotifyOfSyncDelete(doc);
				  });
		_typeCache.ItemDeleted.Subscribe(doc =>
		{
			// from itself, only local delete
			LocalDelete(doc);
		});
		_typeCache.ItemAdded
				  .Subscribe(doc =>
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
		// A positive depth means the add came from this set's own Insert, Replace or InsertETag.
		// The echo is ignored, so it is neither filtered again nor reported on CacheSync.
		if (_suppressCacheSyncDepth > 0)
			return;
		// Accepted items are inserted and pinned passively, which skips the ambient lease.
		// Rejected items are only announced on CacheSync.
		if (AcceptGlobalAddedItems(doc))
		{
			LocalInsert(doc);
			Claim(doc, passive: true);
		}
		else
			NotifyOfSync(doc);
	}
    public IObservable<object> CacheSync => cacheInsertObservable;
    readonly Subject<T> cacheInsertObservable = new Subject<T>();

    private void NotifyOfSync(T doc) => cacheInsertObservable.OnNext(doc);

    public IObservable<object> CacheSyncDelete => synccachedelete;
    readonly Subject<T> synccachedelete = new Subject<T>();
    
    private void NotifyOfSyncDelete(T doc) => synccachedelete.OnNext(doc);
	
	private void ObserveChanges() => _scache.Connect().WhenAnyPropertyChanged().Throttle(TimeSpan.FromSeconds(5)).Subscribe(b => { });

	public Type DocumentType => typeof(T);

	public ILocator Locator => _loc;
	
	public void Clear ()
	{
		_scache.Clear();
		_deletedItems.Clear();
		_newItems.Clear();
		_deletedKeys.Clear();
		// Pins go with their documents.
		lock (_pinGate)
			_pinned.Clear();
	}

	/// <summary>
	/// Removes cached items that are neither changed nor new
	/// </summary>
	public void ClearUnnecessary()
	{
		// The loop iterates a copy because it removes entries. IsNew != true treats a null IsNew
		// as not new.
		foreach (var obj in _scache.Items.ToList())
			if (!obj.HasChanges() && obj.IsNew != true)
			{
				_scache.Remove(obj);
				Unpin(obj.Id);
			}
	}

	public T Store(T item)
	{
		if (item == null)
			return null;
		// Ids listed in _deletedKeys are refused with null instead of being stored.
		if (_deletedKeys.Contains(item.Id))
			return null;
		var doc = Insert(item);
		Claim(doc);
		return doc;
	}

	public bool Contains(T doc) => _scache.Lookup(doc.Id).HasValue;
	
	public T Item(string id)
	{
		if (id == null)
			return null;
		// On a miss, Pull loads the document from the type cache and claims it if it was not
		// already local.
		var doc = _scache.Lookup(id).Value();
		return doc ?? Pull(id);
	}
	
	public IEnumerable<T> Items() => _scache.Items;
	
	IEnumerable<IDocument> IWorkingSet.Items() => Items();

	public object StoreItem(object item) => item is T t ? Store(t) : null;
	
	public IDocument StoreItemETag(object item) => item is T t ? StoreETag(t) : null;
	
	public T StoreETag(T item)
	{
		var doc = InsertETag(item);
		Claim(doc);
		return doc;
	}
	
	public T StoreNew(T item)
	{
		if (_deletedKeys.Contains(item.Id))
			return null;
		var doc = Insert(item);
		_newItems.AddOrUpdate(doc);
		Claim(doc);
		return item;
	}
	
	public object StoreNewItem(object item) => item is T t ? StoreNew(t) : null;

	private T Insert(T doc)
	{
		// The depth is raised and lowered in try/finally, so it stays balanced even if StoreItem
		// throws.
		_suppressCacheSyncDepth++;
		try
		{
			// Whatever the type cache returns is the instance cached locally and returned, not
			// necessarily the argument.
			var stored = _typeCache.StoreItem(doc);
			return LocalInsert(stored);
		}
		finally
		{
			_suppressCacheSyncDepth--;
		}
	}

	private T Replace(T doc)
	{
		_suppressCacheSyncDepth++;
		try
		{
			var stored = _typeCache.ReplaceItem(doc);
			return LocalInsert(stored);
		}
		finally
		{
			_suppressCacheSyncDepth--;
		}
	}

	private T LocalInsert(T item)
	{
		// Contains compares the item against every cached item. If there is no match, AddOrUpdate
		// replaces any entry under the same Id, so an unequal instance with that Id overwrites the
		// old one.
		if (!_scache.Items.Contains(item))
			_scache.AddOrUpdate(item);
		return item;
	}
	
	private T InsertETag(T doc)
	{
		_suppressCacheSyncDepth++;
		try
		{
			var stored = _typeCache.StoreItemETag(doc);
			AddIfNew(stored);
			return stored;
		}
		finally
		{
			_suppressCacheSyncDepth--;
		}
	}
	
	private void AddIfNew(T doc)
	{
		// The item is added when its Id is missing, or when a different instance sits under it.
		// The same instance is left untouched, so no update change is emitted.
		var optional = _scache.Lookup(doc.Id);
		if (!optional.HasValue)
			_scache.AddOrUpdate(doc);
		else if (!ReferenceEquals(optional.Value, doc))
			_scache.AddOrUpdate(doc);
	}

	public IObservable<IChangeSet<T, string>> Connect() => 
	_scache.Connect();

	public IObservable<IChangeSet<T, string>> CacheConnect() => 
	_typeCache.Connect()
		.Do(PushAdds)
		.DynamicSet();

	public DynamicSet<object> DynamicCacheConnect() => 
	_typeCache.Connect()
		.Do(PushDynamicAdds)
		.DynamicSet()
		.Transform<object>();

	
	public DynamicSet<T1> CacheConnect<T1>() 
	where T1 : class => 
		typeof (T1).IsAssignableFrom(typeof(T))
		? new DynamicSet<T1>(CacheConnect().Transform(t => t as T1))
		: null;
	
	/// <summary>
	/// Delete an item, adding it to the deleted items, which is saved to the database with a
	/// reference against the item
	/// </summary>
	public void Delete (T item)
	{
		// Only items present locally go further. A new item just leaves _newItems and never
		// reaches the server; any other item is queued in _deletedItems for SaveDeletedItems.
		if (LocalDelete(item))
		{
			if (IsNew(item))
				_newItems.Remove(item);
			else
				_deletedItems.AddOrUpdate(item);
			
			_typeCache.Delete(item);
		}
	}
	
	public void Delete(object item)
	{
		if (item is T obj)
			Delete(obj);
	}

	private bool LocalDelete(T item)
	{
		if (Contains(item))
		{
			_scache.Remove(item);
			Unpin(item.Id);
			return true;
		}
		else
			return false;
	}

	public void Remove (T item)
	{
		// All local tracking is dropped without touching the type cache or the server.
		_scache.Remove(item.Id);
		Unpin(item.Id);
		_newItems.Remove(item.Id);
		_deletedItems.Remove(item.Id);
	}

	internal T Pull(T doc)
	{
		// Force the backing cache
		var stored = _typeCache.Find(doc.Id);
		if (stored == null)
			return null;
		var added = LocalInsert(stored);
		Claim(added);
		return added;
	}

	/// <summary>
	/// Inject a document into the working set, but not into the backing cache
	/// </summary>
	internal void Push(T item)
	{
		if (item == null)
			return;
		LocalInsert(item);
	}

	internal T Pull(string id)
	{
		// Force the backing cache
		var stored = _typeCache.Find(id);
		if (stored == null)
			return null;
		// This check runs before LocalInsert; after it, the Id would always be present.
		var fresh = !_scache.Lookup(id).HasValue;
		var added = LocalInsert(stored);
		// Only a newly pulled instance is claimed.
		if (fresh)
			Claim(added);
		return added;
	}

	public IEnumerable<T> NewItems() => _newItems.Items.ToList();
	
	public IEnumerable<T> DeletedItems() => _deletedItems.Items.ToList();

	public IEnumerable<T> ChangedItems() => _scache.Items.Where(HasChanges);
	
	public IEnumerable<T> ChangedItems(IEnumerable<T> docs) => docs.Where(HasChanges);

	public bool HasChanges()
	{
		if (_newItems.Count > 0 || _deletedItems.Count > 0)
			return true;
		return _scache.Items.Any(t => HasChanges(t));
	}
	
	public IEnumerable<DocumentChange> Changes() => ChangedItems().SelectMany(t => Changes(t));
	
	private IEnumerable<DocumentChange> Changes(object t) => Array.Empty<DocumentChange>();

	public virtual bool HasChanges(T item)
	{
		if (item is T t)
			return t.HasChanges() || IsDeleted(t);
		return false;
	}

	protected bool IsDeleted(T item) => item is T t && _deletedItems.Lookup(t.Id).HasValue;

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
	
	internal async Task InternalSaveChanges()
	{
		var nitems = NewItems();
		var citems = ChangedItems();
		var ditems = DeletedItems();
		// New items that are also deleted are not saved as new.
		nitems = nitems.Except(ditems);
		// exclude new and deleted items from the changed items
		citems = citems.Except(nitems).Except(ditems);
		
		// The three stages run in order: new, then changed, then deleted, with a yield before each
		// one.
		await Task.Yield();
		await SaveNewItems(nitems);
		await Task.Yield();
		await SaveChangedItems(citems);
		await Task.Yield();
		await SaveDeletedItems(ditems);
	}

	internal async Task InternalSaveChanges(IEnumerable<T> docs)
	{
		// Limit to only provided items.
		var nitems = NewItems().Intersect(docs);
		var citems = ChangedItems().Intersect(docs);
		var ditems = DeletedItems().Intersect(docs);
		// New items that are also deleted are not saved as new.
		nitems = nitems.Except(ditems);
		// exclude new and deleted items from the changed items
		citems = citems.Except(nitems).Except(ditems);

		await Task.Yield();
		await SaveNewItems(nitems);
		await Task.Yield();
		await SaveChangedItems(citems);
		await Task.Yield();
		await SaveDeletedItems(ditems);
	}
	
	// Saves a document, retrying on conflict, and carries repositories and the etag over
	// from the returned server document.
	public async Task<SaveResult<T>> SaveDoc(T item)
	{
		try
		{
			// The save call is wrapped in SaveConflictRetry.Run, which yields the status code, the
			// server document and a third value.
			var (code, serverTrueDoc, unsaved) = await SaveConflictRetry.Run(item, _loc, async dx =>
			{
				var (sc, saved, rej) = await _saves.SaveDocument(dx);
				return (sc, saved, rej);
			});
			if (serverTrueDoc != null)
				IDocumentEX.TransferRepositories(item, serverTrueDoc);
			if (code is HttpStatusCode.OK or HttpStatusCode.Created)
				DocumentEtag.CopyReturned(item, serverTrueDoc);

			return new SaveResult<T>
			{
				Success = code is HttpStatusCode.OK or HttpStatusCode.Created,
				Item = serverTrueDoc,
				Code = code
			};
		}
		catch (Exception ex)
		{
			await _errors.SendAsync(ex);
		}
		// Any exception is reported, and the caller gets a failure carrying the original item and
		// BadRequest.
		return new SaveResult<T> { Success = false, Item = item, Code = HttpStatusCode.BadRequest };
	}
	
	private async Task SaveDeletedItems (IEnumerable<T> ditems)
	{
		if (!ditems.Any ())
			return;
		foreach (var d in ditems)
		{
			// A failed deletion stays in _deletedItems and is tried again on the next save.
			var saveResult = await DeleteDoc(d);
			if (saveResult.Success)
			{
				DeleteSucessfull(saveResult.Item);
				MarkSaved(saveResult.Item.Id);
			}
		}
	}
	
	public async Task<DeleteResult<T>> DeleteDoc (T item)
	{
		var result = await _saves.DeleteDocument(item);
		return new DeleteResult<T>
		{
			Success = IsDeleted(result.status),
			Item = result.doc, 
			Code = result.status
		};
	}
	
	/// <summary>
	/// NotFound and NoContent count as a successful delete, alongside OK.
	/// </summary>
	private bool IsDeleted (HttpStatusCode code) => code switch
	{
		HttpStatusCode.OK => true,
		HttpStatusCode.NotFound => true, // deleted prior to our request
		HttpStatusCode.NoContent => true,
		_ => false,
	};
	
	private void DeleteSucessfull (T item)
	{
		if (_deletedItems.Lookup(item.Id).HasValue)
			_deletedItems.Remove(item);
	}

	internal bool IsNew(T item) => _newItems.Lookup(item.Id).HasValue;

	internal bool IsModified(T item) => ChangedItems().Contains(item);

	/// <summary>
	/// New takes precedence; an item that is both new and deleted only leaves _newItems.
	/// </summary>
	internal void MarkItemSaved(T item)
	{
		if (IsNew(item))
			_newItems.Remove(item.Id);
		else if (IsDeleted(item))
			_deletedItems.Remove(item.Id);
	}
	
	// Cache a new item saved on the server to the collection.
	internal void NewToStored(T item)
	{
		if (IsNew(item))
		{
			_newItems.Remove(item.Id);
			// Replace writes the server document through the type cache's ReplaceItem and then
			// into _scache.
			Replace(item);
		}
	}
	
	private async Task SaveNewItems (IEnumerable<T> nitems)
	{
		if (!nitems.Any ())
			return;
		foreach (var item in nitems)
		{
			try
			{
				SaveResult<T> saveResult = null;
				saveResult = await SaveDoc(item);
				if (saveResult.Success)
				{
					// Save into working set.
					NewToStored(saveResult.Item);
					MarkSaved(saveResult.Item.Id);
				}
				else if (saveResult.Code == HttpStatusCode.PreconditionFailed)
				{
					// On 412 with a different server document, the local copy is replaced by the
					// server's version, but the item stays in _newItems.
					if (saveResult.Item != null && !ReferenceEquals(saveResult.Item, item))
						Replace(saveResult.Item);
				}
			}
			catch (Exception e)
			{
				await _errors.SendAsync(e);
			}
		}
	}
	
	private async Task SaveChangedItems (IEnumerable<T> citems)
	{
		if (!citems.Any ())
			return;
		foreach (var item in citems)
		{
			SaveResult<T> saveResult = null;
			saveResult = await SaveDoc(item);
			if (saveResult.Success)
			{
				// On success, the replaced instance's changes are accepted. On any other failure,
				// the item keeps its changes and is retried on the next save.
				Replace(saveResult.Item)
					.AcceptChanges();
				continue;
			}

			if (saveResult.Code == HttpStatusCode.PreconditionFailed &&
				saveResult.Item is { } serverItem && !ReferenceEquals (serverItem, item))
				Replace (serverItem);
		}
	}

	/// <summary>
	/// This clears the type cache as well as this set's own caches.
	/// </summary>
	public void ClearCache() { Clear(); _typeCache.Clear(); }

	IDocument IWorkingSet.Item(string id) => Item(id);
	
	public DynamicSet<T1> Connect<T1>() where T1 : class => 
		typeof (T1).IsAssignableFrom(typeof(T))
		? new DynamicSet<T1>(Connect().Transform(t => t as T1))
		: null;

	public void SetLocator(ILocator locator) => _loc = locator;

	private void PushAdds(IChangeSet<T, string> changes)
	{
		// Push inserts locally only; it neither claims the document nor writes through the type
		// cache.
		foreach (var change in changes)
			if (change.Reason == ChangeReason.Add)
				Push(change.Current);
	}

	private void PushDynamicAdds(IChangeSet<T, string> changes)
	{
		foreach (var change in changes)
			if (change.Reason == ChangeReason.Add)
				Push(change.Current);
	}
}
