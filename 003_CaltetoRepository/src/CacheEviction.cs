using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Repository;


public static class CacheEviction
{
	// ONE bookkeeping source: a type is evictable iff it has a rule.
	private static readonly Dictionary<Type, Rule> Rules = [];
	private static readonly object Gate = new();

	// Lists every cached doc of the type as an eviction candidate.
	static Func<ILocator, ICacheLeases, IReadOnlyList<EvictionCandidate>> CachedOf<T>() where T : class, IDocument
		=> (loc, leases) =>
		{
			var cache = loc.GetCache<T>();
			// The candidate list is a snapshot taken when the delegate runs; each candidate evicts
			// against the same cache instance.
			return cache.AllItems().Select(d => new EvictionCandidate(typeof(T), d, () => TryEvict(cache, d, leases))).ToList();
		};

	//registers a root type
	public static void RegisterEvictable<T>(Func<T, string?>? keyAsRoot = null) where T : class, IDocument
	{
		var rule = new Rule
		{
			Type = typeof(T),
			KeyAsRoot = keyAsRoot == null ? doc => (doc as IDocument)?.Id : doc => doc is T t ? keyAsRoot(t) : null,
			Cached = CachedOf<T>()
		};
		lock (Gate)
			Rules[typeof(T)] = rule;
	}

	//registers a type which is not a root type, with the relevant root type
	public static void RegisterEvictableChild<TChild, TRoot>(Func<TChild, string> rootKey)
		where TChild : class, IDocument
		where TRoot : class, IDocument
	{
		var rule = new Rule
		{
			Type = typeof(TChild),
			RootType = typeof(TRoot),
			RootKey = doc => doc is TChild t ? rootKey(t) : null,
			// the child stays while its root is still cached
			ParentCached = (doc, loc) => doc is TChild t && RootCached<TRoot>(loc, rootKey(t)),
			Cached = CachedOf<TChild>()
		};
		lock (Gate)
			Rules[typeof(TChild)] = rule;
	}

	// Presence check of a root in its cache, by key.
	static bool RootCached<TRoot>(ILocator loc, string key) where TRoot : class, IDocument
	{
		if (string.IsNullOrEmpty(key)) return false;
		Rule? root;
		lock (Gate)
			Rules.TryGetValue(typeof(TRoot), out root);
		var cache = loc.GetCache<TRoot>();
		// If the root type has no rule, only a lookup by id is possible.
		if (root == null)
			return cache.Find(key) != null;
		var d = cache.Find(key);
		if (d != null && root.KeyAsRoot(d) == key) return true;
		// The key as root may differ from the Id, so when the id lookup misses, every cached root
		// is scanned; this costs linear time in the root cache size.
		return cache.AllItems().Any(r => string.Equals(root.KeyAsRoot(r), key, StringComparison.Ordinal));
	}

	// ---- Evictability ----
	/// <summary>True for any type this registry manages (root or child).</summary>
	public static bool IsEvictable(Type documentType)
	{
		lock (Gate)
			return Rules.ContainsKey(documentType);
	}

	// True when <paramref name="documentType"/> is a child type (that has a RootType/TRoot)
	internal static bool IsChildType(Type documentType)
	{
		lock (Gate)
			return Rules.TryGetValue(documentType, out Rule? rule) && rule.RootType is not null;
	}

	// The key under which a root doc is known to its children — null for child and unknown types.
	internal static string? KeyAsRoot(object doc)
	{
		Rule? rule;
		lock (Gate)
			Rules.TryGetValue(doc.GetType(), out rule);
		// Child types and unregistered types have no key as root, so evicting them never triggers
		// an orphan sweep.
		if (rule == null || rule.RootType is not null)
			return null;
		return rule.KeyAsRoot(doc);
	}

	// The cached children whose root key is among the evicted roots.
	internal static IReadOnlyList<EvictionCandidate> OrphanedChildren(ILocator loc, ICacheLeases leases,
		IReadOnlyDictionary<Type, HashSet<string>> evictedRoots)
	{
		List<Rule> childRules;
		lock (Gate)
			childRules = Rules.Values.Where(r => r.RootType is not null && evictedRoots.ContainsKey(r.RootType)).ToList();
		var results = new List<EvictionCandidate>();
		foreach (var rule in childRules)
		{
			var keys = evictedRoots[rule.RootType!];
			// A child whose root key is null is never treated as orphaned.
			results.AddRange(rule.Cached(loc, leases).Where(c =>
			{
				var pk = rule.RootKey!(c.Doc);
				return pk != null && keys.Contains(pk);
			}));
		}
		return results;
	}

	// Unknown types are deny-by-default: with no rule the doc counts as parent-cached and is kept.
	// A rule without a parent check never blocks eviction.
	private static bool ParentCached(object doc, ILocator? locator)
	{
		Rule? rule;
		lock (Gate)
		{
			if (!Rules.TryGetValue(doc.GetType(), out rule))
				return true; // not evictable => not evictable
		}

		// A root rule has no parent check, so a root never stays cached because of a parent.
		if (rule.ParentCached == null) return false;

		// Without a locator the parent cannot be looked up, so the doc is kept.
		if (locator != null)
			return rule.ParentCached(doc, locator);

		return true;
	}

	// ---- Evicting ----
	public static bool TryEvict<T>(ITypeCache<T> cache, T doc, ICacheLeases leases)
		where T : class, IDocument
	{
		if (cache is null || doc?.Id is not { Length: > 0 } id)
			return false;
		if (!IsEvictable(typeof(T)))
			return false; // deny-by-default: a type that is neither a root, nor a child
		// A doc that is not this cache's live snapshot for its id is not evicted.
		if (!ReferenceEquals(cache.Find(id), doc))
			return false;
		// busy docs stay
		if (!IsIdle(doc))
			return false;
		if (SyncNoticeHold.IsHeld(id))
			return false;
		// Leases: never evict what an open lease holds — its scope may still use the value.
		if (leases.IsHeld(typeof(T), id))
			return false;
		// A repository of the doc that is neither lease-managed nor released keeps it.
		if (leases is CacheLeases current && doc.Repositories?.Any(r => !string.IsNullOrEmpty(r) && !current.IsStampReleasable(r)) == true)
			return false;

		// Every holder is checked before any is released, so a pending or pinned holder blocks
		// eviction with no holder left half-released.
		List<ITypeCacheHolder<T>> covered = [];
		foreach (var h in cache.Holders())
		{
			if (!h.Holds(doc)) continue;
			if (h.HasPending(doc) || h.IsPinned(doc)) return false;
			covered.Add(h);
		}

		// Parent edge: a still-cached parent keeps the doc.
		ILocator? locator = (leases as CacheLeases)?.Locator ?? covered.FirstOrDefault()?.Locator;
		if (ParentCached(doc, locator))
			return false;

		// Holders are released before the final check and are not re-acquired if eviction is then
		// refused.
		foreach (var h in covered)
			h.Release(doc);
		// Coverage verification: a holder that still holds the doc blocks eviction.
		if (covered.Any(h => h.Holds(doc)))
			return false;

		return cache.Evict(doc);
	}

	/// <summary>Unsaved changes, deserializing and mapping count as busy.</summary>
	static bool IsIdle(IDocument doc) => !doc.HasChanges() && !doc.IsDeserializing && !doc.IsMapping;

	/// <summary>
	/// Eviction rule for one document type.
	/// </summary>
	sealed class Rule
	{
		public required Type Type { get; init; }

		public Type? RootType { get; init; }

		/// <summary>Child-only: the key of the root a child doc belongs to.</summary>
		public Func<object, string?>? RootKey { get; init; }

		/// <summary>The key under which a root doc is known to its children (document Id by default).</summary>
		public Func<object, string?> KeyAsRoot { get; init; } = doc => (doc as IDocument)?.Id;
		/// <summary>Child-only: is this child's parent still cached? A cached parent keeps the child.</summary>
		public Func<object, ILocator, bool>? ParentCached { get; init; }

		// The cached docs of this type as eviction candidates.
		public required Func<ILocator, ICacheLeases, IReadOnlyList<EvictionCandidate>> Cached { get; init; }
	}
}
