/*
 * Editable grid component that gathers its child columns, wraps Items in a sortable
 * EditItemsSource and reacts to changes in it. OnParametersSet passes Items through dynamic
 * dispatch to InternalItemsSourceChanged, which replaces the source and its subscriptions and
 * exposes the sorted set as ItemsSet. Item property changes redraw only the columns bound to that
 * property and queue a width measurement for after the next render. Collection changes remeasure
 * every column. The grid also tracks selected rows and the current cell, and moves between cells
 * from keyboard input.
 */
using DynamicData;
using DynamicData.Binding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections;
using System.Collections.Immutable;
using System.ComponentModel;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace Calteto.Blazor;

public partial class TEditGrid : TEditComponentBase
{
    HidePanel panel;
    ElementReference divref;
    /// <summary>
    /// Kept in selection order; SelectedItemsChanged reports the items in this order.
    /// </summary>
    List<IEditRow> _selectedRows = new();

    /// <summary>
    /// Starts empty so rendering can enumerate it before Items has been processed.
    /// </summary>
    public IList ItemsSet { get; private set; } = ImmutableArray<object>.Empty;



    [Parameter]
    public bool Border { get; set; } = true;
    [Parameter]
    public bool ShowHeader { get; set; } = true;

    [Parameter][EditorRequired]
    public IEnumerable Items { get; set; }
    public string foreground = "transparent";
    public string Class
    {
        get
        {
            // Always adds "teditgrid" and "tfont16", and adds "teditgridborder" only when Border
            // is true. For example, Border=false yields "teditgrid tfont16".
            var c = new MudBlazor.Utilities.CssBuilder();
            c = c.AddClass("teditgrid");
            c = c.AddClass("teditgridborder", Border);
            c = c.AddClass("tfont16");
            return c.Build();
        }
    }

    [Parameter][EditorRequired]
    public RenderFragment Columns { get; set; }

    [Inject]
    public JSKeyboardService KeyboardService { get; set; }
    [Parameter]
    public bool ShowFooter { get; set; }

    List<TEditColumn> columns = new List<TEditColumn>();
    public IList<TEditColumn> ColumnList => columns;

    IDictionary<string, List<TEditColumn>> _columnDict;

    /// <summary>
    /// Built on first access and reset by AddColumn, so the next read includes newly added columns.
    /// </summary>
    public IDictionary<string, List<TEditColumn>> ColumnDictionary => _columnDict ??= CreateColumnDictionary();
    IDictionary<string, List<TEditColumn>> CreateColumnDictionary()
    {
        // Several columns bound to the same property share one list. For example, two columns on
        // "Price" are both redrawn when Price changes.
        return columns.SelectMany(c => c.PropertyColumns()).GroupBy(c => c.Property).ToDictionary(c => c.Key, c => c.ToList());
    }
    [Parameter]
    public string DefaultSortProperty { get; set; }

    object _selectedItem;
    [Parameter]
    public object SelectedItem 
    {
        get => _selectedItem;
        // The callback fires only when the value changes.
        set
        {
            // The static Equals handles null on either side and uses the item's own equality.
            if (Equals(_selectedItem, value)) return;
            _selectedItem = value;
            SelectedItemChanged.InvokeAsync(value);    
        }
    }


    /// <summary>
    /// Without shift, the earlier rows are unselected and the new row replaces them; with shift,
    /// the row is appended. In both cases SelectedItem becomes this row's item.
    /// </summary>
    public void SelectRow(IEditRow row, bool shift)
    {
        SelectedItem = row.Item;
        if(!shift)
        {
            ClearSelectedRows();
        }
        _selectedRows.Add(row);
        RaiseSelectedItemsChanged();
    }

    private void RaiseSelectedItemsChanged()
    {
        SelectedItemsChanged.InvokeAsync(_selectedRows.Select(r => r.Item).ToList());
    }

    /// <summary>
    /// Does not raise SelectedItemsChanged; SelectRow raises it after adding the new row.
    /// </summary>
    public void ClearSelectedRows()
    {
        // Iterates a snapshot, so UnSelect can touch _selectedRows without disturbing the loop.
        foreach (var r in _selectedRows.ToList())
        {
            r.UnSelect();
        }
        _selectedRows.Clear();
    }

    [Parameter]
    public EventCallback<IList> SelectedItemsChanged { get; set; }
    [Parameter]
    public EventCallback<object> SelectedItemChanged { get; set; }

    internal void AddColumn(TEditColumn col)
    {
        // Columns keep their first registration order, and Tab navigation follows it.
        if (columns.Contains(col)) return;

        columns.Add(col);
        _columnDict = null;
    }

    /// <summary>
    /// Applies the primary sort, then the default sort, then SortSelector only if one is set.
    /// </summary>
    protected virtual void InternalItemsSourceChanged<T>(IEnumerable<T> items, object primarysort = null) where T : INotifyPropertyChanged
    {
        var editsrc = new EditItemsSource<T>(items);
        editsrc.SetPrimarySort(primarysort);
        editsrc.SetDefaultSort(DefaultSortProperty);
        var sortSelector = SortSelector;
        if (sortSelector != null)
            editsrc.SortSelector = sortSelector;

        // The old subscriptions and source are disposed first, so events from the previous item
        // set stop reaching this grid.
        _itemChangeWatcher?.Dispose();
        _collectionChangeWatcher?.Dispose();
        _source?.Dispose();
        var itemset = editsrc.ItemSet();
        ItemsSet = itemset;
        _itemChangeWatcher = itemset.WatchAnyPropertyChanged().Subscribe(this.OnItemChanged);
        _collectionChangeWatcher = itemset.WatchCollectionChanged().Bind(out System.Collections.ObjectModel.ReadOnlyObservableCollection<T> boundItems).Subscribe(this.OnCollectionChanged);
        _source = editsrc;
        RequestStateChange();
    }


    IEditItemsSource _source;
    ComparableSelector _comparableSelector;
    public ComparableSelector SortSelector
    {
        get => _comparableSelector;
        set => _comparableSelector = value;
    }

    IDisposable _itemChangeWatcher;
    IDisposable _collectionChangeWatcher;

    private void keydown(KeyboardEventArgs e)
    {
        // Escape returns focus to the grid's div element.
        if (e.Key == "Escape")
        {
            ElementFocus.TryAsync(() => divref.FocusAsync().AsTask());
        }
        // Shift+Tab must be tested before plain Tab, because both report Key "Tab". Only Shift+Tab
        // ends the edit here before moving.
        if(e.Key == "Tab" && e.ShiftKey)
        {
            CurrentColumn?.EndEdit(CurrentItem);
            ActivatePreviousColumn(CurrentColumn, CurrentItem);
        }
        else if (e.Key == "Tab")
        {
            ActivateNextColumn(CurrentColumn, CurrentItem);
        }
        else if (e.Key == "F2")
        {
            // F2 activates the current cell again, for editing.
            ActivateColumn(CurrentColumn, CurrentItem);
        }
        else if (e.Key == "Enter")
        {
            CurrentColumn?.EndEdit(CurrentItem);
        }
    }

    protected TEditColumn CurrentColumn;
    protected object CurrentItem;
    public bool ShiftKey => KeyboardService.Shift;
    public bool ControlKey => KeyboardService.Control;
    public bool AltKey => KeyboardService.Alt;

    /// <summary>
    /// Holds only one pending action. Each item change overwrites it, so only the last queued
    /// column measurement runs after the next render.
    /// </summary>
    private System.Func<Task> afterrender;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // Runs on every parameter update, so a new EditItemsSource and new subscriptions are built
        // each time, even when Items is unchanged.
        SetupCollectionWatcher(Items);
    }
    private async Task RemeasureGrid()
    {
        foreach (var c in ColumnList)
        {
            await c.MeasureMaxWidth();
        }
    }

    private void SetupCollectionWatcher(IEnumerable Items)
    {
        object x = Items;
        // Non-generic collections are ignored. Casting to dynamic lets the runtime infer T from
        // the element type, and the INotifyPropertyChanged constraint is then checked at run time.
        if (IsGenericIEnumerable(Items))
            SetupTCollectionWatcher(x as dynamic);
    }

    bool IsGenericIEnumerable(IEnumerable items)
    {
        var type = items.GetType();
        if (type.IsGenericType)
        {
            // Checks the interfaces of the generic definition. For example, List<Foo> maps to
            // List<>, which implements IEnumerable<>, so the result is true. A non-generic
            // subclass of List<Foo> is not a generic type, so it returns false.
            var genericDef = type.GetGenericTypeDefinition();
            var interfaces = genericDef.GetInterfaces();
            if (interfaces.Any(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
                return true;
        }
        return false;
    }

    void SetupTCollectionWatcher<T>(IEnumerable<T> c) where T : INotifyPropertyChanged
    {
        InternalItemsSourceChanged(c);
        return;
    }


    async void OnCollectionChanged<T>(IChangeSet<T> set) where T : INotifyPropertyChanged
    {
        // Any nonzero count of adds, removes, moves, replacements or refreshes remeasures every
        // column.
        if (set.Adds > 0 || set.Removes > 0 || set.Moves > 0 || set.Replaced > 0 || set.Refreshes > 0)
        {
            await RemeasureGrid();
        }
    }

    private void OnItemChanged<T>((T item, string prop) data)
    {
        // Properties that no column shows are ignored.
        if(ColumnDictionary.TryGetValue(data.prop, out var list))
        {
            list.ForEach(col => {col.RequestStateChange(data.item); 
                afterrender = async () => await col.MeasureWidth(data.item); });
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Column elements exist only after the first render, so initial widths are measured then.
        if (firstRender)
        {
            await RemeasureGrid();
        }
        // The queued measurement runs after the redrawn cell has rendered, and is then cleared so
        // it runs once.
        if (afterrender != null)
        {
            await afterrender();
            afterrender = null;
        }
    }

    public async Task ActivateNextColumn(TEditColumn col, object item)
    {
        var nc = NextColumn(col);
        if (nc is not null)
        {
            // InvokeAsync runs activation on the component's dispatcher; ActivatePreviousColumn
            // calls the same steps directly.
            await InvokeAsync(() =>
            {
                nc.RequestCellActivation(item, nc.Property);
                SetColumnCurrent(nc, item);
            });
        }
    }

    public async Task ActivateColumn(TEditColumn col, object item)
    {
        if (col is not null)
        {
            var nc = col;
            await InvokeAsync(() =>
            {
                nc.RequestCellActivation(item, nc.Property);
                SetColumnCurrent(nc, item);
            });
        }
    }

    public void SetColumnCurrent(TEditColumn nc, object item)
    {
        // Compares by reference. The old column's cell is told it is no longer current before the
        // new column's cell is marked current.
        if (CurrentColumn != nc || CurrentItem != item)
        {
            CurrentColumn?.RequestCurrent(CurrentItem, false);
            CurrentColumn = nc;
            CurrentColumn?.RequestCurrent(item, true);

            if(CurrentItem != item)
            {
                CurrentItem = item;
            }
        }
    }

    public async Task ActivatePreviousColumn(TEditColumn col, object item)
    {
        var nc = PreviousColumn(col);
        if (nc is not null)
        {
            nc.RequestCellActivation(item, nc.Property);
            SetColumnCurrent(nc, item);
        }
    }

    /// <summary>
    /// Take top-level columns [A, B(b1, b2), C]. From b1 the next column is b2. From b2 the search
    /// moves on from B, giving C. From C it returns null. From A it returns B itself, not b1.
    /// </summary>
    TEditColumn NextColumn(TEditColumn col)
    {
        if (col.ParentColumn is not null)
        {
            return NextColumn(col.ParentColumn, col);
        }
        var i = columns.IndexOf(col);
        if (i + 1 < columns.Count)
        {
            return columns[i + 1];
        }
        return null;
    }

    TEditColumn NextColumn(TEditColumn parent, TEditColumn child)
    {
        var i = parent.ChildColumns.IndexOf(child);
        if (i + 1 < parent.ChildColumns.Count)
        {
            return parent.ChildColumns[i + 1];
        }
        return NextColumn(parent);
    }

    /// <summary>
    /// Mirrors NextColumn. From b1 it moves back from B, giving A. From C it returns B, not b2.
    /// From A it returns null.
    /// </summary>
    TEditColumn PreviousColumn(TEditColumn col)
    {
        if (col.ParentColumn is not null)
        {
            return PreviousColumn(col.ParentColumn, col);
        }
        var i = columns.IndexOf(col);
        if (i - 1 >= 0)
        {
            return columns[i - 1];
        }
        return null;
    }

    TEditColumn PreviousColumn(TEditColumn parent, TEditColumn child)
    {
        var i = parent.ChildColumns.IndexOf(child);
        if (i - 1 >= 0)
        {
            return parent.ChildColumns[i - 1];
        }
        return PreviousColumn(parent);
    }


    public async Task Refresh()
    {
        await panel.Refresh();
    }

    public override void Dispose()
    {
        _itemChangeWatcher?.Dispose();
        _collectionChangeWatcher?.Dispose();
        _source?.Dispose();
    }

    public async Task Sort(TEditColumn col)
    {
        // With no source, sorting is skipped but the state change is still requested.
        if (_source != null)
        {
            // A pending edit is committed before the rows are reordered.
            CommintEdit();
            // ControlKey is passed through, and it also decides below whether other columns' sort
            // marks are kept.
            _source.Sort(col.Property, col.SortDirection, ControlKey, col.SortType);
            if (!ControlKey)
            {
                var sortpath = _source.CurrentSorts;
                // Only the first property column of each top-level column is checked. Any whose
                // Property is not in CurrentSorts has its sort cleared.
                var aa = columns.Select(c => c.PropertyColumns().FirstOrDefault());
                foreach (var n in aa)
                {
                    if (n is not null && !sortpath.Contains(n.Property))
                    {
                        n.ClearSort();
                    }
                }
            }
        }
        await RequestStateChange();
    }

    void CommintEdit()
    {
        CurrentColumn?.EndEdit(CurrentItem);
    }

    public bool IsSelected(IEditRow row)
    {
        // Membership uses the row objects' equality, not their items.
        return _selectedRows.Contains(row);
    }
}
