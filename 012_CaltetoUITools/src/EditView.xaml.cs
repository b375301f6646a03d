/*
 * Hosts an editable, sortable and filterable list in a WPF user control, with header and footer
 * column rows, grouping, multi-selection, multi-edit, drag-and-drop and keyboard navigation.
 * Setting ItemsSource (or toggling IsReadOnly) builds a typed EditItemsSource through dynamic
 * dispatch, binds the inner list to that source's item set and passes the source to the
 * presentation helper. Sort and filter events from header buttons then drive that same source.
 * Begin, commit and cancel events bubbling up from EditControl children are tracked through
 * CurrentEditor and the current column, re-raised as this view's own routed events, and commits
 * may be copied to other selected rows. Header and footer columns come from Columns or from
 * HeaderColumnsSelector keyed by SelectorItem, and they are reassigned whenever either dependency
 * property changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Calteto.Tools;

namespace Calteto.UI.Tools;

/// <summary>
/// Interaction logic for EditView
/// </summary>
[ContentProperty(nameof(Columns))]
#pragma warning disable MVVMTK0050
public partial class EditView : UserControl, IEditView
#pragma warning restore MVVMTK0050
{
    public static readonly DependencyProperty PopupChildrenProperty =
        DependencyProperty.Register(
            nameof(PopupChildren),
            typeof(bool),
            typeof(EditView),
            new PropertyMetadata(false));

    public bool PopupChildren
    {
        get => (bool)GetValue(PopupChildrenProperty);
        set => SetValue(PopupChildrenProperty, value);
    }

    public static readonly DependencyProperty RowStyleProperty =
        DependencyProperty.Register(
            nameof(RowStyle),
            typeof(Style),
            typeof(EditView), new PropertyMetadata(null));

    public Style RowStyle
    {
        get => (Style)GetValue(RowStyleProperty);
        set => SetValue(RowStyleProperty, value);
    }

    public Binding EditRowForegroundBinding { get; set; }
    public static readonly DependencyProperty ShouldTransferRowForegroundProperty =
        DependencyProperty.Register(
            nameof(ShouldTransferRowForeground),
            typeof(bool),
            typeof(EditView), new PropertyMetadata(false));

    public bool ShouldTransferRowForeground
    {
        get => (bool)GetValue(ShouldTransferRowForegroundProperty);
        set => SetValue(ShouldTransferRowForegroundProperty, value);
    }

    /// <summary>
    /// Defaults to the shared LightGray brush from Brushes, which is frozen, so changing the colour
    /// means assigning a new brush rather than mutating this one.
    /// </summary>
    public static readonly DependencyProperty ItemBorderBrushProperty =
        DependencyProperty.Register(
            nameof(ItemBorderBrush),
            typeof(Brush),
            typeof(EditView), new PropertyMetadata(Brushes.LightGray));

    public Brush ItemBorderBrush
    {
        get => (Brush)GetValue(ItemBorderBrushProperty);
        set => SetValue(ItemBorderBrushProperty, value);
    }

    /// <summary>
    /// Plain CLR delegate property, not a dependency property, so it can only be assigned in code
    /// and cannot be a binding target.
    /// </summary>
    public Func<object, bool> IsItemPinned { get; set; }

    public static readonly DependencyProperty ContextMenuTemplateProperty =
        DependencyProperty.Register(
            nameof(ContextMenuTemplate),
            typeof(DataTemplate),
            typeof(EditView), new PropertyMetadata(null));

    public DataTemplate ContextMenuTemplate
    {
        get => (DataTemplate)GetValue(ContextMenuTemplateProperty);
        set => SetValue(ContextMenuTemplateProperty, value);
    }

    /// <summary>
    /// Defaults to zero thickness, so item borders take no space until a thickness is set.
    /// </summary>
    public static readonly DependencyProperty ItemBorderThicknessProperty =
        DependencyProperty.Register(
            nameof(ItemBorderThickness),
            typeof(Thickness),
            typeof(EditView), new PropertyMetadata(new Thickness(0)));

    public Thickness ItemBorderThickness
    {
        get => (Thickness)GetValue(ItemBorderThicknessProperty);
        set => SetValue(ItemBorderThicknessProperty, value);
    }

    /// <summary>
    /// Created with the control. The constructor attaches it to the inner list and the group-by
    /// row, and it gets each newly built source in InternalItemsSourceChanged&lt;T&gt;. It also
    /// serves grouping and filter popups.
    /// </summary>
    private readonly EditListPresentation _presentation = new();

    /// <summary>
    /// Maps each button's SortProperty to the button taking part in the current sort. A sort
    /// without Shift empties it first, so only Shift-clicks build up multi-key sorts.
    /// </summary>
    public IDictionary<string, SortButton> SortedButtons { get; } = new Dictionary<string, SortButton>();

    /// <summary>
    /// Without Shift, every other tracked button loses its direction and the map is emptied, making
    /// the clicked button the only sort key. With Shift it joins the existing keys. The event is
    /// marked handled even when its source is not a SortButton.
    /// </summary>
    protected virtual void SortButtonRequest(object sender, SortEventArgs e)
    {
        if (e.OriginalSource is SortButton sortedbutton)
        {
            if (!e.Shift)
            {
                foreach (var button in SortedButtons.Values)
                {
                    if (button != sortedbutton)
                    {
                        button.SortDirection = null;
                    }
                }
                SortedButtons.Clear();
            }
            SortedButtons.SafeAdd(sortedbutton.SortProperty, sortedbutton);
            _source.Sort(sortedbutton.SortProperty, sortedbutton.SortDirection, e.Shift, e.SortType);
        }
        e.Handled = true;
    }

    /// <summary>
    /// The order matters. Columns must be non-null before InitializeComponent, because the
    /// ContentProperty attribute sends XAML child columns into that collection. The named header,
    /// footer and list only exist after InitializeComponent, so back-references, selection and
    /// presentation wiring come after it.
    /// </summary>
    public EditView()
    {
        Loaded += EditListView_Loaded;
        // Runs while the named parts are still null. The _initializingColumns flag makes the
        // ColumnsChanged callback return early instead of touching header, footer or list.
        InitializeColumns();
        InitializeComponent();
        header.EditListView = this;
        footer.EditListView = this;
        InitSelection();
        RegisterEvents();

        // ItemsSource is passed as a getter, so the presentation reads the current value each time
        // rather than the value at construction.
        _presentation.Attach(
            list,
            () => ItemsSource,
            null);

        _presentation.AttachPanel(groupByRow);
    }

    /// <summary>
    /// Commits the active editor's value and ends its edit. It does nothing when no editor is
    /// active.
    /// </summary>
    public void EndEdit() => CurrentEditor?.CommitAndEndEdit();


    /// <summary>
    /// Changes go to the current source through PrimarySortChanged. The value is also applied to
    /// every newly built source, so setting it before ItemsSource is not lost.
    /// </summary>
    public static readonly DependencyProperty PrimarySortProperty =
        DependencyProperty.Register(nameof(PrimarySort),
                                    typeof(object),
                                    typeof(EditView), new PropertyMetadata(null, PrimarySortChanged));

    public event RowDoubleClickHandler ItemDoubleClick;

    /// <summary>
    /// Raised by List_MouseDoubleClick once a hit item has been resolved. The item may be null if
    /// the resolver returns one.
    /// </summary>
    private void RaiseItemDoubleClick(object item)
    {

        var args = new RowDoubleClickEventArgs(item);

        ItemDoubleClick?.Invoke(this, args);
    }

    public DataTemplate ChildrenTemplate { get; set; }

    public object PrimarySort
    {
        get => GetValue(PrimarySortProperty);
        set => SetValue(PrimarySortProperty, value);
    }

    /// <summary>
    /// Asks the current source to reapply its sort. A source exists only after a non-null
    /// ItemsSource has been set.
    /// </summary>
    public void ReSort() => _source.Resort();

    /// <summary>
    /// Before any source exists, _source is null and the value is only stored. It is applied when
    /// the source is next built.
    /// </summary>
    private static void PrimarySortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view)
        {
            view._source?.SetPrimarySort(e.NewValue);
        }
    }

    public static readonly DependencyProperty DefaultSortPropertyProperty =
        DependencyProperty.Register(nameof(DefaultSortProperty),
            typeof(string),
            typeof(EditView), new PropertyMetadata(null, DefaultSortChanged));

    public string DefaultSortProperty
    {
        get => (string)GetValue(DefaultSortPropertyProperty);
        set => SetValue(DefaultSortPropertyProperty, value);
    }

    /// <summary>
    /// Only string values are forwarded. Setting the property back to null leaves the current
    /// source's default sort as it was until the source is rebuilt, which then passes the null
    /// along.
    /// </summary>
    private static void DefaultSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view && e.NewValue is string value)
        {
            view._source?.SetDefaultSort(value);
        }
    }

    public static readonly DependencyProperty ClearItemProperty = DependencyProperty.Register(
        nameof(ClearItem),
        typeof(object),
        typeof(EditView), new PropertyMetadata(null));

    public object ClearItem
    {
        get => GetValue(ClearItemProperty);
        set => SetValue(ClearItemProperty, value);
    }

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly),
            typeof(bool),
            typeof(EditView), new PropertyMetadata(false, OnIsReadOnlyChanged));

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    /// <summary>
    /// Toggling rebuilds the source and rebinds the list, so every row container is regenerated.
    /// When no items are set, the change is only stored.
    /// </summary>
    private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view && view.ItemsSource != null)
        {
            view.InternalItemsSourceChanged();
        }
    }

    /// <summary>
    /// The cast to dynamic lets the runtime choose the generic overload and infer T from the
    /// collection's runtime type: a List&lt;Order&gt; gives T = Order. A collection with no single
    /// IEnumerable&lt;T&gt;, such as an ArrayList, makes the runtime binder throw, and ErrorCatcher
    /// reports that. A null ItemsSource rebuilds nothing, so the list keeps its previous binding
    /// and source.
    /// </summary>
    protected virtual void InternalItemsSourceChanged()
    {
        try
        {
            object items = ItemsSource;
            if (items != null)
            {
                InternalItemsSourceChanged((dynamic)items, PrimarySort);

                // Column widths are recalculated after every rebind, so widths sized for the
                // previous data do not carry over.
                ResetWidths();
            }
        }
        catch (Exception ex)
        {
            ErrorCatcher.RaiseError(ex);
        }
    }

    /// <summary>
    /// Clears the old binding first so the list drops the previous item set before the new source
    /// is bound. Primary sort, default sort and an optional SortSelector are applied before
    /// ItemSet() is taken. _source is replaced last, after the binding, and later sort,
    /// primary-sort and default-sort changes go to this new source.
    /// </summary>
    protected virtual void InternalItemsSourceChanged<T>(IEnumerable<T> items, object primarysort = null)
    {
        BindingOperations.ClearBinding(list, ItemsControl.ItemsSourceProperty);

        var source = new EditItemsSource<T>(items);
        source.SetPrimarySort(primarysort);
        source.SetDefaultSort(DefaultSortProperty);

        var comparableselector = SortSelector;
        // A SortSelector is assigned only when one is set, so a null SortSelector leaves the
        // source's own selector in place.
        if (comparableselector != null)
        {
            source.SortSelector = comparableselector;
        }

        var ivi = source.ItemSet();
        ItemsSet = ivi;
        // With Source set and no Path, the binding yields the item set object itself as the list's
        // ItemsSource.
        var binding = new Binding();
        binding.Source = ivi;
        binding.Mode = BindingMode.OneWay;
        binding.UpdateSourceTrigger = UpdateSourceTrigger.Default;
        list.SetBinding(ItemsControl.ItemsSourceProperty, binding);
        _source = source;
        _presentation.UseSource(source);
    }

    /// <summary>
    /// Null until the first non-null ItemsSource. PrimarySortChanged, DefaultSortChanged and
    /// SortRequested guard against null, while ReSort and SortButtonRequest call it directly.
    /// </summary>
    private IEditItemsSource _source;
    private ComparableSelector _comparableSelector;

    public void ResetWidths() => elvWidthPanel.ResetWidths();

    public static readonly DependencyProperty AllowGroupingProperty = DependencyProperty.Register(
            nameof(AllowGrouping),
            typeof(bool),
            typeof(EditView),
            new PropertyMetadata(false, AllowGroupingChanged));

    public bool AllowGrouping
    {
        get => (bool)GetValue(AllowGroupingProperty);
        set => SetValue(AllowGroupingProperty, value);
    }

    /// <summary>
    /// Forwarded straight to the presentation helper. Grouping state is not stored in the source.
    /// </summary>
    private static void AllowGroupingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view && e.NewValue is bool bvalue)
        {
            view._presentation.SetAllowGrouping(bvalue);
        }
    }

    /// <summary>
    /// Handled only when the event comes from a SortButton. Other sources keep bubbling.
    /// </summary>
    private void FilterPopupRequested(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is SortButton sortbutton)
        {
            _presentation.ShowFilter(sortbutton);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Instance handlers on this control catch the bubbling routed events from any descendant,
    /// header sort buttons and row editors alike. Without handledEventsToo, events already marked
    /// handled below do not arrive here.
    /// </summary>
    private void RegisterEvents()
    {
        AddHandler(SortButton.SortEvent, new SortEventHandler(SortRequested));
        AddHandler(SortButton.FilterPopupEvent, new RoutedEventHandler(FilterPopupRequested));

        AddHandler(EditControl.EditCommitedEvent, new EditComittedEventHandler(HandleEditCommitted));
        AddHandler(EditControl.EditBeginEvent, new EditComittedEventHandler(HandleEditBegin));
        AddHandler(EditControl.EditCancelledEvent, new EditComittedEventHandler(HandleEditCancelled));
    }

    /// <summary>
    /// Stores the editor and its column (the control's Tag) so that EndEdit and Enter navigation
    /// can find them. The begin event is then re-raised from this view.
    /// </summary>
    private void HandleEditBegin(object sender, EditCommittedEventArgs args)
    {
        if (args.OriginalSource is EditControl edit)
        {
            CurrentEditor = edit;
            SetCurrentColumn(edit);
            RaiseEditBeginEvent(args.Item, args.Property, args.IsMultiEdit, args.OriginalSource);
        }
    }

    /// <summary>
    /// The cancel is re-raised before the editor is cleared. CurrentEditor is cleared only if it is
    /// the control that cancelled, so a newer editor that has already begun is kept.
    /// </summary>
    private void HandleEditCancelled(object sender, EditCommittedEventArgs e)
    {
        RaiseEditCancelledEvent(e.Item, e.Property, e.IsMultiEdit, e.OriginalSource);
        if (CurrentEditor == e.OriginalSource) CurrentEditor = null;
    }

    /// <summary>
    /// The item set produced by the current source, which is also what the inner list is bound to.
    /// Null until a source is built.
    /// </summary>
    public IEnumerable ItemsSet { get; private set; }

    /// <summary>
    /// Hit-tests at the click position within this control and collects two candidates. A Border
    /// hit contributes its child's DataContext, since the row item sits on the child. Any other
    /// FrameworkElement hit contributes its own DataContext. On a miss both flags stay false and
    /// both items null, and ListDoubleClickResolver makes the final choice.
    /// </summary>
    private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var pos = e.GetPosition(this);
        var result = VisualTreeHelper.HitTest(this, pos);

        bool hitBorderWithEditRow = false;
        object editRowItem = null;

        bool hitOtherWithDataContext = false;
        object dataContextItem = null;

        if (result != null)
        {
            var visualHit = result.VisualHit;

            if (visualHit is Border border &&
                border.Child is FrameworkElement feBorder)
            {
                hitBorderWithEditRow = true;
                editRowItem = feBorder.DataContext;
            }
            else if (visualHit is FrameworkElement feOther)
            {
                hitOtherWithDataContext = true;
                dataContextItem = feOther.DataContext;
            }
        }

        if (ListDoubleClickResolver.TryGetItem(
                result,
                hitBorderWithEditRow,
                editRowItem,
                hitOtherWithDataContext,
                dataContextItem,
                out var resolvedItem))
        {
            RaiseItemDoubleClick(resolvedItem);
        }
    }

    /// <summary>
    /// Advertises Copy only when view drops are enabled and data is present. The base handler still
    /// runs in every case.
    /// </summary>
    protected override void OnDragEnter(DragEventArgs e)
    {
        if (AllowViewDrops && e.Data != null)
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        base.OnDragEnter(e);
    }

    protected override void OnDragOver(DragEventArgs e)
    {
        if (AllowViewDrops && e.Data != null)
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        base.OnDragOver(e);
    }

    /// <summary>
    /// The !e.Handled check stops a drop already handled by a row (see EditRow_Drop) from also
    /// raising ViewDrop. The event carries the view's DataContext as its target.
    /// </summary>
    protected override void OnDrop(DragEventArgs e)
    {
        if (AllowViewDrops && e.Data != null && !e.Handled)
        {
            var args = new RowDropEventArgs(ViewDropEvent, this, e.Data, DataContext);

            RaiseEvent(args);
            e.Handled = true;
        }

        base.OnDrop(e);
    }

    /// <summary>
    /// The change callback updates only the EditRow instances currently under the list.
    /// EditRow_Drop checks this flag again on every drop.
    /// </summary>
    public static readonly DependencyProperty AllowRowDropsProperty = DependencyProperty.Register(
        nameof(AllowRowDrops),
        typeof(bool),
        typeof(EditView), new PropertyMetadata(false, OnAllowRowDropsChanged));

    public bool AllowRowDrops
    {
        get => (bool)GetValue(AllowRowDropsProperty);
        set => SetValue(AllowRowDropsProperty, value);
    }

    public static readonly DependencyProperty AllowViewDropsProperty = DependencyProperty.Register(
        nameof(AllowViewDrops),
        typeof(bool),
        typeof(EditView), new PropertyMetadata(false, OnAllowViewDropsChanged));

    public bool AllowViewDrops
    {
        get => (bool)GetValue(AllowViewDropsProperty);
        set => SetValue(AllowViewDropsProperty, value);
    }

    private static void OnAllowViewDropsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view)
        {
            view.UpdateAllowDrop();
        }
    }

    private static void OnAllowRowDropsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view)
        {
            view.SyncRowAllowDrop();
        }
    }

    /// <summary>
    /// WPF delivers drag events to an element only while its AllowDrop is true, so the view-level
    /// drop overrides depend on this sync.
    /// </summary>
    private void UpdateAllowDrop()
    {
        this.AllowDrop = AllowViewDrops;
    }

    /// <summary>
    /// Does nothing while the list is not yet created. Otherwise it pushes the current flag to each
    /// EditRow found under the list.
    /// </summary>
    internal void SyncRowAllowDrop()
    {
        if (list == null) return;

        foreach (var row in list.ChildrenOfType<EditRow>())
        {
            row.AllowDrop = AllowRowDrops;
        }
    }

    public static readonly DependencyProperty HeaderFontWeightProperty =
        DependencyProperty.Register(nameof(HeaderFontWeight),
            typeof(FontWeight),
            typeof(EditView), new PropertyMetadata(FontWeights.Bold));

    public FontWeight HeaderFontWeight
    {
        get => (FontWeight)GetValue(HeaderFontWeightProperty);
        set => SetValue(HeaderFontWeightProperty, value);
    }

    /// <summary>
    /// Listeners get this view's committed event first. The value is then copied to the other
    /// selected rows for multi-edits, and the editor is cleared only if it is the one that
    /// committed. An EditCheckBox also updates the current column on commit.
    /// </summary>
    private void HandleEditCommitted(object sender, EditCommittedEventArgs e)
    {
        RaiseEditCommittedEvent(e.Item, e.Property, e.IsMultiEdit, e.OriginalSource);

        if (e.IsMultiEdit)
        {
            MultiEdit(e.Item, e.Property);
        }
        
        if (CurrentEditor == e.OriginalSource) CurrentEditor = null;

        if (e.OriginalSource is EditCheckBox cb)
        {
            SetCurrentColumn(cb);
        }
    }

    /// <summary>
    /// Tag string of the last editor that began, or of a committing checkbox. Null when the Tag is
    /// not a string. EnterPressed uses it to reopen the same column on the next row.
    /// </summary>
    private string _currentColumn;

    private void SetCurrentColumn(Control cb) =>
        _currentColumn = cb.Tag as string;

    public static readonly DependencyProperty EnableMultiEditProperty =
            DependencyProperty.Register(
                nameof(EnableMultiEdit),
                typeof(bool),
                typeof(EditView),
                new PropertyMetadata(false));

    public bool EnableMultiEdit
    {
        get => (bool)GetValue(EnableMultiEditProperty);
        set => SetValue(EnableMultiEditProperty, value);
    }

    /// <summary>
    /// Does nothing unless EnableMultiEdit is set. It reads the edited property from the item by
    /// reflection and writes that value to each other selected item. For example, with rows A, B
    /// and C selected and Price set to 5 on A, B and C also get 5 where they have a settable Price.
    /// Failed reads or writes are skipped. ToList snapshots the selection before any writes.
    /// </summary>
    private void MultiEdit(object item, string property)
    {
        if (!EnableMultiEdit) return;

        foreach (var selecteditem in list.SelectedItems.OfType<object>().ToList())
        {
            if (selecteditem != item && ReflectionEx.TryGetProperty(item, property, out var value))
            {
                _ = ReflectionEx.TrySetProperty(selecteditem, property, value);
            }
        }
    }

    /// <summary>
    /// A per-item selector takes precedence. Otherwise Columns is used, and if that is null the
    /// shared empty collection, so callers never get null.
    /// </summary>
    public EditColumnCollection GetItemColumns(object item)
    {
        var selector = ItemsColumnSelector;
        if (selector != null)
        {
            return selector.SelectColumns(item);
        }
        return Columns ?? EmptyColumnCollection.Empty;
    }

    /// <summary>
    /// Every call also pushes the chosen columns' minimum widths to the width panel.
    /// </summary>
    public EditColumnCollection GetHeaderFooterColumns()
    {
        var cols = InternalGetHeaderFooterColumns();
        SetMinWidth(cols);
        return cols;
    }

    /// <summary>
    /// The header selector is keyed by SelectorItem, not by a row item, so header and footer share
    /// one column set.
    /// </summary>
    EditColumnCollection InternalGetHeaderFooterColumns()
    {
        var selector = HeaderColumnsSelector;
        if (selector != null)
        {
            return selector.SelectColumns(SelectorItem);
        }
        return Columns ?? EmptyColumnCollection.Empty;
    }

    private void SetMinWidth(EditColumnCollection col) => elvWidthPanel.SetMinWidth(col);

    /// <summary>
    /// Registered with the plain RoutedEventHandler type, but raised with EditCommittedEventArgs.
    /// Handlers can cast the args to read Item, Property and IsMultiEdit.
    /// </summary>
    public static readonly RoutedEvent EditCancelledEvent =
        EventManager.RegisterRoutedEvent(
            "EditCancelled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditView));

    public event RoutedEventHandler EditCancelled
    {
        add => AddHandler(EditCancelledEvent, value);
        remove => RemoveHandler(EditCancelledEvent, value);
    }

    /// <summary>
    /// FirstSource carries the editor control that raised the original event.
    /// </summary>
    protected virtual void RaiseEditCancelledEvent(object item, string property, bool isMultiEdit, object firstSource)
    {
        var args = new EditCommittedEventArgs(EditCancelledEvent, item)
        {
            Property = property,
            IsMultiEdit = isMultiEdit,
            FirstSource = firstSource
        };
        RaiseEvent(args);
    }

    public static readonly RoutedEvent EditCommitedEvent =
        EventManager.RegisterRoutedEvent(
            "EditCommited", RoutingStrategy.Bubble, typeof(EditComittedEventHandler), typeof(EditView));

    public event EditComittedEventHandler EditCommited
    {
        add => AddHandler(EditCommitedEvent, value);
        remove => RemoveHandler(EditCommitedEvent, value);
    }

    protected virtual void RaiseEditCommittedEvent(object item, string property, bool isMultiEdit, object firstSource)
    {
        var args = new EditCommittedEventArgs(EditCommitedEvent, item)
        {
            Property = property,
            IsMultiEdit = isMultiEdit,
            FirstSource = firstSource
        };
        RaiseEvent(args);
    }

    public static readonly RoutedEvent EditBeginEvent =
        EventManager.RegisterRoutedEvent(
            "EditBegin", RoutingStrategy.Bubble, typeof(EditComittedEventHandler), typeof(EditView));
    public event EditComittedEventHandler EditBegin
    {
        add => AddHandler(EditBeginEvent, value);
        remove => RemoveHandler(EditBeginEvent, value);
    }

    protected virtual void RaiseEditBeginEvent(object item, string property, bool isMultiEdit, object firstSource)
    {
        var args = new EditCommittedEventArgs(EditBeginEvent, item)
        {
            Property = property,
            IsMultiEdit = isMultiEdit,
            FirstSource = firstSource
        };
        RaiseEvent(args);
    }

    /// <summary>
    /// Set on edit begin and cleared on commit or cancel by the same control. EndEdit and
    /// EnterPressed read it.
    /// </summary>
    protected EditControl CurrentEditor;

    private void InitSelection()
    {
        // Wraps the inner list, so it must run after InitializeComponent has created it.
        Selection = new ItemsSelection(list);
    }

    private void InitializeColumns()
    {
        _initializingColumns = true;
        Columns = [];
        _initializingColumns = false;
    }

    private void EditListView_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Deferred to ContextIdle so pending layout and container generation finish first, letting a
    /// newly added item have a row. The index is read back from the inner list after SelectedItem
    /// is set, and a negative index skips activation. An item without a generated container is
    /// selected but not activated. Exceptions go to ErrorCatcher instead of the dispatcher.
    /// </summary>
    public void ActivateItem(object item)
    {
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
        {
            try
            {
                if (item != null && Items?.Contains(item) == true)
                {
                    SelectedItem = item;
                    int index = list.SelectedIndex;

                    if (index >= 0 &&
                        list.ItemContainerGenerator.ContainerFromIndex(index) is ListBoxItem lbitem)
                    {
                        var editrow = ParentEX.GetChild<EditRow>(lbitem);
                        editrow?.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorCatcher.RaiseError(ex);
            }


        }));
    }

    /// <summary>
    /// Same deferral as the single-argument overload, but the row activates the named column. Enter
    /// navigation uses this to keep the user in the same column.
    /// </summary>
    public void ActivateItem(object item, string property)
    {
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
            new Action(() =>
            {
                try
                {
                    if (item != null && Items?.Contains(item) == true)
                    {
                        SelectedItem = item;
                        int index = list.SelectedIndex;

                        if (list.ItemContainerGenerator.ContainerFromIndex(index) is ListBoxItem lbitem)
                        {
                            var editrow = ParentEX.GetChild<EditRow>(lbitem);
                            editrow?.Activate(property);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorCatcher.RaiseError(ex);
                }
            }));
    }

    /// <summary>
    /// Plain CLR property, so assigning a new selector does not refresh header and footer. Only
    /// SelectorItem or Columns changes call SetColumns.
    /// </summary>
    public ColumnCollectionSelector HeaderColumnsSelector { get; set; }

    public ColumnCollectionSelector ItemsColumnSelector { get; set; }

    public static readonly DependencyProperty SelectorItemProperty =
        DependencyProperty.Register(
            nameof(SelectorItem),
            typeof(object),
            typeof(EditView), new PropertyMetadata(null, SelectorItemChanged));

    public object SelectorItem
    {
        get => GetValue(SelectorItemProperty);
        set => SetValue(SelectorItemProperty, value);
    }

    private static void SelectorItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view)
        {
            view.SetColumns();
        }
    }

    public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register(
                nameof(ShowHeader),
                typeof(bool),
                typeof(EditView),
                new PropertyMetadata(true, ShowHeaderChanged));

    public bool ShowHeader
    {
        get => (bool)GetValue(ShowHeaderProperty);
        set => SetValue(ShowHeaderProperty, value);
    }

    /// <summary>
    /// Collapsed rather than hidden, so a hidden header takes no layout space. The footer callback
    /// below does the same.
    /// </summary>
    private static void ShowHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view && e.NewValue is bool show)
        {
            view.header.Visibility = show
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    public static readonly DependencyProperty ShowFooterProperty =
    DependencyProperty.Register(
        nameof(ShowFooter),
        typeof(bool),
        typeof(EditView),
        new PropertyMetadata(true, ShowFooterChanged));

    public bool ShowFooter
    {
        get => (bool)GetValue(ShowFooterProperty);
        set => SetValue(ShowFooterProperty, value);
    }

    private static void ShowFooterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view && e.NewValue is bool show)
        {
            view.footer.Visibility = show
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }


    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
        nameof(Columns),
        typeof(EditColumnCollection),
        typeof(EditView), new PropertyMetadata(null, ColumnsChanged));

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        var focused = this.IsKeyboardFocusWithin;
    }

    private bool _initializingColumns;

    /// <summary>
    /// Skipped while the constructor seeds Columns. When SelectorItem and HeaderColumnsSelector are
    /// both set, header and footer each get their own SelectColumns result. Otherwise both share
    /// Columns, so a SelectorItem with no selector falls back to Columns. Items.Refresh regenerates
    /// the rows so they pick up the new columns.
    /// </summary>
    protected void SetColumns()
    {
        if (_initializingColumns) return;

        var selector = SelectorItem;

        if (selector != null)
        {
            var headercolselector = HeaderColumnsSelector;
            if (headercolselector != null)
            {
                header.Columns = headercolselector.SelectColumns(selector);
                footer.Columns = headercolselector.SelectColumns(selector);
                list.Items.Refresh();
                return;
            }
        }

        header.Columns = Columns;
        footer.Columns = Columns;
        list.Items.Refresh();
    }

    /// <summary>
    /// Flattens the columns that carry data. Selector columns are skipped, stacked columns are
    /// expanded recursively, and columns without a PropertyName are dropped. For example,
    /// [Selector, Stacked(Name, Age), Notes without property] yields [Name, Age]. The local named
    /// list hides the inner list field inside this method.
    /// </summary>
    public IEnumerable<EditColumn> DataColumns()
    {
        var list = new List<EditColumn>();
        foreach (var col in Columns)
        {
            dn(col);
        }

        void dn(EditColumn col)
        {
            if (col is SelectorColumn)
            {
                return;
            }
            else if (col is StackedColumn scol)
            {
                foreach (var x in scol.Columns)
                {
                    dn(x);
                }
            }
            else if (col.PropertyName != null)
            {
                list.Add(col);
            }
        }
        return list;
    }

    public EditColumnCollection Columns
    {
        get => (EditColumnCollection)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    private static void ColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view)
        {
            view.SetColumns();
        }
    }

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource),
        typeof(IEnumerable),
        typeof(EditView), new PropertyMetadata(null, ItemsSourceChanged));

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// Every assignment, including one to null, goes through InternalItemsSourceChanged, which
    /// handles the null case.
    /// </summary>
    private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is EditView view)
        {
            view.InternalItemsSourceChanged();
        }
    }

    /// <summary>
    /// The inner list's live item collection, used for containment checks and range selection by
    /// index.
    /// </summary>
    public ItemCollection Items => list.Items;

    /// <summary>
    /// Read-only dependency property. The private key lets only this class set it, which happens
    /// once in InitSelection.
    /// </summary>
    private static readonly DependencyPropertyKey SelectionPropertyKey =
    DependencyProperty.RegisterReadOnly(
        nameof(Selection),
        typeof(ItemsSelection),
        typeof(EditView), new PropertyMetadata(null, SelectionChanged));

    public static readonly DependencyProperty SelectionProperty =
            SelectionPropertyKey.DependencyProperty;

    public ItemsSelection Selection
    {
        get => (ItemsSelection)GetValue(SelectionProperty);
        private set => SetValue(SelectionPropertyKey, value);
    }

    private static void SelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Read only when a source is built, so changing it later affects sorting only after
    /// ItemsSource is set again or IsReadOnly is toggled.
    /// </summary>
    public ComparableSelector SortSelector
    {
        get => _comparableSelector;
        set => _comparableSelector = value;
    }

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem),
        typeof(object),
        typeof(EditView), new PropertyMetadata(null, SelectedItemChanged));

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    private static void SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Null items are ignored. Ctrl+Down in OnKeyUp also reaches this.
    /// </summary>
    public void EditItem(object item)
    {
        if (item != null)
        {
            RequestEditItem?.Invoke(item);
        }
    }

    /// <summary>
    /// Null items are ignored. Ctrl+Up in OnKeyUp also reaches this.
    /// </summary>
    public void LevelUpItem(object item)
    {
        if (item != null)
        {
            RequestLevelUp?.Invoke(item);
        }
    }

    public event Action<object> RequestEditItem;
    public event Action<object> RequestLevelUp;

    /// <summary>
    /// Adding without Shift toggles the item in or out of the selection. With Shift, the inclusive
    /// range from SelectedItem to the item is added, for example indices 2 to 5 when the anchor is
    /// 2 and the item is 5. A Shift selection without add clears the selection first. If either end
    /// is not in Items, nothing changes. Otherwise the selection is replaced by the item, or
    /// cleared when the item is null.
    /// </summary>
    internal void SelectItem(object item, bool add, bool shift)
    {
        if (add == true && shift == false)
        {
            if (list.SelectedItems.Contains(item))
            {
                list.SelectedItems.Remove(item);
            }
            else
            {
                list.SelectedItems.Add(item);
            }
        }
        else if (shift == true)
        {
            var firstindex = Items.IndexOf(SelectedItem);
            var secondindex = Items.IndexOf(item);

            if (firstindex >= 0 && secondindex >= 0)
            {
                if (add == false)
                {
                    list.SelectedItems.Clear();
                }

                var min = Math.Min(firstindex, secondindex);
                var max = Math.Max(firstindex, secondindex);

                for (int i = min; i <= max; i++)
                {
                    list.SelectedItems.Add(Items[i]);
                }
            }
        }
        else
        {
            list.SelectedItems.Clear();
            if (item != null)
            {
                list.SelectedItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Registered through RegisterEvents. Without Shift, other buttons are reset even when the
    /// clicked button has no SortProperty. In that case no sort happens and the event is left
    /// unhandled to bubble on.
    /// </summary>
    private void SortRequested(object sender, SortEventArgs args)
    {
        if (args.OriginalSource is SortButton sortedbutton)
        {
            if (!args.Shift)
            {
                foreach (var button in SortedButtons.Values)
                {
                    if (button != sortedbutton)
                    {
                        button.SortDirection = null;
                    }
                }
                SortedButtons.Clear();
            }

            if (sortedbutton.SortProperty != null)
            {
                SortedButtons.SafeAdd(sortedbutton.SortProperty, sortedbutton);
                _source?.Sort(sortedbutton.SortProperty, sortedbutton.SortDirection, args.Shift, args.SortType);
                args.Handled = true;
            }
        }
    }

    /// <summary>
    /// Lets rows report an expansion through the plain ChildrenExpanded event.
    /// </summary>
    internal void RowChildrenExpanded(object obj) => ChildrenExpanded?.Invoke(obj);

    public event Action<object> ChildrenExpanded;

    /// <summary>
    /// RowDrop is raised for drops onto an individual row, and ViewDrop for drops onto the view
    /// itself. Both use the same handler and args types.
    /// </summary>
    public static readonly RoutedEvent RowDropEvent = EventManager.RegisterRoutedEvent(
       "RowDrop",
        RoutingStrategy.Bubble,
        typeof(RowDropEventHandler),
        typeof(EditView));

    public static readonly RoutedEvent ViewDropEvent = EventManager.RegisterRoutedEvent(
       "ViewDrop",
        RoutingStrategy.Bubble,
        typeof(RowDropEventHandler),
        typeof(EditView));

    public event RowDropEventHandler RowDrop
    {
        add => AddHandler(RowDropEvent, value);
        remove => RemoveHandler(RowDropEvent, value);
    }

    public event RowDropEventHandler ViewDrop
    {
        add => AddHandler(ViewDropEvent, value);
        remove => RemoveHandler(ViewDropEvent, value);
    }

    /// <summary>
    /// Advances the selection wrapper's current position by one.
    /// </summary>
    private void KeyBinding_Changed(object sender, EventArgs e) => Selection?.MoveCurrentNext();

    private ICommand _enterCommand;
    /// <summary>
    /// Created once on first access and then reused.
    /// </summary>
    public ICommand EnterCommand => _enterCommand ??= new ActionCommand(EnterPressed);

    /// <summary>
    /// An editor that accepts Return keeps Enter for its own input, so navigation is skipped.
    /// Otherwise the selection moves down. If SelectedItem changed, the next row opens in the same
    /// column. If not, focus goes to the width panel.
    /// </summary>
    private void EnterPressed()
    {
        var previtem = SelectedItem;
        var ce = CurrentEditor;
        if (ce != null && ce.AcceptsReturn)
        {
            return;
        }
        DownArrowPressed();
        if (SelectedItem != previtem)
        {
            ActivateItem(SelectedItem, _currentColumn);
        }
        else
        {
            FocusEX.SetKeyboardFocus(elvWidthPanel);
        }
    }

    private ICommand _activateCommand;
    /// <summary>
    /// Created lazily once. It wraps the parameterless overload, which activates the current
    /// SelectedItem.
    /// </summary>
    public ICommand ActivateItemCommand => _activateCommand ??= new ActionCommand(ActivateItem);

    private void ActivateItem()
    {
        if (SelectedItem != null)
        {
            ActivateItem(SelectedItem);
        }
    }

    /// <summary>
    /// Ends the edit first so the pending value commits to the row being left. Focus then goes to
    /// the width panel so further keys reach this view rather than a stale editor.
    /// </summary>
    private void DownArrowPressed()
    {
        EndEdit(); 
        int index = list.SelectedIndex;
        list.SelectedIndex = list.SelectedIndex + 1;
        FocusEX.SetKeyboardFocus(elvWidthPanel);
    }

    /// <summary>
    /// The &gt; 0 guard keeps the index from reaching -1, which on a ListBox would clear the
    /// selection.
    /// </summary>
    private void UpArrowPressed()
    {
        EndEdit();
        var index = list.SelectedIndex;
        if (list.SelectedIndex > 0)
        {
            list.SelectedIndex = list.SelectedIndex - 1;
        }
        FocusEX.SetKeyboardFocus(elvWidthPanel);
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e) =>
    base.OnPreviewMouseWheel(e);

    /// <summary>
    /// While left Ctrl is held, content scrolling is switched from whole items to pixels. OnKeyUp
    /// switches it back when Ctrl is released.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.LeftCtrl)
        {
            ScrollViewer.SetCanContentScroll(list, false);
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Keys coming from the ListBox or its items return early, leaving arrow handling to the list.
    /// Ctrl checks come before the plain arrow checks, so Ctrl+Up and Ctrl+Down do not also move
    /// the selection.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);

        var s = e.OriginalSource;
        if (s is ListBox || s is ListBoxItem)
        {
            return;
        }

        if (e.Key == Key.Up && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            e.Handled = true;
            LevelUpItem(SelectedItem);
        }
        else if (e.Key == Key.Up)
        {
            e.Handled = true;
            UpArrowPressed();
        }
        else if (e.Key == Key.Down && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            e.Handled = true;
            EditItem(SelectedItem);
        }
        else if (e.Key == Key.Down)
        {
            e.Handled = true;
            DownArrowPressed();
        }

        if (e.Key == Key.LeftCtrl)
        {
            ScrollViewer.SetCanContentScroll(list, true);
        }
    }


    /// <summary>
    /// Acts only when row drops are enabled and the sender is an EditRow. It raises RowDrop
    /// carrying the row and its DataContext, then marks the drag handled so OnDrop on the view does
    /// not raise ViewDrop too.
    /// </summary>
    private void EditRow_Drop(object sender, DragEventArgs e)
    {
        if (AllowRowDrops)
        {
            if (sender is EditRow r)
            {
                var args = new RowDropEventArgs(RowDropEvent, r, e.Data, r.DataContext);

                RaiseEvent(args);

                e.Handled = true;
            }
        }

    }
}
