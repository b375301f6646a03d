/*
 * Wraps a collection as a DynamicData change set, sorts it with comparers pushed through a
 * subject, and binds the result to a read-only collection. ItemSet builds the pipeline lazily, and
 * until then _sorting is null, so Sort, DefaultSort and Resort send nothing. ItemSet applies the
 * default sort right after subscribing. Each comparer that Sort builds puts the primary sorts
 * first and the column sorts in currentSorts after them.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using DynamicData.Binding;
using SortDirection = DynamicData.Binding.SortDirection;
using DynamicData;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;
using System.Threading;

namespace Calteto.Blazor;

public class EditItemsSource<T> : IEditItemsSource, IDisposable
{
    /// <summary>
    /// Default sort state, parsed by SetDefaultSort and used by DefaultSort whenever no column sort
    /// remains.
    /// </summary>
    private string? _defaultSortProperty;
    private SortType _defaultSortType;
    /// <summary>
    /// Sorts that Sort places ahead of every column sort in each comparer it builds.
    /// </summary>
    private NaturalSortExpressionComparer<T>? _primarySort;
    private ComparableSelector? _comparableSelector;
    /// <summary>
    /// Set only when the source is an IList; it gives index-based ordering when no other sort
    /// applies.
    /// </summary>
    private OriginalOrderComparableSelector? _originalOrderSelector;

    public EditItemsSource(object items)
    {
        if (items is IList list)
        {
            _originalOrderSelector = new OriginalOrderComparableSelector(list);
        }
        IObservable<IChangeSet<T>>? set;
        // ObservableCollection also implements IEnumerable<T>, so the observable cases must come
        // first to keep live change tracking. A source that matches none of the cases leaves _set
        // null, and ItemSet then returns null.
        if (items is ObservableCollection<T> observable)
        {
            set = observable.ToObservableChangeSet<T>();
        }
        else if (items is ReadOnlyObservableCollection<T> roobservable)
        {
            set = roobservable.ToObservableChangeSet<T>();
        }
        else if (items is IEnumerable<T> enumerable)
        {
            set = enumerable.AsObservableChangeSet<T>();
        }
        else
        {
            set = null;
        }
        _set = set;
    }

    public void SetDefaultSort(string prop)
    {
        if (prop is not null)
        {
            // For example, "Name:AlphaNumeric" gives property Name with SortType.AlphaNumeric,
            // while "Name" alone gives SortType.Regular. Enum.Parse throws on an unknown type
            // name, and segments after the second are ignored. The direction stays as it was
            // previously set, which is initially Ascending.
            var ap = prop.Split(':');
            _defaultSortProperty = ap[0];
            _defaultSortType = ap.Length > 1 ? (SortType)Enum.Parse(typeof(SortType), ap[1]) : SortType.Regular;
            DefaultSort();
        }
    }

    /// <summary>
    /// Parses like the one-argument overload, but also replaces the stored default direction before
    /// sorting.
    /// </summary>
    public void SetDefaultSort(string prop, ListSortDirection direction)
    {
        if (prop is not null)
        {
            _defaultSortDirection = direction;
            var ap = prop.Split(':');
            _defaultSortProperty = ap[0];
            _defaultSortType = ap.Length > 1 ? (SortType)Enum.Parse(typeof(SortType), ap[1]) : SortType.Regular;
            DefaultSort();
        }
    }

    public void SetDefaultSortDirection(ListSortDirection direction)
    {
        _defaultSortDirection = direction;
        DefaultSort();
    }

    /// <summary>
    /// Only stores the type; it takes effect the next time DefaultSort runs.
    /// </summary>
    public void SetDefaultSortType(SortType type)
    {
        _defaultSortType = type;
    }

    public ComparableSelector? SortSelector { get => _comparableSelector; set => _comparableSelector = value; }

    /// <summary>
    /// Accepts a comparer, a natural-sort comparer or a single expression. Any other argument, null
    /// included, clears the primary sort. The new primary sort is used from the next Sort call on.
    /// </summary>
    public void SetPrimarySort(object comparer)
    {
        if (comparer is SortExpressionComparer<T> sec)
        {
            _primarySort = sec.ToNaturalSort();
        }
        else if (comparer is NaturalSortExpressionComparer<T> sec2)
        {
            _primarySort = sec2;
        }
        else if (comparer is SortExpression<T> se)
        {
            _primarySort = [se];
        }
        else
        {
            _primarySort = null;
        }

    }

    private void Cc_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        var items = e.NewItems;
    }

    /// <summary>
    /// Column sorts keyed by property name. Sort clears them unless add is true, so add builds
    /// multi-column sorts.
    /// </summary>
    private IDictionary<string, SortExpression<T>?> currentSorts = new Dictionary<string, SortExpression<T>?>();
    public IEnumerable<string> CurrentSorts => currentSorts.Keys;

    /// <summary>
    /// With a default property, this goes through Sort with add set to false, replacing all column
    /// sorts. Without one, it sends a null comparer, which gives original order for IList sources.
    /// </summary>
    public void DefaultSort()
    {
        if (_defaultSortProperty != null)
            Sort(_defaultSortProperty, _defaultSortDirection, false, _defaultSortType);
        else
            DoSort(null);
    }

    /// <summary>
    /// Example: Sort("Age", Descending, true, Regular) keeps the existing column sorts and adds Age
    /// descending. Sort("Age", null, false, Regular) clears them and adds nothing, because a null
    /// direction yields no expression, so it falls back to DefaultSort.
    /// </summary>
    public void Sort(string prop, ListSortDirection? direction, bool add, SortType sortType)
    {
        NaturalSortExpressionComparer<T> natsort = [];
        if (!add)
        {
            currentSorts.Clear();
        }
        // Primary sorts go in first, so they take precedence over every column sort.
        LoadPrimarySorts(natsort);
        if (CreateSortExpression(prop, direction, sortType) is SortExpression<T> sortExpression)
        {
            currentSorts.SafeAdd(prop, sortExpression);
        }
        foreach (var se in currentSorts.Values)
        {
            if (se is not null)
                natsort.Add(se);
        }
        // An empty set of column sorts means nothing is selected, so the default sort takes over.
        if (currentSorts.Any())
        {
            _currentSort = natsort;
        }
        else
        {
            DefaultSort();
            return;
        }
        DoSort(_currentSort);
    }

    private Func<T, IComparable?> GetProp(string prop)
    {
        return new Func<T, IComparable?>(t =>
        {
            object? k = t.GetProperty(prop);
            if (k is IComparable c)
            {
                return c;
            }
            return k?.ToString();
        });
    }

    private void LoadPrimarySorts(NaturalSortExpressionComparer<T>? sorter)
    {
        if (_primarySort is not null && sorter is not null)
        {
            foreach (var exp in _primarySort)
                sorter.Add(exp);
        }
    }

    /// <summary>
    /// Null, or a value outside the two named members, gives null.
    /// </summary>
    static internal SortDirection? ToSortDirection(ListSortDirection? dir)
    {
        if (dir is ListSortDirection d)
        {
            switch (d)
            {
                case ListSortDirection.Ascending: return SortDirection.Ascending;
                case ListSortDirection.Descending: return SortDirection.Descending;
            }
        }
        return null;
    }

    /// <summary>
    /// A custom SortSelector is used when set; otherwise the shared DefaultSortSelector builds the
    /// expression. A null direction gives no expression.
    /// </summary>
    private SortExpression<T>? CreateSortExpression(string prop, ListSortDirection? defaultSortDirection, SortType sortType)
    {
        if (ToSortDirection(defaultSortDirection) is SortDirection d)
        {
            return _comparableSelector?.Expression<T>(prop, sortType, d) ?? _defaultSelector.Expression<T>(prop, sortType, d);
        }
        return null;
    }

    /// <summary>
    /// A null comparer with no IList source sends nothing, so the pipeline keeps its previous
    /// order.
    /// </summary>
    private void DoSort(IComparer<T>? sort)
    {
        if (sort is not null)
        {
            _sorting?.OnNext(sort);
        }
        else if (_originalOrderSelector is not null)
        {
            _sorting?.OnNext(_originalOrderSelector.Comparer<T>());
        }
    }

    private static DefaultSortSelector _defaultSelector = new DefaultSortSelector();
    private IObservable<IChangeSet<T>>? _set;
    private Subject<IComparer<T>?>? _sorting;
    private Subject<Unit>? _resorting;
    private ReadOnlyObservableCollection<T>? _itemset;
    private NaturalSortExpressionComparer<T>? _currentSort;
    private ListSortDirection _defaultSortDirection;
    private IDisposable? _subscription;

    /// <summary>
    /// Reorders with the comparer already in place, and does nothing before ItemSet has built the
    /// pipeline.
    /// </summary>
    public void Resort()
    {
        _resorting?.OnNext(Unit.Default);
    }

    /// <summary>
    /// Builds the pipeline on the first call and returns the same collection afterwards. After
    /// Dispose clears _itemset, a later call rebuilds it with fresh subjects.
    /// </summary>
    public ReadOnlyObservableCollection<T>? ItemSet()
    {
        if (_itemset == null && _set is not null)
        {
            var current = SynchronizationContext.Current!;
            _sorting = new Subject<IComparer<T>?>();
            _resorting = new Subject<Unit>();
            _subscription?.Dispose();
            // Sort emits a reset instead of single moves when more than 50 changes arrive at once,
            // and Bind uses 25 as its own reset threshold. _itemset is filled through the out
            // parameter.
            _subscription = _set
                .Sort(_sorting, resort: _resorting, resetThreshold: 50)
                .Bind(out _itemset, 25)
                .Subscribe();
            // Sends the initial comparer now that _sorting exists, since any sort requested
            // earlier was dropped.
            DefaultSort();
        }
        return _itemset;
    }

    public IObservable<IChangeSet>? ChangeSet()
    {
        return _set;
    }

    /// <summary>
    /// Stops the pipeline before disposing the subjects that feed it.
    /// </summary>
    public void Dispose()
    {
        _subscription?.Dispose();
        _sorting?.Dispose();
        _resorting?.Dispose();
        _itemset = null;
    }
}
