/*
 * Sorts the items of ItemsSource into columns by each item's Category and keeps that sorting
 * current as items, columns and categories change. Each category maps to one ObservableCollection
 * in _columnItems, and that collection becomes the ItemsSource of every SchedulerColumn with that
 * category. Change notifications from ItemsSource and Columns go through two
 * CollectionChangedManager instances, whose callbacks are wired in OnApplyTemplate. A watcher on
 * each item's Category moves the item when its category changes. Class handlers, registered once
 * in the static constructor, turn clicks and double-clicks on items into SelectedItem and
 * ItemDoubleClicked; selection is kept both as SelectedItem and as its container.
 */
using Cards.Documents;
using Cards.Documents.Tools;
using Cards.Micro;
using DorriRio.Tools;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Calteto.UI.Tools.BaseControls;
using ScrollViewer = System.Windows.Controls.ScrollViewer;


namespace DorriRio.Controls;

/// <summary>
/// Child elements declared in XAML go into Columns.
/// </summary>
[ContentProperty(nameof(Columns))]
public class Scheduler : LocatorControl
{
    public Scheduler()
    {
        // Watches each placed item's Category; its callback is assigned in InitManagers.
        _categorywatcher = new PropertyChangedWatcher(nameof(ISchedulerItem.Category));
        _columns = new SchedulerColumnCollection();
        // Column additions and removals are forwarded to _columnsManager, whose callbacks add or
        // drop that column's category collection.
        _columns.WeakCollectionChanged((sender, e) => _columnsManager.ItemsChanged(sender, e));
        _columnItems = new Dictionary<object, ObservableCollection<object>>();
        Loaded += Scheduler_Loaded;
    }

    /// <summary>
    /// Columns are set up before items are refilled, so each item finds its category collection;
    /// without that, FillItem drops items unless AutoGenerateColumns creates a column for them.
    /// </summary>
    private void Scheduler_Loaded(object sender, RoutedEventArgs e)
    {
        InitColumns();
        RefreshItems();
        RefreshSelectedItem();
    }

    void RefreshSelectedItem()
    {
        // Clearing SelectedItem runs SelectedItemChanged, which deselects the current container.
        SelectedItem = null;
        SelectedItemContainer = null;
    }

    CollectionChangedManager _itemsManager = new CollectionChangedManager();
    CollectionChangedManager _columnsManager = new CollectionChangedManager();

    /// <summary>
    /// Called from OnApplyTemplate, so the managers' callbacks exist only once the template is
    /// applied.
    /// </summary>
    private void InitManagers()
    {
        _itemsManager.AddItem = FillItem;
        _itemsManager.RemoveItem = RemoveItem;
        _itemsManager.Reset = RemoveAllItems;
        _columnsManager.AddItem = AddColumnData;
        _columnsManager.RemoveItem = RemoveColumnData;
        _columnsManager.Reset = RemoveAllColumnData;
        _categorywatcher.PropertyChanged = UpdateItemColumn;
    }

    public object SelectedItem
    {
        get { return GetValue(SelectedItemProperty); }
        set { SetValue(SelectedItemProperty, value); }
    }

    /// <summary>
    /// The setter does not store the value; it routes through SelectedItem, and SelectedItemChanged
    /// then sets the backing field.
    /// </summary>
    public SchedulerItem SelectedItemContainer
    {
        get { return _selectedItemContainer; }
        set { SelectedContainerChanged(value); }
    }

    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(Scheduler),
            new PropertyMetadata(null, SelectedItemChanged));

    private static void SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as Scheduler)?.SelectedItemChanged(e.NewValue);
    }

    /// <summary>
    /// Matches by reference on DataContext across all columns; yields null when no container for
    /// the item exists.
    /// </summary>
    SchedulerItem GetItemContainer(ISchedulerItem si) =>
        Columns.SelectMany(col => col.Children<SchedulerItem>())
            .Where(c => c.DataContext == si).FirstOrDefault();

    /// <summary>
    /// Only containers whose DataContext is an ISchedulerItem change the selection, and an equal
    /// value is not set again.
    /// </summary>
    internal void SelectedContainerChanged(SchedulerItem eSi)
    {
        if (eSi?.DataContext is ISchedulerItem si)
            if (SelectedItem != si)
                SelectedItem = si;
    }

    /// <summary>
    /// The old container is deselected first; if no container is found for the new item, the field
    /// becomes null while SelectedItem keeps the item.
    /// </summary>
    internal void SelectedItemChanged(object newItem)
    {
        if (_selectedItemContainer != null)
            _selectedItemContainer.IsSelected = false;
        if (newItem is ISchedulerItem si)
        {
            var cont = GetItemContainer(si);
            if (cont != null)
                cont.IsSelected = true;
            _selectedItemContainer = cont;
        }
        else _selectedItemContainer = null;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        InitManagers();
    }

    private void InitColumns()
    {
        try
        {
            foreach (SchedulerColumn col in _columns)
                AddColumnData(col);
        }
        catch { }
    }

    /// <summary>
    /// The snapshot from ToList allows entries to be removed from the dictionary inside the loop.
    /// </summary>
    private void RemoveAllColumnData()
    {
        foreach (var ic in _columnItems.ToList())
        {
            UnWatch(ic.Value);
            _columnItems.Remove(ic.Key);
        }
    }

    private void UnWatch(IEnumerable items)
    {
        foreach (var item in items)
            _categorywatcher.UnWatch(item);
    }

    /// <summary>
    /// These class handlers run for every SchedulerItem and SchedulerColumn instance; each handler
    /// then looks up the Scheduler that owns the sender.
    /// </summary>
    private static void RegisterSchedulerItemsEvents()
    {
        EventManager.RegisterClassHandler(typeof(SchedulerItem),
            SchedulerItem.DoubleTapEvent, new RoutedEventHandler(HandleDoubleTap));

        EventManager.RegisterClassHandler(typeof(SchedulerItem),
            SchedulerItem.SelectedEvent, new RoutedEventHandler(HandleItemSelected));

        EventManager.RegisterClassHandler(typeof(SchedulerColumn),
            SchedulerColumn.CategoryChangeEvent, new CategoryChangeEventHandler(HandleCategoryChanged));

    }

    private static void HandleCategoryChanged(object sender, CategoryChangedEventArgs args)
    {
        if (sender is SchedulerColumn sc)
            ColumnCategoryChanged(sc, args.OldCategory, args.NewCategory);
    }

    /// <summary>
    /// The old category's collection is dropped only if no other column still uses it;
    /// AddColumnData then binds the column to the collection for its new category.
    /// </summary>
    private static void ColumnCategoryChanged(SchedulerColumn sc, object oldCategory, object newCategory)
    {
        Scheduler sch = SchedulerEX.Scheduler(sc);
        if (oldCategory != null)
            sch?.TryRemoveColumnDataCategory(oldCategory);
        sch?.AddColumnData(sc);
    }

    /// <summary>
    /// Goes through SelectedItemContainer, which turns into a SelectedItem change.
    /// </summary>
    static void HandleItemSelected(object sender, RoutedEventArgs e)
    {
        if (sender is SchedulerItem si)
            SchedulerEX.Scheduler(si).SelectedItemContainer = si;
    }

    /// <summary>
    /// The event carries the container's Content, and only when that content is an ISchedulerItem.
    /// </summary>
    static void HandleDoubleTap(object sender, RoutedEventArgs e)
    {
        if (sender is SchedulerItem si)
            if (si.Content is ISchedulerItem sichild)
                si.FindAncestor<Scheduler>()?.ItemDoubleClicked?.Invoke(sichild);

    }

    /// <summary>
    /// The preview stage runs before item handlers; a press that does not land inside any
    /// SchedulerItem clears the selection.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
        var a = e.OriginalSource as DependencyObject;
        if (a != null)
            if (a.FindAncestor<SchedulerItem>() == null)
                SelectedItem = null;
    }
    public event Action<ISchedulerItem>? ItemDoubleClicked;

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
        base.OnMouseDoubleClick(e);
    }

    /// <summary>
    /// Columns without a Category are ignored. Two columns with the same category share one
    /// collection, so both show the same items. When FillItem is creating this column itself,
    /// _autoFillingItems skips rescanning ItemsSource from inside FillItem.
    /// </summary>
    private void AddColumnData(object item)
    {
        if (item is SchedulerColumn col && col.Category != null)
        {
            var tval = col.Category;
            // The column's Background follows the scheduler's Background.
            col.SetBinding(BackgroundProperty, new Binding(nameof(Background)) { Source = this });
            col.CardTemplate = CardTemplate;
            col.HeaderTemplate = HeaderTemplate;
            if (_columnItems.ContainsKey(tval))
                col.ItemsSource = _columnItems[tval];
            else
            {
                var a = new ObservableCollection<object>();
                col.ItemsSource = a;
                _columnItems.Add(tval, a);
            }
            if (!_autoFillingItems)
                FillItems(tval);
        }
    }

    private void RemoveColumnData(object item)
    {
        if (item is SchedulerColumn col && col.Category != null)
        {
            var category = col.Category;
            TryRemoveColumnDataCategory(category);
        }
    }

    /// <summary>
    /// The collection stays while any remaining column has an equal category, compared with
    /// object.Equals.
    /// </summary>
    private void TryRemoveColumnDataCategory(object category)
    {
        if (category == null) return;
        if (_columns.Any(c => object.Equals(c.Category, category))) return;
        if (_columnItems.ContainsKey(category))
        {
            var c = _columnItems[category];
            UnWatch(c);
            _columnItems.Remove(category);
        }
    }

    /// <summary>
    /// Scans the whole ItemsSource for items whose category equals this one.
    /// </summary>
    private void FillItems(object category)
    {
        if (ItemsSource == null) return;
        foreach (var it in ItemsSource.OfType<ISchedulerItem>().Where(it => object.Equals(it.Category, category)))
            FillItem(it);
    }

    public DataTemplate CardTemplate
    {
        get { return (DataTemplate)GetValue(CardTemplateProperty); }
        set { SetValue(CardTemplateProperty, value); }
    }

    public static readonly DependencyProperty CardTemplateProperty =
        DependencyProperty.Register(nameof(CardTemplate), typeof(DataTemplate), typeof(Scheduler),
            new PropertyMetadata(null, CardTemplateChanged));

    private static void CardTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as Scheduler)?.UpdateCardTemplate();
    }

    private void UpdateCardTemplate()
    {
        foreach (SchedulerColumn col in _columns)
            col.CardTemplate = CardTemplate;
    }

    /// <summary>
    /// If no collection exists for the category and AutoGenerateColumns is true, a column is
    /// created; adding it to _columns reaches AddColumnData through _columnsManager, which creates
    /// the collection. The item is then added only once and watched. A null Category makes the
    /// dictionary lookup throw ArgumentNullException, which is passed to Locator.SendError.
    /// </summary>
    private void FillItem(ISchedulerItem item)
    {
        try
        {
            lock (autofilllock)
                if (!_columnItems.ContainsKey(item.Category) && AutoGenerateColumns)
                {
                    _autoFillingItems = true;
                    var col = new SchedulerColumn() { Header = item.Category, Category = item.Category };
                    _columns.Add(col);
                    _autoFillingItems = false;
                }
            if (_columnItems.ContainsKey(item.Category))
            {
                var col = _columnItems[item.Category];
                if (!col.Contains(item))
                {
                    col.Add(item);
                    _categorywatcher.Watch(item);
                }
            }
        }
        catch (Exception ex) { Locator.SendError(ex); }
    }

    private void UpdateItemColumn(object item)
    {
        if (item is ISchedulerItem si)
            UpdateItemColumn(si);
    }

    /// <summary>
    /// Remove then refill: when an item moves from "A" to "B", the watcher fires after Category is
    /// already "B", so RemoveItem must find it in "A" before FillItem puts it in "B".
    /// </summary>
    private void UpdateItemColumn(ISchedulerItem item)
    {
        RemoveItem(item);
        FillItem(item);
    }

    private void FillItem(object item)
    {
        if (item is ISchedulerItem)
            FillItem((ISchedulerItem)item);
    }

    public bool AutoGenerateColumns
    {
        get { return (bool)GetValue(AutoGenerateColumnsProperty); }
        set { SetValue(AutoGenerateColumnsProperty, value); }
    }

    public static readonly DependencyProperty AutoGenerateColumnsProperty =
        DependencyProperty.Register(nameof(AutoGenerateColumns), typeof(bool), typeof(Scheduler), new PropertyMetadata(false));

    public SchedulerColumnCollection Columns
    {
        get { return _columns; }
    }

    public IEnumerable ItemsSource
    {
        get { return (IEnumerable)GetValue(ItemsSourceProperty); }
        set { SetValue(ItemsSourceProperty, value); }
    }

    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(Scheduler), new PropertyMetadata(null, ItemsSourceChagned));

    private static void ItemsSourceChagned(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as Scheduler)?.ItemsSourceChanged(
            e.OldValue as IEnumerable, e.NewValue as IEnumerable);
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        RefreshItems();
    }
    /// <summary>
    /// The old source is detached and the new one subscribed weakly; before Loaded no refresh is
    /// needed because the Loaded handler refreshes everything.
    /// </summary>
    private void ItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
    {
        if (oldSource is INotifyCollectionChanged oldNotifier)
            oldNotifier.CollectionChanged -= OnItemsCollectionChanged;
        (newSource as INotifyCollectionChanged)?.WeakCollectionChanged(OnItemsCollectionChanged);
        if (IsLoaded)
            RefreshItems();

    }

    private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        _itemsManager.ItemsChanged(sender, e);
    }

    /// <summary>
    /// Rebuilds all placements from scratch: empty every collection, then place each source item
    /// again.
    /// </summary>
    private void RefreshItems()
    {
        RemoveAllItems();
        FillItems(ItemsSource);
    }

    private void FillItems(IEnumerable? items)
    {
        if (items != null)
            foreach (var item in items)
                FillItem(item);
    }

    void RemoveItem(object item)
    {
        if (item is ISchedulerItem)
            RemoveItem((ISchedulerItem)item);
    }

    /// <summary>
    /// The collections are emptied but kept, so columns stay bound to them.
    /// </summary>
    void RemoveAllItems()
    {
        foreach (var col in _columnItems)
        {
            UnWatch(col.Value);
            col.Value.Clear();
        }
    }

    void RemoveItem(ISchedulerItem item)
    {
        var col = _columnItems.ContainsKey(item.Category) ? _columnItems[item.Category] : null;
        if (col?.Contains(item) == true)
        {
            col.Remove(item);
            _categorywatcher.UnWatch(item);

            if (col.Count == 0)
                RemoveAutoGeneratedColumn(item.Category);
        }
        else
        {
            foreach (var ic in _columnItems)
                if (ic.Value.Contains(item))
                    ic.Value.Remove(item);
        }
        if (SelectedItem == item)
            SelectedItem = null;
    }

    private void RemoveAutoGeneratedColumn(object category)
    {
        var col = _columns.FirstOrDefault(c => object.Equals(c.Category, category));
        if (col != null && col.AutoGenerated)
            _columns.Remove(col);
    }

    public DataTemplate HeaderTemplate
    {
        get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
        set { SetValue(HeaderTemplateProperty, value); }
    }

    public static readonly DependencyProperty HeaderTemplateProperty =
        DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(Scheduler), new PropertyMetadata(null));

    private SchedulerColumnCollection _columns;
    private Dictionary<object, ObservableCollection<object>> _columnItems;
    private bool _autoFillingItems;
    private PropertyChangedWatcher _categorywatcher;
    private object autofilllock = new object();
    private SchedulerItem _selectedItemContainer;

    /// <summary>
    /// Sets the default style key and registers the class handlers once per application domain.
    /// </summary>
    static Scheduler()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Scheduler), new FrameworkPropertyMetadata(typeof(Scheduler)));
        RegisterSchedulerItemsEvents();
    }
}
