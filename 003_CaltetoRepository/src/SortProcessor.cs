/*
 * Builds a sorted view of a DynamicData change set whose order can be changed at run time by sort
 * buttons. ApplySort starts the sorted stream with the initial comparer, and after that Sort
 * pushes new comparers through SortObservable. Sort also pushes a resort signal whenever an
 * observed property changes on any item. Sort keeps one shared state: a map from property to
 * direction and a map from property to button. BuildSort turns that state into a chained comparer.
 * A plain click replaces the sort. A shift-click adds to it or updates it. ApplySort must be
 * called before Sort's comparers reach a subscriber.
 */
using DynamicData.Aggregation;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData.Binding;
using System.Reflection;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Repository
{
    public class SortProcessor<T> where T : INotifyPropertyChanged
    {
        private IObservable<IChangeSet<T>> _source;
        private IDisposable propchange;
        private IErrorService _errs;

        public string[] InitialSortProperties { get; set; } = new string[] { };
        public string[] DefaultSortProperties { get; set; } = new string[] { };

        /// <summary>
        /// Holds the property-to-direction pairs BuildSort chains after the initial comparer;
        /// properties whose button direction is null are left out.
        /// </summary>
        Dictionary<string, ListSortDirection?> _sortDescriptions = new Dictionary<string, ListSortDirection?>();
        Dictionary<string, ISortButton> _sortButtons = new Dictionary<string, ISortButton>();

        private Subject<IComparer<T>> _sortObservable = new Subject<IComparer<T>>();
        private Subject<Unit> _resortObservable = new Subject<Unit>();



        public SortProcessor(IObservable<IChangeSet<T>> source, IErrorService errs)
        {
            _errs = errs;
            _source = source;
        }

        public IObservable<IChangeSet<T>> ApplySort()
        {
            // Drops the earlier property watch so repeated calls don't stack subscriptions that
            // each trigger a resort.
            propchange?.Dispose();
            var observe = InitialSortProperties.Concat(DefaultSortProperties).ToArray();

            propchange = _source.WhenAnyPropertyChanged(observe)
                .Subscribe(t => _resortObservable.OnNext(Unit.Default) );
            // Items are first ordered by InitialSortExpression, reordered on each
            // _resortObservable signal, and switch to each comparer pushed through SortObservable.
            return _source.Sort(InitialSortExpression, SortOptions.None, this._resortObservable, this.SortObservable);
        }

        public IObservable<IComparer<T>> SortObservable => this._sortObservable;
        public IObservable<Unit> ResortObservable => this._resortObservable;

        public void Sort(ISortButton button, bool shift, IErrorService errs)
        {
            var sortProperty = button.SortProperty;
            var direction = button.SortDirection;
            // With shift, only this property's old entry is removed, so it is re-added below with
            // its new direction while the other columns stay.
            if (shift)
            {
                if (_sortDescriptions.ContainsKey(sortProperty))
                {
                    _sortDescriptions.Remove(sortProperty);
                }
                if (_sortButtons.ContainsKey(sortProperty))
                    _sortButtons.Remove(sortProperty);
            }
            else
            {
                // Without shift the sort is replaced. Every other tracked button has its direction
                // cleared, so only the clicked button shows a direction. Example: click A,
                // shift-click B, then click C, and only C remains.
                _sortDescriptions.Clear();
                foreach (var bu in _sortButtons.Values)
                {
                    if (bu != button)
                        bu.SortDirection = null;
                }
                _sortButtons.Clear();
            }

            // A null direction keeps the button tracked and its property watched, but adds no sort
            // key for it.
            if (direction != null)
            {
                _sortDescriptions.Add(sortProperty, direction);
            }
            _sortButtons.Add(sortProperty, button);
            _sortObservable.OnNext(this.BuildSort());

            propchange?.Dispose();
            // The watch is rebuilt to include the sort buttons' properties, so editing a sorted
            // column moves the item.
            var observe = InitialSortProperties.Concat(DefaultSortProperties ?? Enumerable.Empty<string>()).Concat(_sortButtons.Keys).ToArray();

            propchange = _source.WhenAnyPropertyChanged(observe)
                .Subscribe(t => this._resortObservable.OnNext(Unit.Default));
            // Forces an immediate reorder with the comparer just pushed, without waiting for a
            // property change.
            _resortObservable.OnNext(Unit.Default);
        }


        public Func<T, IComparable> InitialSort { get; set; }
        public DynamicData.Binding.SortDirection InitialSortDirection { get; set; }
        public NaturalSortExpressionComparer<T> InitialSortExpression
        {
            get
            {
                // Any direction other than Ascending, including a default value that isn't
                // Ascending, gives a descending comparer.
                if (this.InitialSortDirection != DynamicData.Binding.SortDirection.Ascending)
                    return NaturalSortExpressionComparer<T>.Descending(InitialSort);
                else
                    return NaturalSortExpressionComparer<T>.Ascending(InitialSort);
            }
        }
        public Func<T, IComparable> DefaultSort { get; set; }
        public DynamicData.Binding.SortDirection DefaultSortDirection { get; set; }

        public NaturalSortExpressionComparer<T> DefaultSortExpression
        {
            get
            {
                if (this.DefaultSortDirection != DynamicData.Binding.SortDirection.Ascending)
                    return NaturalSortExpressionComparer<T>.Descending(DefaultSort);
                else
                    return NaturalSortExpressionComparer<T>.Ascending(DefaultSort);
            }
        }

        public NaturalSortExpressionComparer<T> BuildSort()
        {
            var comp = this.InitialSortExpression;
            // With no active columns and a DefaultSort set, the default comparer replaces the
            // initial one rather than following it.
            if (_sortDescriptions.Count == 0 && DefaultSort != null)
            {
                comp = this.DefaultSortExpression;
                return comp;
            }

            // Each active column becomes a tie-breaker after the initial comparer, in the
            // dictionary's enumeration order. Example: with initial Name ascending plus Date
            // descending and Amount ascending, items are ordered by Name, then Date descending,
            // then Amount.
            foreach (var item in _sortDescriptions)
            {
                // Property values that are not IComparable become null here.
                Func<T, IComparable> sortFunc = (b) => b.GetProperty(item.Key) as IComparable;
                if (item.Value == ListSortDirection.Ascending)
                {
                    if (comp == null)
                    {
                        comp = NaturalSortExpressionComparer<T>.Ascending(sortFunc);
                    }
                    else
                    {
                        comp = comp.ThenByAscending(sortFunc);
                    }
                }
                else if (item.Value == ListSortDirection.Descending)
                {
                    if (comp == null)
                    {
                        comp = NaturalSortExpressionComparer<T>.Descending(sortFunc);
                    }
                    else
                    {
                        comp = comp.ThenByDescending(sortFunc); 
                    }
                }
            }
            return comp;
        }
    }
}
