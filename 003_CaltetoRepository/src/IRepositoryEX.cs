/*
 * Builds live, bindable views over repository and cache contents by chaining DynamicData
 * change-set operators (filter, auto-refresh, transform, sort) and binding the result into an
 * ObservableCollectionExtended. Most paths start from rep.Connect<T>(), rep.CacheConnect<T>() or
 * loc.GetCache<T>().Connect() and end in one of the change-set DocumentSet or SortDocumentSet
 * overloads. Those wrap the bound collection in a DocumentSet that carries the subscription handle
 * and, usually, the source stream as Observable. The Combine and CacheTransform helpers fold
 * several per-type streams into one, returning null when nothing qualifies. A few helpers give
 * one-off lookups or snapshots instead of live views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Calteto.Tools;

namespace Calteto.Repository
{
    public static class IRepositoryEX
    {
        /// <summary>
        /// Use this if global caching is not being used
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rep"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static IEnumerable<T> Query<T>(this IRepository rep, Func<T, bool> query) where T : class, IDocument
        {
            // Where is deferred, so query runs only when the result is enumerated, and again on
            // every enumeration, against whatever Items<T>() yields at that time.
            return rep.Items<T>().Where(t => query(t));
        }

        /// <summary>
        /// Get the cached item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="loc"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static T CacheItem<T>(this ILocator loc, string id) where T : class, IDocument
        {
            return loc.GetCache<T>().Find(id);
        }

        /// <summary>
        /// Untyped lookup for when only the id is known: the document type is worked out from the
        /// id, and dynamic dispatch picks the Find on whatever cache GetCache returns.
        /// </summary>
        public static dynamic CacheItem(this ILocator loc, string id)
        {
            // Null or empty ids short-circuit here, so the type lookup never sees them;
            // CacheItem(loc, id, type) has no such guard.
            if (id == null || id == "")
                return null;

            var type = GenericsService.DocumentTypeFromId(id);
            dynamic cache = loc.GetCache(type);
            return cache.Find(id);
        }

        public static dynamic CacheItem(this ILocator loc, string id, Type doctype)
        {
            dynamic cache = loc.GetCache(doctype);
            return cache.Find(id);
        }

        /// <summary>
        /// Live query whose filter is run again for an item whenever the property chosen by
        /// propertyAccessor changes on it, because AutoRefresh sends a refresh that Filter
        /// re-evaluates; doc is not used, only loc.
        /// </summary>
        public static DocumentSet<T> RefreshQuery<T, TRefresh>(this IDocument doc, Expression<Func<T, TRefresh>> propertyAccessor, Func<T, bool> query, ILocator loc) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh(propertyAccessor).Filter(query).DocumentSet();    
        }

        public static DocumentSet<T> RefreshQuery<T, TRefresh>(this ILocator loc, Expression<Func<T, TRefresh>> propertyAccessor, Func<T, bool> query) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh(propertyAccessor).Filter(query).DocumentSet();
        }

        /// <summary>
        /// Like RefreshQuery, but each passing item is mapped through transform, so the bound
        /// collection holds TVM objects created from the cached T items.
        /// </summary>
        public static DocumentSet<TVM> VMQuery<T, TRefresh, TVM>(this ILocator loc, Expression<Func<T, TRefresh>> refreshOn, Func<T, bool> query, Func<T, TVM> transform) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh(refreshOn).Filter(query).Transform(transform).DocumentSet();
        }

        /// <summary>
        /// The string-typed overloads below differ from the TRefresh ones only in fixing the
        /// watched property to a string.
        /// </summary>
        public static DocumentSet<T> RefreshQuery<T>(this ILocator loc, Expression<Func<T, string>> propertyAccessor, Func<T, bool> query) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh(propertyAccessor).Filter(query).DocumentSet();
        }

        public static DocumentSet<T> RefreshQuery<T>(this IDocument doc, Expression<Func<T, string>> propertyAccessor, Func<T, bool> query, ILocator loc) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh(propertyAccessor).Filter(query).DocumentSet();
        }

        public static DocumentSet<K> VMQuery<T, K>(this ILocator loc, Expression<Func<T, string>> propertyAccessor, Func<T, bool> query, Func<T, K> transform) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh(propertyAccessor).Filter(query).Transform(transform).DocumentSet();
        }

        /// <summary>
        /// The AutoRefresh() call here has no accessor, so a change to any property of an item
        /// re-runs the filter for that item.
        /// </summary>
        public static DocumentSet<T> RefreshQuery<T>(this IDocument doc, Func<T, bool> query, ILocator loc) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh().Filter(query).DocumentSet();
        }

        public static DocumentSet<T> RefreshQuery<T>(this ILocator loc, Func<T, bool> query) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().AutoRefresh().Filter(query).DocumentSet();
        }

        /// <summary>
        /// Without AutoRefresh the filter is checked when an item is added or updated in the cache,
        /// not when an item's properties change in place.
        /// </summary>
        public static DocumentSet<T> CacheQuery<T>(this IDocument doc, Func<T, bool> query, ILocator loc) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().Filter(query).DocumentSet();
        }

        public static DocumentSet<T> CacheQuery<T>(this ILocator loc, Func<T, bool> query) where T : class, IDocument
        {
            return loc.GetCache<T>().Connect().Filter(query).DocumentSet();
        }

        /// <summary>
        /// Get the cache for the object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rep"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static ITypeCache<T> Cache<T>(this IRepository rep, ILocator loc) where T : class, IDocument
        {
            return loc.GetCache<T>();
        }

        public static ITypeCache<T> Cache<T>(this ILocator loc) where T : class, IDocument
        {
            return loc.GetCache<T>();
        }

        /// <summary>
        /// A simple implementation of transform connect for document sets
        /// simply ignoring all changes, this is untracked and for a non
        /// disposable process. Set should have an observable property for shared use.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="K"></typeparam>
        /// <param name="docs"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static ReadOnlyObservableCollection<K> DocumentSet<T, K>(this IDocumentCollection<T> docs, Func<T, K> transform) where T : class, IDocument
        {
            if (docs is ObservableCollection<T> obs)
            {
                var cs = obs.AsObservableChangeSet();
                cs.Transform(transform).Bind(out ReadOnlyObservableCollection<K> oc).Subscribe();
                return oc;
            }
            // Any other IDocumentCollection gets an empty collection that is never filled.
            return new ReadOnlyObservableCollection<K>(new ObservableCollection<K>());
        }

        public static DynamicSet<T> DynamicSet<T>(this IObservable<IChangeSet<T,string>> cs) where T : IDocument
        {
            return new DynamicSet<T>(cs);
        }

        /// <summary>
        /// A non filtered, generic observable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cs"></param>
        /// <param name="comp"></param>
        /// <returns></returns>
        public static DocumentSet<T> SortDocumentSet<T>(this IObservable<IChangeSet<T, string>> cs, IComparer<T> comp)
        {
            var vm = new ObservableCollectionExtended<T>();
            var disp = cs.SortAndBind(vm, comp)
                .Subscribe();

            return new DocumentSet<T>(vm) { Subscription = disp, Observable = new DynamicSet<T>(cs) };
        }

        /// <summary>
        /// A non filtered, generic observable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cs"></param>
        /// <param name="comp"></param>
        /// <returns></returns>
        public static DocumentSet<T> SortDocumentSet<T>(this IObservable<IChangeSet<T, string>> cs, IObservable<IComparer<T>> comp)
        {
            var vm = new ObservableCollectionExtended<T>();
            var disp = cs.SortAndBind(vm, comp)
                .Subscribe();

            return new DocumentSet<T>(vm) { Subscription = disp, Observable = new DynamicSet<T>(cs) };
        }

        /// <summary>
        /// A non filtered, generic observable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cs"></param>
        /// <returns></returns>
        public static DocumentSet<T> DocumentSet<T>(this IObservable<IChangeSet<T, string>> cs)
        {
            var vm = new ObservableCollectionExtended<T>();
            var disp = cs.Bind(vm)
                .Subscribe();

            return new DocumentSet<T>(vm) { Subscription = disp, Observable = new DynamicSet<T>(cs) };
        }

        /// <summary>
        /// A non-filtered generic observable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="K"></typeparam>
        /// <param name="cs"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static DocumentSet<K> DocumentSet<T, K>(this IObservable<IChangeSet<T, string>> cs, Func<T, K> transform)
        {
            var vm = new ObservableCollectionExtended<K>();
            var trans = cs.Transform(transform);
            var disp = trans.Bind(vm).Subscribe();

            return new DocumentSet<K>(vm) { Subscription = disp, Observable = new DynamicSet<K>(trans) };
        }

        /// <summary>
        /// A non-filtered generic observable on the thread
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cs"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static DocumentSet<T> DocumentSet<T>(this IObservable<IChangeSet<T, string>> cs, SynchronizationContext ctx)
        {
            var vm = new ObservableCollectionExtended<T>();
            // ObserveOn comes before Bind, so vm is updated on ctx whichever thread produces the
            // changes.
            var disp = cs.ObserveOn(ctx).Bind(vm)
                .Subscribe();

            // Observable is the raw cs, so anything connecting to it later gets changes on the
            // producing thread, not on ctx.
            return new DocumentSet<T>(vm) { Subscription = disp, Observable = new DynamicSet<T>(cs) };
        }

        /// <summary>
        /// Gets a vm set from the repository
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="K"></typeparam>
        /// <param name="rep"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static DocumentSet<K> DocumentSet<T, K>(this IRepository rep, Func<T, K> transform) where T : class, IDocument
        {
            // Unfiltered, unsorted view of every T from the repository, mapped to K.
            return rep.Connect<T>().Transform(transform).DocumentSet();
        }

        /// <summary>
        /// The sort key is wrapped in an ascending SortExpressionComparer and handed to the
        /// IComparer overload below.
        /// </summary>
        public static DocumentSet<T> DocumentSet<T>(this IRepository rep, Func<T, bool> filter, Func<T, IComparable> sort) where T : class, IDocument
        {
            return rep.DocumentSet(filter, SortExpressionComparer<T>.Ascending(sort));
        }

        public static DocumentSet<T> DocumentSet<T>(this IRepository rep, Func<T, bool> filter, IComparer<T> sort) where T : class, IDocument
        {
            return rep.Connect<T>().Filter(filter).SortDocumentSet(sort);
        }

        /// <summary>
        /// Overload for unkeyed list change sets; Observable stays null, so Connect on the result
        /// falls back to rebuilding a keyed stream from the bound collection.
        /// </summary>
        public static DocumentSet<T> DocumentSet<T>(this IObservable<IChangeSet<T>> source)
        {
            var vm = new ObservableCollectionExtended<T>();
            var disp = source.Bind(vm).Subscribe();

            return new DocumentSet<T>(vm) { Subscription = disp};
        }

        /// <summary>
        /// T must derive from T2, so the cast is an upcast and never fails; it only changes the
        /// element type of the view.
        /// </summary>
        public static DocumentSet<T2> DocumentSet<T, T2>(this IRepository rep, Func<T, bool> filter) where T : class, IDocument, T2
        {
            return rep.Connect<T>().Filter(filter).Transform(t => (T2)t).DocumentSet();
        }

        /// <summary>
        /// Same as DocumentSet(rep, filter) but fed from rep.CacheConnect&lt;T&gt;() instead of
        /// rep.Connect&lt;T&gt;().
        /// </summary>
        public static DocumentSet<T> CacheDocumentSet<T>(this IRepository rep, Func<T, bool> filter) where T : class, IDocument
        {
            return rep.CacheConnect<T>().Filter(filter).DocumentSet();
        }

        /// <summary>
        /// Creates a descending set
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rep"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public static DocumentSet<T> DocumentSetDescending<T>(this IRepository rep, Func<T, IComparable> sort) where T : class, IDocument
        {
            // Resolves to the DocumentSet(rep, IComparer<T>) overload, so the result is unfiltered
            // and sorted from highest key to lowest.
            return DocumentSet(rep, SortExpressionComparer<T>.Descending(sort));
        }

        public static DocumentSet<T> DocumentSet<T>(this IRepository rep) where T : class, IDocument
        {
            return rep.Connect<T>().DocumentSet();
        }

        public static DocumentSet<T> DocumentSet<T>(this IRepository rep, Func<T, bool> filter) where T : class, IDocument
        {
            return rep.Connect<T>().Filter(filter).DocumentSet();
        }

        public static DocumentSet<K> DocumentSet<T, K>(this IRepository rep, Func<T, bool> filter, Func<T, K> transform) where T : class, IDocument
        {
            return rep.Connect<T>().Filter(filter).DocumentSet(transform);
        }

        /// <summary>
        /// Sorts the document set by the comparer
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rep"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static DocumentSet<T> SortBy<T>(this DocumentSet<T> rep, IComparer<T> comparer) where T : class, IDocument
        {
            return rep.Connect().SortDocumentSet(comparer);
        }

        public static DynamicSet<T> Connect<T>(this DocumentSet<T> dset) where T : IHaveId
        {
            // With no stored stream, the bound collection is turned into a keyed change set using
            // each item's Id as key, so every item needs an Id and duplicate Ids share one key.
            if(dset.Observable == null)
            {
                return new DynamicSet<T>(((ReadOnlyObservableCollection<T>)dset).ToObservableChangeSet(d => d.Id));
            }

            return dset.Observable;
        }

        /// <summary>
        /// Generic sort, doesnt require any conversion
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rep"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public static DocumentSet<T> DocumentSet<T>(this IRepository rep, IComparer<T> sort) where T : class, IDocument
        {
            return rep.Connect<T>().SortDocumentSet(sort);
        }

        /// <summary>
        /// Ascending shortcut: the key selector becomes a SortExpressionComparer and goes to the
        /// IComparer overload.
        /// </summary>
        public static DocumentSet<T> DocumentSet<T>(this IRepository rep, Func<T, IComparable> sort) where T : class, IDocument
        {
            return rep.DocumentSet(SortExpressionComparer<T>.Ascending(sort));
        }

        public static DocumentSet<T> CacheDocumentSet<T>(this IRepository rep, Func<T, bool> filter, Func<T, IComparable> sort, ListSortDirection direction = ListSortDirection.Ascending) where T : class, IDocument
        {
            // Only Ascending gives ascending order; any other direction value falls through to the
            // descending branch.
            if (direction == ListSortDirection.Ascending)
                return rep.CacheConnect<T>().Filter(filter).SortDocumentSet(SortExpressionComparer<T>.Ascending(sort));

            return rep.CacheConnect<T>().Filter(filter).SortDocumentSet(SortExpressionComparer<T>.Descending(sort));
        }

        public static DocumentSet<T> CacheDocumentSet<T>(this IRepository rep, Func<T, bool> filter, IComparer<T> sort) where T : class, IDocument
        {
            return rep.CacheConnect<T>().Filter(filter).SortDocumentSet(sort);
        }

        /// <summary>
        /// Returns null when the located cache is null or not an ITypeCache; otherwise
        /// TransformConnect&lt;T&gt; on the non-generic cache supplies the stream.
        /// </summary>
        public static DynamicSet<T> CacheConnect<T>(this IDocument doc, Type type, ILocator loc) where T : class
        {
            var cache = doc.GetCache(type, loc) as ITypeCache;

            if (cache is not null)
                return cache.TransformConnect<T>();

            return null;
        }

        /// <summary>
        /// The cache comes from the view model's own Locator, so no locator argument is needed.
        /// </summary>
        public static DynamicSet<T> CacheConnect<T>(this IDocumentVM doc, Func<T, bool> filter) where T : class, IDocument
        {
            return doc.Locator.GetCache<T>().Connect().Filter(filter);
        }

        /// <summary>
        /// Returns null when no cache is found for T, so callers must check the result.
        /// </summary>
        public static DynamicSet<T> CacheConnect<T>(this IDocument doc, ILocator loc) where T : class, IDocument
        {
            var cache = doc.GetCache<T>(loc);

            if (cache is not null)
                return cache.Connect();

            return null;
        }

        /// <summary>
        /// Only the types that can be assigned to T are connected; the rest are skipped. Example:
        /// three such types give ((a Combine b) Combine c); one gives that stream unchanged; none
        /// gives null.
        /// </summary>
        public static DynamicSet<T> CacheCombinedSet<T>(this IDocument doc, ILocator loc, params Type[] types) where T : class, IDocument
        {
            var list = new List<DynamicSet<T>>();

            foreach (var t in types)
            {
                if (typeof(T).IsAssignableFrom(t))
                {
                    var cache = doc.CacheConnect<T>(t, loc);

                    if (cache is not null)
                        list.Add(cache);
                }
            }

            if (list.Count == 1)
                return list[0];
            else if (list.Count > 1)
            {
                var first = list[0];
                for(int i = 1; i < list.Count; i++)
                    first = first.Combine(list[i]);

                return first;
            }

            return null;
        }
    /// <summary>
    /// Same fold as CacheCombinedSet, but over ready cache objects: each cache whose CacheType can
    /// be assigned to T adds its TransformConnect&lt;T&gt; stream. An empty or unmatched caches
    /// array gives null.
    /// </summary>
    public static DynamicSet<T> CacheTransform<T>(this IDocument doc, params ITypeCache[] caches) where T : class, IDocument
    {
            var list = new List<DynamicSet<T>>();

            foreach (var cache in caches)
            {
                if (typeof(T).IsAssignableFrom(cache.CacheType))
                {
                    var conn = cache.TransformConnect<T>();

                    if (conn is not null)
                        list.Add(conn);
                }
            }

            if (list.Count == 1)
                return list[0];
            else if (list.Count > 1)
            {
                var first = list[0];
                for (int i = 1; i < list.Count; i++)
                    first = first.Combine(list[i]);

                return first;
            }

            return null;
        }

        /// <summary>
        /// Identical to the IDocument overload; the locator is not used, it only lets the call
        /// start from a locator.
        /// </summary>
        public static DynamicSet<T> CacheTransform<T>(this ILocator doc, params ITypeCache[] caches) where T : class, IDocument
        {
            var list = new List<DynamicSet<T>>();

            foreach (var cache in caches)
            {
                if (typeof(T).IsAssignableFrom(cache.CacheType))
                {
                    var conn = cache.TransformConnect<T>();

                    if (conn is not null)
                        list.Add(conn);
                }
            }

            if (list.Count == 1)
                return list[0];
            else if (list.Count > 1)
            {
                var first = list[0];
                for (int i = 1; i < list.Count; i++)
                    first = first.Combine(list[i]);

                return first;
            }

            return null;
        }

    /// <summary>
    /// The transform is only possible when T can be assigned to T2, for example T2 being an
    /// interface T implements; otherwise the result is null instead of an exception.
    /// </summary>
    public static DynamicSet<T2> TransformConnect<T,T2>(this ITypeCache<T> cache) where T : class, IDocument where T2 : class
        {
            if (typeof(T2).IsAssignableFrom(typeof(T)))
                return cache.Connect().Transform<T2>();

            return null;
        }

        /// <summary>
        /// GetCache&lt;T&gt; may return null, and its result is passed on here without a check.
        /// </summary>
        public static DynamicSet<T2> CacheTransformConnect<T,T2>(this IDocument doc, ILocator loc) where T: class, IDocument where T2 : class
        {
            var cache = doc.GetCache<T>(loc);

            return cache.TransformConnect<T, T2>();
        }

        /// <summary>
        /// Left fold of the list with DynamicSet.Combine: one element comes back as is, an empty
        /// list gives null. Count() and ElementAt walk the sequence on each call, so a lazily built
        /// sequence is evaluated many times and must yield the same items every time.
        /// </summary>
        public static DynamicSet<T> Combine<T>(this IEnumerable<DynamicSet<T>> list)
        {
            if (list.Count() == 1)
                return list.ElementAt(0);
            else if (list.Count() > 1)
            {
                var first = list.ElementAt(0);
                for (int i = 1; i < list.Count(); i++)
                    first = first.Combine(list.ElementAt(i));

                return first;
            }

            return null;
        }
        /// <summary>
        /// With no extra sets the first one is returned unchanged; otherwise each one is combined
        /// in order onto the running result.
        /// </summary>
        public static DynamicSet<T> Combine<T>(this DynamicSet<T> first, params DynamicSet<T>[] list)
        {
            var current = first;

            foreach (var item in list)
                current = current.Combine(item);

            return current;
        }

        public static DynamicSet<T> NotNull<T>(this DynamicSet<T> dset)
        {
            // The null filter drops null items; the identity Transform then wraps the filtered
            // stream back into the change-set form that DynamicSet takes.
            return new DynamicSet<T>(dset.Filter(item => item != null).Transform<T>(t => t));
        }

        /// <summary>
        /// The sets' Observable streams are combined, not their bound collections, and the result
        /// is bound into a new DocumentSet, so it keeps following every source.
        /// </summary>
        public static DocumentSet<T> Combine<T>(this DocumentSet<T> first, params DocumentSet<T>[] list)
        {
            var current = first.Observable;

            foreach (var item in list)
                current = current.Combine(item.Observable);

            return current.DocumentSet();
        }

        /// <summary>
        /// Repository streams are merged with DynamicData's Or, so an item in any source is in the
        /// result and a key present in several sources appears once. Types for which
        /// Connect&lt;T&gt;(t) gives null are skipped; if none remain the result is null.
        /// </summary>
        public static IObservable<IChangeSet<T,string>> CombinedSet<T>(this IRepository rep, params Type[] types) where T : class, IDocument
        {
            var list = new List<IObservable<IChangeSet<T, string>>>();

            foreach (var t in types)
            {
                var trans = rep.Connect<T>(t);

                if(trans is not null)
                    list.Add(trans);
            }

            if (list.Count == 1)
                return list[0];
            else if (list.Count > 1)
            {
                var first = list[0];
                for (int i = 1; i < list.Count; i++)
                    first = first.Or(list[i]);

                return first;
            }

            return null;
        }

        public static DocumentSet<T> CacheDocumentSet<T>(this IRepository rep) where T : class, IDocument
        {
            return rep.CacheConnect<T>().DocumentSet();
        }

        /// <summary>
        /// Cache-fed counterpart of DocumentSet(rep, transform): every cached T mapped to K,
        /// unfiltered and unsorted.
        /// </summary>
        public static DocumentSet<K> CacheDocumentSet<T, K>(this IRepository rep, Func<T, K> transform) where T : class, IDocument
        {
            return rep.CacheConnect<T>().Transform(transform).DocumentSet();
        }

        public static DocumentSet<T2> CacheDocumentSet<T, T2>(this IRepository rep, Func<T, bool> filter) where T : class, IDocument, T2
        {
            return rep.CacheConnect<T>().Filter(filter).Transform(t => (T2)t).DocumentSet();
        }

        /// <summary>
        /// Returns the filtered, upcast stream without binding it, so the caller chooses how and
        /// where to subscribe.
        /// </summary>
        public static IObservable<IChangeSet<T2, string>> CacheObservableSet<T, T2>(this IRepository rep, Func<T, bool> filter) where T : class, IDocument, T2
        {
            return rep.CacheConnect<T>().Filter(filter).Transform(t => (T2)t);
        }

        public static IObservable<IChangeSet<T2, string>> CacheObservableSet<T, T2>(this ITypeCache<T> rep, Func<T, bool> filter) where T : class, IDocument, T2
        {
            return rep.Connect().Filter(filter).Transform(t => (T2)t);
        }

        /// <summary>
        /// GetCache&lt;T&gt;(loc) is used without a null check, unlike CacheConnect&lt;T&gt;(doc,
        /// loc).
        /// </summary>
        public static IObservable<IChangeSet<T2, string>> CacheObservableSet<T, T2>(this IDocument rep, Func<T, bool> filter, ILocator loc) where T : class, IDocument, T2
        {
            return rep.GetCache<T>(loc).Connect().Filter(filter).Transform(t => (T2)t);
        }

        /// <summary>
        /// Binds the stream built by the IDocument CacheObservableSet overload into a DocumentSet.
        /// </summary>
        public static DocumentSet<T2> CacheDocumentSet<T, T2>(this IDocument rep, Func<T, bool> filter, ILocator loc) where T : class, IDocument, T2
        {
            return rep.CacheObservableSet<T,T2>(filter, loc).DocumentSet();
        }

        /// <summary>
        /// Snapshot only: flattens the items the cache holds at enumeration time and does not
        /// follow later changes.
        /// </summary>
        public static IEnumerable<K> SelectMany<T, K>(this ITypeCache<T> cache, Func<T, IEnumerable<K>> selector) where T : class, IDocument
        {
            return cache.AllItems().SelectMany(selector);
        }

        /// <summary>
        /// Repository-fed counterpart of the CacheObservableSet overloads: filtered, upcast to T2
        /// and left unbound.
        /// </summary>
        public static IObservable<IChangeSet<T2, string>> ObservableSet<T, T2>(this IRepository rep, Func<T, bool> filter) where T : class, IDocument, T2
        {
            return rep.Connect<T>().Filter(filter).Transform(t => (T2)t);
        }
    }


}
