using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json.Serialization;

namespace Calteto.Repository;

/// <summary>Cross-repository cache-entry lifetime: an entry is evicted only once no open lease holds it.</summary>
public partial interface ICacheLeases
{
	/// <summary>Opens a lease; dispose it to release.</summary>
	CacheLease Open(string owner);
	/// <summary>True while any open lease holds the entry. Deny-by-default: false for null/empty or unknown entries.</summary>
	bool IsHeld(Type documentType, string id);
	/// <summary>
	/// True only while the repository carries a released stamp; any store or new hold clears the
	/// stamp.
	/// </summary>
	bool IsReleased(string repositoryId);
}

public sealed class CacheLeases(IServiceProvider? services) : ICacheLeases
{
	internal ILocator? Locator { get; } = services == null ? null : new ScopedLocator(services);
	private sealed class Entry(Func<object, bool> evict)
	{
		/// <summary>
		/// Leases are compared by reference, so two distinct leases on one entry are counted
		/// separately.
		/// </summary>
		public HashSet<CacheLease> Leases { get; } = new(ReferenceEqualityComparer.Instance);
		public object? Doc { get; set; }
		public Func<object, bool> Evict { get; } = evict;
	}

	private readonly object _gate = new();
	private readonly Dictionary<(Type, string), Entry> _entries = [];
	/// <summary>
	/// Repository ids are compared case-insensitively, so "Repo" and "repo" share a stamp.
	/// </summary>
	private readonly HashSet<string> _leaseManaged = new(StringComparer.OrdinalIgnoreCase);
	private readonly HashSet<string> _released = new(StringComparer.OrdinalIgnoreCase);

	public CacheLease Open(string owner)
		=> new(this, owner);

	public bool IsHeld(Type documentType, string id)
	{
		if (documentType == null || string.IsNullOrEmpty(id)) return false;
		lock (_gate) return _entries.ContainsKey((documentType, id));
	}

	public bool IsReleased(string repositoryId)
	{
		if (string.IsNullOrEmpty(repositoryId)) return false;
		lock (_gate) return _released.Contains(repositoryId);
	}

	internal bool IsStampReleasable(string repositoryId)
	{
		// A repository that has ever been lease-managed stays releasable even after its released
		// stamp is cleared.
		lock (_gate) return _leaseManaged.Contains(repositoryId) || _released.Contains(repositoryId);
	}

	// An edit after a release means the repo is still in use: lose the stamp so a later eviction
	// pass will not discard the edits.
	internal void NoteStore(string repositoryId)
	{
		if (string.IsNullOrEmpty(repositoryId)) return;
		lock (_gate) _released.Remove(repositoryId);
	}

	internal void Hold<T>(CacheLease lease, IRepository repository, T doc)
		where T : class, IDocument
	{
		if (repository == null) return;
		Hold<T>(lease, repository.Locator?.Current?.GetService<ITypeCache<T>>(), repository.Id, doc);
	}

	internal void Hold<T>(CacheLease lease, ITypeCache<T>? cache, string repositoryId, T doc)
		where T : class, IDocument
	{
		var id = doc?.Id;
		if (id == null || id.Length <= 0 || cache == null) return;
		// Only evictable types are held.
		if (!CacheEviction.IsEvictable(typeof(T))) return;

		var key = (typeof(T), id);
		lock (_gate)
		{
			if (!_entries.TryGetValue(key, out var entry))
				_entries[key] = entry = new Entry(held => CacheEviction.TryEvict(cache, (T)held, this));
			entry.Doc = doc;
			entry.Leases.Add(lease);
			if (!string.IsNullOrEmpty(repositoryId))
			{
				_leaseManaged.Add(repositoryId);
				// A new hold on a repository's document means the repository is back in use, so
				// its released stamp is dropped.
				_released.Remove(repositoryId);
			}
			// The key is recorded on the lease so Release can find the entry again; the set makes
			// repeated holds of the same document harmless.
			lease.Keys.Add(key);
		}
	}

	/// <summary>Releases a lease's hold on every entry it still holds; returns the number actually dropped. Idempotent.</summary>
	internal int Release(CacheLease lease)
	{
		var candidates = new List<EvictionCandidate>();
		lock (_gate)
		{
			// Entries that other leases still hold are left in place; only entries whose last
			// lease this was become eviction candidates.
			foreach (var key in lease.Keys)
			{
				if (!_entries.TryGetValue(key, out var entry)) continue;
				entry.Leases.Remove(lease);
				if (entry.Leases.Count > 0) continue;
				_entries.Remove(key);
				var doc = entry.Doc!;
				candidates.Add(new(key.Item1, doc, () => entry.Evict(doc)));
			}
			lease.Keys.Clear();
		}
		// Eviction runs outside the lock, so eviction callbacks that call back into IsHeld cannot
		// deadlock on _gate.
		return Evict(candidates);
	}

	// Releases a repository's cache entries for eviction, unless it has unsaved changes.
	// Returns the number evicted.
	public int ReleaseRepository(IRepository repository)
	{
		// Commands may run against a LeasedRepository wrapper; the stamp work lives on the shared
		// CacheRepository, so reach through the wrapper.
		if ((LeasedRepository.Unwrap(repository) as CacheRepository) is not { } cacheRepo)
			return 0;
		// Returns zero without stamping, so a repository with unsaved changes also keeps its
		// lease-managed state as it was.
		if (cacheRepo.HasChanges()) return 0; // don't drop the cache of an unsaved repository
		// Collect the repository's candidates, then stamp it as released before the eviction pass.
		IReadOnlyList<EvictionCandidate> cands = cacheRepo.ReleaseForEviction(this);
		// The stamp is set after the candidates are collected but before the eviction pass, so
		// TryEvict's IsStampReleasable check passes during that pass.
		if (!string.IsNullOrEmpty(cacheRepo.Id))
		{
			lock (_gate)
				_released.Add(cacheRepo.Id);
		}
		return Evict(cands);
	}

	internal int Evict(IReadOnlyList<EvictionCandidate> candidates)
	{
		var evicted = 0;
		var rootEvicted = new Dictionary<Type, HashSet<string>>();
		// Evict parents (anything that isn't a child) BEFORE children: a child's eviction is guarded by
		// "its parent isn't cached", so the parent must be unbanked by then or the child survives.
		foreach (var c in candidates.OrderBy(c => CacheEviction.IsChildType(c.Type) ? 1 : 0))
		{
			if (TryOne(c))
			{
				evicted++;
				// Record its KeyAsRoot so the sweep below can find children whose parent it was.
				if (CacheEviction.KeyAsRoot(c.Doc) is { Length: > 0 } root)
				{
					if (!rootEvicted.TryGetValue(c.Type, out var set)) rootEvicted[c.Type] = set = new HashSet<string>();
					set.Add(root);
				}
			}
		}
		// The orphan sweep needs a locator to reach the child caches; a registry built without
		// services skips the sweep.
		if (rootEvicted.Count > 0 && Locator is { } loc)
		{
			try
			{
				// Children whose root was just evicted are now unblocked by the parent check. A
				// failure during the sweep is logged and the count so far is kept.
				foreach (var c in CacheEviction.OrphanedChildren(loc, this, rootEvicted))
				{
					if (TryOne(c))
						evicted++;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Cache eviction of children failed: {ex.Message}");
			}
		}
		return evicted;
	}

	// Re-checks the hold right before eviction: a lease may have taken the entry since it was
	// unbanked, and eviction's own hold checks don't consult this registry.
	private bool TryOne(EvictionCandidate candidate)
	{
		// Candidates without a usable Id skip the hold re-check and go straight to TryEvict.
		if (candidate.Doc is IDocument { Id: { Length: > 0 } id } && IsHeld(candidate.Type, id))
			return false;
		try { return candidate.TryEvict(); }
		catch (Exception ex) { Console.WriteLine($"Cache eviction failed: {ex.Message}"); return false; }
	}
}

internal sealed record EvictionCandidate(Type Type, object Doc, Func<bool> TryEvict);

// A scope of cache-entry leases. Eviction passes skip entries any open lease still holds;
// they go only when the lease releases them (or is disposed).
public sealed class CacheLease : IDisposable
{
	/// <summary>
	/// Each key is the document type paired with its id; these are the entries this lease currently
	/// holds.
	/// </summary>
	internal HashSet<(Type, string)> Keys { get; } = [];
	private readonly CacheLeases? _registry;
	/// <summary>
	/// A null registry makes every Hold a no-op and makes ReleaseAll return zero.
	/// </summary>
	internal CacheLease(CacheLeases? registry, string owner) { _registry = registry; Owner = owner; }

	public string Owner { get; }
	internal CacheLeases? Registry => _registry;
	public bool IsDisposed => _disposed == 1;

	// ---- ambient ("in scope") lease ----
	//
	// A lease entered before an operation is in scope while the operation runs (read through Current).
	private static readonly AsyncLocal<CacheLease?> _current = new();

	/// <summary>The lease in scope, or null (deny-by-default — a mutation then holds nothing).</summary>
	public static CacheLease? Current => _current.Value;

	/// <summary>Opens this lease as Current for the caller's scope; dispose it to restore the previous one.</summary>
	public IDisposable Enter()
	{
		var previous = _current.Value;
		_current.Value = this;
		// Disposing the returned scope restores whatever was Current beforehand, so nested Enter
		// calls must be disposed innermost first.
		return new Scope(previous);
	}

	/// <summary>Like Enter, but no-op when a lease is already Current — a caller's tighter lease,
	/// still winning by being innermost, is respected untouched.</summary>
	public IDisposable EnterIfNone() => _current.Value == null ? Enter() : CacheLease.NoScope.Instance;

	private sealed class Scope : IDisposable
	{
		private CacheLease? previous;
		public Scope(CacheLease? previous) => this.previous = previous;
		public void Dispose()
		{
			// One-shot: a double dispose must not restore an already-consumed previous lease.
			if (Interlocked.Exchange(ref _done, 1) == 0)
				CacheLease._current.Value = previous;
		}

		int _done;
	}

	public void Hold<T>(IRepository repository, IEnumerable<T>?docs) where T : class, IDocument
	{
		// Holds are ignored once the lease is disposed, so a disposed lease cannot pin new
		// entries.
		if (_registry == null || IsDisposed || docs == null) return;
		foreach (var doc in docs)
			_registry.Hold<T>(this, repository, doc);
	}
	public void Hold<T>(IRepository repository, T doc) where T : class, IDocument
	{
		if (doc != null)
			Hold<T>(repository, [doc]);
	}

	/// <summary>Holds the freshly stored snapshot against the exact cache that banked it.</summary>
	internal bool HoldStored<T>(ITypeCache<T> cache, string repositoryId, T doc)
		where T : class, IDocument
	{
		if (_registry == null || IsDisposed) return false;
		_registry.Hold(this, cache, repositoryId, doc);
		return true;
	}

	/// <summary>Drops this lease's hold on every entry it still holds; returns the number actually dropped.</summary>
	public int ReleaseAll() => _registry?.Release(this) ?? 0;

	// A disposed lease holds nothing: operations that still hold a lease reference then behave
	// exactly like the null lease rather than keep pinning entries. Idempotent.
	private int _disposed;
	public void Dispose()
	{
		// Only the first Dispose releases; later calls return at once.
		if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
		ReleaseAll();
	}

	/// <summary>Holds nothing; disposes to a no-op.</summary>
	public static CacheLease None { get; } = new(null, "none");

	/// <summary>No-op for EnterIfNone when a lease is already Current; its Dispose restores nothing.</summary>
	private sealed class NoScope : IDisposable
	{
		/// <summary>
		/// A shared instance is enough because its Dispose does nothing.
		/// </summary>
		public static readonly NoScope Instance = new();
		public void Dispose() { }
	}
}
