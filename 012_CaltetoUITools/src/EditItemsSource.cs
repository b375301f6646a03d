/*
 * Wraps a collection of T in a DynamicData pipeline that filters and sorts it into a read-only
 * observable collection for binding. The constructor turns the input into a change-set stream.
 * ItemSet builds the pipeline once and feeds it from three subjects: the row predicate, the
 * comparer and re-sort requests. Sort, DefaultSort, SetRowFilter and Resort push into those
 * subjects, so calls made before ItemSet only update stored fields; ItemSet then applies the
 * stored filter and the default sort. Each comparer that Sort builds gets the primary sort
 * expressions before the column sorts.
 */
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calteto.Repository;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    public class EditItemsSource<T> : IEditItemsSource
    {
        public EditItemsSource(object items)
        {
            try
            {
                if ( items is IList q )
                {
                    // Any IList input also supplies the original-order comparer that DoSort falls
                    // back to when no sort is active.
                    _originalOrderSelector = new OriginalOrderComparableSelector(q);
                }

                // ObservableCollection and ReadOnlyObservableCollection are checked before the
                // general IEnumerable case because both are also IEnumerable<T>. Only these two
                // branches follow later adds and removes; AsObservableChangeSet emits the items
                // once.
                if (items is ObservableCollection<T> xx)
                {
                    set = xx.ToObservableChangeSet<T>();
                }
                else if (items is ReadOnlyObservableCollection<T> y)
                {
                    set = y.ToObservableChangeSet<T>();
                }
                else if (items is IEnumerable<T> z)
                {
                    set = z.AsObservableChangeSet();
                }


            }
            catch (Exception err) { ErrorCatcher.RaiseError(err); }
        }

        string? _defaultSortProperty = null;
        SortType _defaultSortType;
        Func<T, Boolean> _rowFilter = _ => { return true; };
        NaturalSortExpressionComparer<T>? _primarySort;
        ComparableSelector? _comparableSelector;
        OriginalOrderComparableSelector? _originalOrderSelector;
        /// <summary>
        /// Holds the active column sort expressions, keyed by property name. Sort clears it unless
        /// add is true, which is how several columns combine into one sort.
        /// </summary>
        IDictionary<string, SortExpression<T>?> currentSorts = new Dictionary<string, SortExpression<T>?>();
        IObservable<IChangeSet<T>>? set;
        Subject<IComparer<T>>? _sorting = null;
        Subject<Unit>? _resorting = null;
        /// <summary>
        /// A BehaviorSubject is used so the Filter operator receives the current predicate as soon
        /// as the pipeline subscribes.
        /// </summary>
        BehaviorSubject<Func<T, Boolean>>? _filtering = null;
        ReadOnlyObservableCollection<T>? _itemset = null;
        NaturalSortExpressionComparer<T>? _currentSort;
        ListSortDirection _defaultSortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Static, so one selector is shared by every instance with the same T. It is used whenever
        /// SortSelector is null.
        /// </summary>
        private static DefaultSortSelector _defaultSelector = new DefaultSortSelector();

        public void SetDefaultSort(string prop)
        {
            if (prop != null)
            {
                // The text before ':' is the property name. The optional text after it is a
                // SortType member name, parsed case-sensitively, and an unknown name makes
                // Enum.Parse throw. Without ':' the type is Regular, so "Amount" sorts Amount as
                // Regular.
                string[] props = prop.Split(':');
                _defaultSortProperty = props[0];
                if (props.Length > 1)
                {
                    _defaultSortType = (SortType)Enum.Parse(typeof(SortType), props[1]);
                }
                else
                {
                    _defaultSortType = SortType.Regular;
                }
                DefaultSort();
            }
        }

        public void SetDefaultSort(string prop, ListSortDirection direction)
        {
            if (prop != null)
            {
                // Uses the same parsing as the single-argument overload, with the direction stored
                // first so that DefaultSort below uses it.
                _defaultSortDirection = direction;

                string[] props = prop.Split(':');
                _defaultSortProperty = props[0];
                if (props.Length > 1)
                {
                    _defaultSortType = (SortType)Enum.Parse(typeof(SortType), props[1]);
                }
                else
                {
                    _defaultSortType = SortType.Regular;
                }
                DefaultSort();
            }
        }

        public void SetDefaultSortDirection(ListSortDirection direction)
        {
            _defaultSortDirection = direction;
            DefaultSort();
        }

        public void SetDefaultSortType(SortType type)
        {
            // Unlike the other setters, this does not re-sort; the type takes effect at the next
            // DefaultSort.
            _defaultSortType = type;
        }

        public ComparableSelector? SortSelector { get => _comparableSelector; set => _comparableSelector = value; }
        public void SetPrimarySort(object? comparer)
        {
            // Each of the three accepted forms becomes a NaturalSortExpressionComparer. Any other
            // object, including null, removes the primary sort. The change is used from the next
            // Sort call onward.
            if ( comparer is SortExpressionComparer<T> com )
            {
                _primarySort = com.ToNaturalSort<T>();
            }
            else if ( comparer is NaturalSortExpressionComparer<T> natcom )
            {
                _primarySort = natcom;
            }
            else if ( comparer is SortExpression<T> exp )
            {
                _primarySort =  new NaturalSortExpressionComparer<T>(){ exp };
            }
            else
            {
                _primarySort = null;
            }
        }


        private void Cc_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        public void DefaultSort()
        {
            // With no default property, the list goes back to the original order. If the input was
            // not an IList, no comparer is sent.
            if (_defaultSortProperty != null)
            {
                Sort(_defaultSortProperty, _defaultSortDirection, false, _defaultSortType);
            }
            else
            {
                DoSort(null);
            }
        }

        public void Sort(string prop, ListSortDirection? direction, bool add, SortType sortType)
        {
            // Returns null when direction is null, so the call then adds no expression for prop. A
            // non-null direction is mapped to DynamicData's SortDirection and handed to
            // SortSelector or to the shared default selector.
            SortExpression<T>? GetExpression()
            {
                ListSortDirection? dir = direction;
                SortDirection? getDirection = dir.HasValue ? (dir == ListSortDirection.Ascending ? SortDirection.Ascending
                                                                                                : (SortDirection?)SortDirection.Descending)
                                                           : null;

                if ( getDirection == null )
                {
                    return null;
                }
                else 
                {
                    if(_comparableSelector != null)
                    {
                        return _comparableSelector.Expression<T>(prop, sortType, getDirection.Value);
                    }
                    else
                    {
                        return _defaultSelector.Expression<T>(prop, sortType, getDirection.Value);
                    }
                }
            }

            
            // A new comparer is built on each call. Primary expressions are added to it first,
            // then every stored column expression.
            NaturalSortExpressionComparer<T> sorter = new();
            
            if ( !add )
            {
                currentSorts.Clear();
            }
           
            LoadPrimarySorts(sorter);

            SortExpression<T>? sortExp = GetExpression();

            if ( sortExp != null)
            {
                currentSorts.SafeAdd(prop, sortExp);
            }
                
            foreach (SortExpression<T>? exp in currentSorts.Values)
            {
                if (exp != null)
                {
                    sorter.Add(exp);
                }
            }
           
            // If no column sort remains, for example after a non-additive call with a null
            // direction, the default sort is applied instead and this call sends nothing more.
            if (currentSorts.Any())
            {
                _currentSort = sorter;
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
            return t =>
            {
                object? b = t.GetProperty(prop);
                if ( b is IComparable c )
                {
                    return c;
                }
                else if ( b is null )
                {
                    return null;
                }
                else
                {
                    return b.ToString();
                }
            };
        }

        private void LoadPrimarySorts(NaturalSortExpressionComparer<T>? sorter)
        {
            if ( _primarySort != null && sorter != null)
            {
                foreach (SortExpression<T>? item in _primarySort)
                {
                    sorter.Add(item);
                }
            }
        }

        public void SetRowFilter(Func<object, Boolean>? predicate)
        {
            // The object predicate is wrapped into a Func<T, bool>, and null means keep every row.
            // Before ItemSet the subject is null, so the predicate is only stored and later
            // becomes the BehaviorSubject's first value.
            _rowFilter = predicate == null ? _ => true : item => predicate(item);

            _filtering?.OnNext(_rowFilter);
        }

        private void DoSort(IComparer<T>? sort)
        {
            // Before ItemSet, _sorting is null and the comparer is dropped. ItemSet calls
            // DefaultSort only after creating the subjects, so the initial comparer reaches the
            // pipeline.
            if (sort != null)
            {
                _sorting?.OnNext(sort);
            }
            else if (_originalOrderSelector != null)
            {
                _sorting?.OnNext(_originalOrderSelector.Comparer<T>(DynamicData.Binding.SortDirection.Ascending));
            }
        }

        public void Resort()
        {
            // Asks the Sort operator to reorder the items already present using the current
            // comparer, which is needed when values used in sorting have changed.
            _resorting?.OnNext(Unit.Default);
        }

        public ReadOnlyObservableCollection<T> ItemSet()
        {
            // The pipeline is built once, and later calls return the same collection.
            if (_itemset == null)
            {
                // Captured on the calling thread so that changes reach the bound collection on the
                // thread that first called ItemSet.
                var sc = SynchronizationContext.Current;

                _sorting = new Subject<IComparer<T>>();
                _resorting = new Subject<Unit>();

                _filtering = new BehaviorSubject<Func<T, bool>>(_rowFilter);

                // Filtering runs before sorting. The Sort operator's 50 is its reset threshold:
                // when a batch has more changes than that, it re-sorts the whole list instead of
                // placing each change.
                IObservable<IChangeSet<T>> sorted = set
                    .Filter(_filtering)
                    .Sort(_sorting, SortOptions.None, _resorting, 50);

                // Bind fills _itemset. A batch of more than 25 changes raises a single Reset
                // notification instead of one notification per item. The subscription is what
                // keeps the pipeline running.
                sorted.ObserveOn(sc).Bind(out _itemset, resetThreshold: 25).Subscribe();

                DefaultSort();
            }
            return _itemset;
        }
    }


}
