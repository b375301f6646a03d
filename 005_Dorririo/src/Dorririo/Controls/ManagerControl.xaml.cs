/*
 * Hosts a sortable list whose items come from any generic collection bound to ItemsSource. When
 * ItemsSource changes, the control wraps it in a DynamicItemsSource<T>. That source turns the
 * collection into a DynamicData change stream, sorts it by a comparer pushed through a subject,
 * and binds the result to a read-only collection that itemsList displays. SortButton elements
 * inside the control raise a sort event; the control tracks the active buttons in SortedButtons
 * and forwards the column and direction to the current source. PrimarySort supplies comparers
 * placed ahead of the column sorts, and DefaultSortProperty orders items when no other sort
 * applies.
 */
using DevExpress.Xpf.Editors;
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Controls
{
    /// <summary>
    /// Interaction logic for ManagerControl.xaml
    /// </summary>
    public partial class ManagerControl : UserControl
    {
        /// <summary>
        /// Buttons whose sort is in effect, keyed by their SortProperty; a plain click empties it
        /// before adding the clicked button, while a Shift click keeps the earlier entries.
        /// </summary>
        public IDictionary<string, SortButton> SortedButtons { get; } = new Dictionary<string, SortButton>();

        public ManagerControl()
        {
            InitializeComponent();
            // Registering on the control itself receives SortEvent from SortButton elements inside
            // it, so no button needs its own handler.
            AddHandler(SortButton.SortEvent, new SortEventHandler(SortButtonRequest));
        }

        #region Header

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(ManagerControl), new PropertyMetadata(null, HeaderChanged));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private static void HeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ManagerControl), new PropertyMetadata(null));

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }
        #endregion

        #region Footer

        public static readonly DependencyProperty FooterProperty =
            DependencyProperty.Register(nameof(Footer), typeof(object), typeof(ManagerControl), new PropertyMetadata(null));

        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        /// <summary>
        /// Handed to each DynamicItemsSource only when it is built, so changing it later affects
        /// the order only after ItemsSource changes again.
        /// </summary>
        public static readonly DependencyProperty DefaultSortPropertyProperty =
            DependencyProperty.Register(nameof(DefaultSortProperty), typeof(string), typeof(ManagerControl), new PropertyMetadata("Timestamp"));

        public string DefaultSortProperty
        {
            get { return (string)GetValue(DefaultSortPropertyProperty); }
            set { SetValue(DefaultSortPropertyProperty, value); }
        }

        public static readonly DependencyProperty FooterTemplateProperty =
            DependencyProperty.Register(nameof(FooterTemplate), typeof(DataTemplate), typeof(ManagerControl), new PropertyMetadata(null));

        public DataTemplate FooterTemplate
        {
            get { return (DataTemplate)GetValue(FooterTemplateProperty); }
            set { SetValue(FooterTemplateProperty, value); }
        }
        #endregion

        #region ItemTemplate

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(ManagerControl), new PropertyMetadata(null));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        #endregion

        #region PrimarySort
        public object PrimarySort
        {
            get => GetValue(PrimarySortProperty);
            set => SetValue(PrimarySortProperty, value);
        }

        public static readonly DependencyProperty PrimarySortProperty =
            DependencyProperty.Register(nameof(PrimarySort), typeof(object), typeof(ManagerControl), new PropertyMetadata(null, PrimarySortChanged));

        private static void PrimarySortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ManagerControl item)
            {
                // Only stores the comparer on the existing source; the new primary order reaches
                // the list on that source's next Sort call. With no source yet, the value is read
                // when ItemsSource is next set.
                item._source?.SetPrimarySort(e.NewValue);
            }
        }
        #endregion

        #region Items

        /// <summary>
        /// Typed as object so a collection of any element type can be bound; the element type is
        /// found at run time in InternalItemsSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(ManagerControl), new PropertyMetadata(null, ItemsSourceChanged));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ManagerControl Items)
            {
                Items.InternalItemsSourceChanged();
            }
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(ManagerControl), new PropertyMetadata(default(object)));

        public event ItemDoubleClickHandler? ItemDoubleClick;
        void RaiseItemDoubleClick(object? item)
        {
            var e = new ItemDoubleClickEventArgs(item);
            ItemDoubleClick?.Invoke(this, e);
        }
        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests at the mouse point relative to this control and raises ItemDoubleClick
            // with the data context of the visual found there, so Item is normally the row's bound
            // object; a hit that is no FrameworkElement yields a null Item.
            var position = e.GetPosition(this);
            var hit = VisualTreeHelper.HitTest(this, position);

            // If a border was hit, use the data context of its child element
            if (hit.VisualHit is Border border && border.Child is FrameworkElement element)
            {
                RaiseItemDoubleClick(element.DataContext);
            }
            else if (hit.VisualHit is FrameworkElement fe)
            {
                RaiseItemDoubleClick(fe.DataContext);
            }
            else
            {
                RaiseItemDoubleClick(default);
            }
        }

        protected virtual void InternalItemsSourceChanged()
        {
            try
            {
                // Going through dynamic lets the runtime binder pick the generic overload and
                // infer T from the collection's actual IEnumerable<T>, e.g. an
                // ObservableCollection<Order> gives T = Order. If no T can be inferred, as for
                // null, the binder throws and the list keeps its previous binding.
                dynamic items = ItemsSource;
                InternalItemsSourceChanged(items, PrimarySort);
            }
            catch (Exception ex)
            {
                var content = ex.ToString();
            }
        }

        /// <summary>
        /// Builds a fresh source for each new collection and points the list binding at its sorted
        /// output.
        /// </summary>
        protected virtual void InternalItemsSourceChanged<T>(IEnumerable<T> items, object? primarysort = null)
        {
            BindingOperations.ClearBinding(itemsList, ItemsControl.ItemsSourceProperty);
            var source = new DynamicItemsSource<T>(items, DefaultSortProperty);
            // The primary sort is set before ItemSet so the first comparer that ItemSet pushes
            // already includes it.
            source.SetPrimarySort(primarysort);
            var itemSet = source.ItemSet();
            var binding = new Binding
            {
                Source = itemSet,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Default
            };
            itemsList.SetBinding(ItemsControl.ItemsSourceProperty, binding);
            // Assigned last, so sort clicks and PrimarySort changes reach the new source only once
            // its output is bound.
            _source = source;
        }
        #endregion

        #region Sorting
        /// <summary>
        /// Source behind the current binding, held through the non-generic interface so sort
        /// requests can be forwarded without knowing T; null until an ItemsSource has been bound.
        /// </summary>
        IDynamicItemsSource? _source;
        protected virtual void SortButtonRequest(object sender, SortEventArgs e)
        {
            if (e.OriginalSource is SortButton button)
            {
                // A plain click starts a new single-column sort: the other buttons lose their
                // direction, the dictionary is emptied, and the source drops its column sorts
                // because add is false. Example: click Name, then Shift-click Date, and items
                // order by primary sorts, then Name, then Date; a plain click on Date afterwards
                // leaves primary sorts, then Date.
                if (!e.Shift)
                {
                    foreach (var item in SortedButtons.Values)
                    {
                        if (item != button)
                        {
                            item.SortDirection = null;
                        }
                    }
                    SortedButtons.Clear();
                }
                SortedButtons.SafeAdd(button.SortProperty, button);
                _source?.Sort(button.SortProperty, button.SortDirection, e.Shift);
            }
            // Marked handled even when the source was not a SortButton, so the event routes no
            // further.
            e.Handled = true;
        }
        #endregion
    }

    #region ItemClickEvent
    public delegate void ItemDoubleClickHandler(object sender, ItemDoubleClickEventArgs e);

    /// <summary>
    /// Carries the data context found under the mouse by the double-click handler; Item is null
    /// when the hit visual was not a FrameworkElement.
    /// </summary>
    public class ItemDoubleClickEventArgs : EventArgs
    {
        private object? _item;
        public ItemDoubleClickEventArgs(object? item)
        {
            _item = item;
        }
        public object? Item => _item;
    }
    #endregion

    #region DynamicsSource
    /// <summary>
    /// Wraps a collection of T as a DynamicData change stream and exposes it as a read-only
    /// collection, updated on the dispatcher and sorted by a comparer rebuilt on each Sort call.
    /// </summary>
    public class DynamicItemsSource<T> : IDynamicItemsSource
    {
        /// <summary>
        /// Column sorts in effect, keyed by property name; cleared by any Sort call whose add is
        /// false.
        /// </summary>
        IDictionary<string, DynamicData.Binding.SortExpression<T>> currentSorts = new Dictionary<string, DynamicData.Binding.SortExpression<T>>();
        IObservable<DynamicData.IChangeSet<T>> set;
        string? _defaultSortProperty;
        /// <summary>
        /// Comparers placed ahead of the column sorts on every Sort call; null when none is set.
        /// </summary>
        NaturalSortExpressionComparer<T>? _primarySort;

        public DynamicItemsSource(object items, string? defaultSortProperty = null)
        {
            _defaultSortProperty = defaultSortProperty;
            try
            {
                // The observable collection types are tested before the general IEnumerable case
                // so their later adds and removes flow through the change set; a plain enumerable
                // becomes a stream of its current contents. If none match, set stays null.
                if (items is ObservableCollection<T> source)
                {
                    set = source.ToObservableChangeSet<T>();
                }
                else if (items is ReadOnlyObservableCollection<T> set2)
                {
                    set = set2.ToObservableChangeSet<T>();
                }
                else if (items is IEnumerable<T> enumerable)
                {
                    set = enumerable.AsObservableChangeSet<T>();
                }
            }
            catch (Exception ex)
            {
                var content = ex.ToString();
            }
        }

        /// <summary>
        /// Accepts three comparer shapes and converts each to a NaturalSortExpressionComparer; any
        /// other value, null included, removes the primary sort.
        /// </summary>
        public void SetPrimarySort(object? comparer)
        {
            if (comparer is DynamicData.Binding.SortExpressionComparer<T> sorter)
            {
                _primarySort = sorter.ToNaturalSort();
            }
            else if (comparer is NaturalSortExpressionComparer<T> slSorter)
            {
                _primarySort = slSorter;
            }
            else if (comparer is DynamicData.Binding.SortExpression<T> sort)
            {
                _primarySort = new() { sort };
            }
            else
            {
                _primarySort = default(NaturalSortExpressionComparer<T>);
            }
        }

        /// <summary>
        /// Rebuilds the whole comparer on each call: primary sorts first, then the stored column
        /// sorts, with the expression for prop stored when direction is set. A null direction adds
        /// nothing for prop, which ItemSet uses to request the base order. An empty result is
        /// replaced by the default sorter, so the pipeline never receives an empty comparer.
        /// </summary>
        public void Sort(string prop, System.ComponentModel.ListSortDirection? direction, bool add)
        {
            var sorter = new NaturalSortExpressionComparer<T>();
            if (!add)
            {
                currentSorts.Clear();
            }
            LoadPrimarySorts(sorter);
            var s = GetNewSort(direction, prop);
            if (s != default(DynamicData.Binding.SortExpression<T>))
            {
                currentSorts.SafeAdd(prop, s);
            }
            foreach (var item in currentSorts.Values)
            {
                if (item != default(DynamicData.Binding.SortExpression<T>))
                {
                    sorter.Add(item);
                }
            }
            if (sorter.Any() != true)
            {
                sorter = GetDefaultSorter(direction, prop);
            }
            // sorting exists only after ItemSet, so earlier calls update the stored column sorts
            // without reordering anything.
            sorting?.OnNext(sorter);
        }

        private void LoadPrimarySorts(NaturalSortExpressionComparer<T>? sorter)
        {
            if (_primarySort != null && sorter != null)
            {
                foreach (var primary in _primarySort)
                {
                    sorter.Add(primary);
                }
            }
        }
        System.Reactive.Subjects.Subject<IComparer<T>>? sorting;
        System.Reactive.Subjects.Subject<System.Reactive.Unit>? resorting;
        ReadOnlyObservableCollection<T>? _itemset;
        /// <summary>
        /// Builds the pipeline on the first call and returns the same collection afterwards, so one
        /// source feeds exactly one bound collection.
        /// </summary>
        public ReadOnlyObservableCollection<T> ItemSet()
        {
            if (_itemset == null)
            {
                this.sorting = new System.Reactive.Subjects.Subject<IComparer<T>>();
                this.resorting = new System.Reactive.Subjects.Subject<System.Reactive.Unit>();
                // DynamicData re-sorts the set whenever a comparer arrives on sorting;
                // ObserveOnDispatcher moves the resulting changes onto the UI thread before they
                // reach the bound collection.
                @set
                    .Sort(sorting, DynamicData.SortOptions.None, resorting)
                    .ObserveOnDispatcher()
                    .Bind(out var bound)
                    .Subscribe();
                this._itemset = bound;
                // A Subject does not replay, so the first comparer must be pushed after Subscribe;
                // this call clears the column sorts and pushes the primary sorts or the default
                // order.
                Sort(string.Empty, null, false);
            }
            return _itemset;
        }

        /// <summary>
        /// Reads prop from each item at compare time; values that are not IComparable are compared
        /// by their text, and a null value compares as an empty string.
        /// </summary>
        static Func<T, IComparable> GetFunc(string prop)
        {
            return new Func<T, IComparable>((t) =>
            {
                var valObj = t.GetProperty(prop);
                if (valObj is IComparable cObj)
                {
                    return cObj;
                }
                else
                {
                    return valObj?.ToString() ?? string.Empty;
                }
            });
        }

        /// <summary>
        /// Null means the column has no direction, which GetNewSort turns into no sort expression
        /// at all.
        /// </summary>
        static DynamicData.Binding.SortDirection? GetSortDirection(ListSortDirection? dir)
        {
            if (dir == ListSortDirection.Ascending)
            {
                return DynamicData.Binding.SortDirection.Ascending;
            }
            else if (dir == ListSortDirection.Descending)
            {
                return DynamicData.Binding.SortDirection.Descending;
            }

            return default(DynamicData.Binding.SortDirection?);
        }

        private DynamicData.Binding.SortExpression<T>? GetNewSort(ListSortDirection? direction, string prop)
        {
            var sortDirection = GetSortDirection(direction);
            if (sortDirection == null)
            {
                return null;
            }
            return new DynamicData.Binding.SortExpression<T>(GetFunc(prop), sortDirection.Value);
        }

        /// <summary>
        /// Orders ascending by the default property when one was given, otherwise by each item's
        /// ToString text.
        /// </summary>
        private NaturalSortExpressionComparer<T> GetDefaultSorter(ListSortDirection? direction, string prop)
        {
            if (_defaultSortProperty != null)
            {
                return NaturalSortExpressionComparer<T>.Ascending(GetFunc(_defaultSortProperty));
            }
            var result = NaturalSortExpressionComparer<T>.Ascending(new Func<T, IComparable>((t) =>
            {
                return t.ToString() ?? string.Empty;
            }));
            return result;
        }
    }
    #endregion
}
