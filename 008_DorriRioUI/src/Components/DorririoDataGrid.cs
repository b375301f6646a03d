using System.Reflection;
using MudBlazor;
using MudBlazor.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Shell;
using Calteto.Repository;

namespace Dorririo.UI.Components;

/// <summary>
/// A MudDataGrid that remembers its layout (column widths, order, sorts, filters, grouping,
/// which rows are expanded) and the row selection, so flipping between tabs leaves the grid as
/// the user last arranged and read it.
/// </summary>
/// <remarks>
/// Everything the user does to the grid is read <b>after</b> the render that did it —
/// in <c>OnAfterRenderAsync</c> and <c>Dispose</c> — so each read comes from the component's own
/// state rather than from arguments.
/// </remarks>
[CascadingTypeParameter("T")]
public class DorririoDataGrid<T> : MudDataGrid<T> where T : class
{
    /// <summary>
    /// Attribute carrying every grid's unique keyboard scope. Ctrl+A and Esc run against
    /// <b>that</b> grid only — so two tabs, or a grid and a side list, never answer for each other.
    /// </summary>
    public const string SelectionKeysAttribute = "data-sc-grid-keys";

    /// <summary>
    /// Rendered on every grid so that the key handler can tell a single-selection grid plainly.
    /// </summary>
    public const string MultiSelectAttribute = "data-sc-multiselect";

    readonly Func<T, int, string> _wrappedClass;
    readonly EventCallback<DataGridRowClickEventArgs<T>> _wrappedClick;
    Func<T, int, string> _userClass;
    EventCallback<DataGridRowClickEventArgs<T>> _userClick;
    T _syncedCurrent;
    bool _hasSyncedCurrent;
    bool _applyingClick;
    // Whether the host bound CurrentItem at all.
    bool _currentItemSupplied;
    // Set by OnRowClickAsync when the click changed nothing, so no render follows.
    bool _skipClickRender;
    // Last row selected directly; shift+click selects from it. Tracked ourselves because
    // SelectedItems.LastOrDefault() is meaningless on a HashSet.
    T _anchor;

    DotNetObjectReference<SelectionKeysTarget> _selectionKeysReference;
    bool _selectionKeysBound;

    public DorririoDataGrid()
    {
        _wrappedClass = ComposeRowClass;
        // Built once, here, so the wrapper is always the same value and OnParametersSetAsync can
        // recognise it. QuietUnchangedRowClick is read only at construction, so an override must
        // not depend on parameters. A null receiver stops Blazor re-rendering after the callback,
        // which leaves OnQuietRowClickAsync to decide. The Factory form with this as receiver
        // re-renders this grid after every click.
        _wrappedClick = QuietUnchangedRowClick
            ? new EventCallback<DataGridRowClickEventArgs<T>>(null, new Func<DataGridRowClickEventArgs<T>, Task>(OnQuietRowClickAsync))
            : EventCallback.Factory.Create<DataGridRowClickEventArgs<T>>(this, OnRowClickAsync);
    }

    /// <summary>
    /// The grid's current row, owned by the host; the selection follows it.
    /// </summary>
    [Parameter] public T CurrentItem { get; set; }

    /// <summary>Fires whenever the grid publishes a selection and its current row.</summary>
    [Parameter] public EventCallback<T> CurrentItemChanged { get; set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Read before base assigns parameters, and again for every parameter set. A set without
        // CurrentItem clears the flag, so this grid then ignores the outside current row.
        _currentItemSupplied = parameters.TryGetValue<T>(nameof(CurrentItem), out _);
        return base.SetParametersAsync(parameters);
    }

    /// <summary>
    /// Wraps the host's row click and row class, then keeps the selection in step with
    /// the items and the current row.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // This grid decides selection in OnRowClickAsync; MudBlazor's own click selection would
        // apply a second, conflicting change.
        SelectOnRowClick = false;
        // Comparing with the wrapper keeps it from being captured as the host's handler, which
        // would make the click call itself.
        if (!RowClick.Equals(_wrappedClick))
            _userClick = RowClick;
        RowClick = _wrappedClick;

        // Same guard for the row class: capturing our own composer as the host's would recurse.
        if (RowClassFunc != _wrappedClass)
            _userClass = RowClassFunc;
        RowClassFunc = _wrappedClass;

        ApplySelectionKeyAttributes();
        await base.OnParametersSetAsync();

        // While a click is being published, the host's callbacks can push parameters back in.
        // Pruning or syncing then would run against a half-published selection.
        if (_applyingClick)
            return;
        // Prune before syncing, so the current row is checked against a selection that holds only
        // live items.
        await PruneSelectionToItemsAsync();
        if (_currentItemSupplied)
            await SyncCurrentFromOutsideAsync();
    }

    /// <summary>
    /// Row click for grids that settle unchanged clicks themselves: renders only when the click
    /// changed something.
    /// </summary>
    async Task OnQuietRowClickAsync(DataGridRowClickEventArgs<T> args)
    {
        _skipClickRender = false;
        await OnRowClickAsync(args);
        if (!_skipClickRender)
            StateHasChanged();
    }

    async Task OnRowClickAsync(DataGridRowClickEventArgs<T> args)
    {
        // Only a primary-button click on a real row changes selection. Every other click still
        // reaches the host handler below.
        var pointer = args.Item is not null && args.MouseEventArgs.Button == 0;
        if (pointer)
        {
            _applyingClick = true;
            try
            {
                var ctrl = args.MouseEventArgs.CtrlKey || args.MouseEventArgs.MetaKey;
                // Shift extends only in multi-selection. In single selection, shift+click acts as
                // a plain click.
                var range = MultiSelection && args.MouseEventArgs.ShiftKey;

                var next = range
                    ? MudDataGridSelection.ApplyRange(Selection, ShownRows(), _anchor, args.Item, ctrl)
                    : MudDataGridSelection.Apply(Selection, args.Item, ctrl);

                // A plain or ctrl click moves the anchor. A range keeps it, unless there was none
                // or the range dropped it.
                if (!range || _anchor is null || !next.Contains(_anchor))
                    _anchor = args.Item;

                // A ctrl-click can deselect the clicked row. Then any remaining row becomes
                // current, or null when nothing is left. The pick from a HashSet follows no
                // defined order.
                var current = next.Contains(args.Item) ? args.Item : next.FirstOrDefault();

                // Skip only when nothing observable changes: same set, same current already
                // published, and no host handler that expects a render.
                if (QuietUnchangedRowClick
                    && !_userClick.HasDelegate
                    && Selection is not null
                    && Selection.SetEquals(next)
                    && _hasSyncedCurrent
                    && ReferenceEquals(_syncedCurrent, current))
                {
                    // Nothing changed and nobody else listens; skip the render.
                    _skipClickRender = true;
                    return;
                }

                await PublishAsync(next, current);
            }
            finally
            {
                // Reset in finally, so a throwing callback cannot leave later parameter sets
                // skipping prune and sync.
                _applyingClick = false;
            }
        }

        // The host handler runs after the selection is published, so it sees the new state.
        await _userClick.InvokeAsync(args);
    }

    /// <summary>
    /// Whether a click that changes neither the selection nor the current row skips rendering.
    /// </summary>
    protected virtual bool QuietUnchangedRowClick => false;

    /// <summary>
    /// What the grid is showing, so shift+click can resolve a range.
    /// </summary>
    protected IReadOnlyList<T> ShownRows()
    {
        // Filtered rows first, so a range covers only what passed the filters; then all items;
        // empty when neither exists.
        return FilteredItems?.ToList() ?? Items?.ToList() ?? new List<T>();
    }

    /// <summary>
    /// The row menu acts on the row it was opened for; make that row the current one first.
    /// </summary>
    protected async Task SelectForRowMenuAsync(T item)
    {
        // Opening the menu on a row that is already selected keeps a multi-row selection intact.
        if (Selection is not null && Selection.Contains(item))
            return;

        _anchor = item;
        await PublishAsync(MudDataGridSelection.Apply(Selection, item, false), item);
        StateHasChanged();
    }

    async Task PublishAsync(HashSet<T> next, T current)
    {
        // Both properties point at one set before anyone is notified.
        Selection = next;
        SelectedItems = next;
        await SelectedItemsChanged.InvokeAsync(next);

        // Recorded before CurrentItemChanged, so the host echoing the value straight back is seen
        // as no change by SyncCurrentFromOutsideAsync.
        _syncedCurrent = current;
        _hasSyncedCurrent = true;
        CurrentItem = current;
        await CurrentItemChanged.InvokeAsync(current);
    }

    string ComposeRowClass(T item, int index)
    {
        // The selected class is emitted once and first, even if the host's class also names it.
        // Example: host "warn sc-datagrid-row-selected", row selected gives
        // "sc-datagrid-row-selected warn"; not selected gives "warn".
        var selected = Selection is not null && Selection.Contains(item);
        var user = _userClass?.Invoke(item, index);

        if (string.IsNullOrWhiteSpace(user))
            return selected ? "sc-datagrid-row-selected" : string.Empty;

        var parts = user.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Where(part => part != "sc-datagrid-row-selected");
        return string.Join(' ', selected
            ? parts.Prepend("sc-datagrid-row-selected")
            : parts);
    }

    /// <summary>
    /// Drops selected rows that are no longer among the items.
    /// </summary>
    async Task PruneSelectionToItemsAsync()
    {
        if (Items is null || Selection is null || Selection.Count == 0)
            return;

        // The existing comparer is passed through, so row identity stays the same rule after
        // pruning.
        var next = MudDataGridSelection.KeepRemaining(Selection, Items, Selection.Comparer);
        if (next.Count == Selection.Count)
            return;

        Selection = next;
        SelectedItems = next;
        await SelectedItemsChanged.InvokeAsync(next);
    }

    /// <summary>
    /// Empty is honoured exactly when the host supplied <see cref="CurrentItem"/>; a grid the
    /// host never wires up is told nothing and keeps what it has.
    /// </summary>
    async Task SyncCurrentFromOutsideAsync()
    {
        // The value this grid itself last published, coming back, is ignored.
        if (_hasSyncedCurrent && EqualityComparer<T>.Default.Equals(_syncedCurrent, CurrentItem))
            return;

        var previous = _syncedCurrent;
        var hadPrevious = _hasSyncedCurrent;
        _hasSyncedCurrent = true;
        _syncedCurrent = CurrentItem;

        // A null current clears the selection only when a non-null current was known before. A
        // first null, or a repeated one, leaves the rows selected.
        if (CurrentItem is null)
        {
            // Only forget rows when there was a current row before.
            if (!hadPrevious || previous is null || Selection is null || Selection.Count == 0)
                return;

            // The new empty set keeps the old comparer.
            var empty = new HashSet<T>(Selection.Comparer);
            Selection = empty;
            SelectedItems = empty;
            await SelectedItemsChanged.InvokeAsync(empty);
            return;
        }

        // A current row that is not among the items is not selected.
        if (Items is not null && !(Items as ICollection<T> ?? Items.ToList()).Contains(CurrentItem))
            return;

        // A current row that is already selected leaves any wider selection alone.
        if (Selection is not null && Selection.Contains(CurrentItem))
            return;

        var next = MudDataGridSelection.Apply(Selection, CurrentItem, false);
        Selection = next;
        SelectedItems = next;
        await SelectedItemsChanged.InvokeAsync(next);
    }

    /// <summary>Unique scope shared by DOM handlers and .NET selection logic for this grid.</summary>
    protected string GridKeysId => _selectionKeysId;

    /// <summary>Suppress keyboard selection while editing or on a non-selecting tab.</summary>
    protected virtual bool SelectionKeysBlocked => false;

    /// <summary>Unique per instance; scopes the DOM key handler to this grid.</summary>
    readonly string _selectionKeysId = Guid.NewGuid().ToString("N");

    void ApplySelectionKeyAttributes()
    {
        // When the host supplied its own value, the dictionary is copied first, so the host's
        // instance is not overwritten.
        if (UserAttributes.TryGetValue(SelectionKeysAttribute, out var supplied)
            && !Equals(supplied, _selectionKeysId))
        {
            UserAttributes = new Dictionary<string, object>(UserAttributes);
        }
        UserAttributes[SelectionKeysAttribute] = _selectionKeysId;
        UserAttributes[MultiSelectAttribute] = MultiSelection ? "true" : "false";
        // TryAdd keeps a host tabindex. A value of -1 lets focusGrid focus the element without
        // adding a tab stop.
        UserAttributes.TryAdd("tabindex", "-1");
    }

    /// <summary>Wire the DOM key handler to this grid instance's invokable methods.</summary>
    async Task BindSelectionKeysAsync()
    {
        if (_selectionKeysBound || JS is null)
            return;

        // Set before the await, so a second call made during it cannot bind twice. It stays set if
        // the call fails, so binding is not retried.
        _selectionKeysBound = true;
        _selectionKeysReference ??= DotNetObjectReference.Create(new SelectionKeysTarget(this));

        try
        {
            await JS.InvokeVoidAsync(
                "dorririoDataGridEdit.bindSelectionKeys",
                _selectionKeysId,
                _selectionKeysReference);
        }
        catch (Exception exception) when (
            exception is JSException or JSDisconnectedException or InvalidOperationException or TaskCanceledException)
        {
            // JS is unavailable during prerender or after a disconnect.
        }
    }

    /// <summary>Release this instance's DOM delegate when the Blazor component disposes.</summary>
    void UnbindSelectionKeys()
    {
        // Cleared first, so a second Dispose finds nothing to release.
        var reference = _selectionKeysReference;
        _selectionKeysReference = null;
        if (reference is null)
            return;

        // Dispose cannot await, so the unbind runs detached and disposes the reference when it
        // ends. A reference that was never bound is released at once.
        if (JS is not null && _selectionKeysBound)
            _ = UnbindSelectionKeysAsync(JS, reference);
        else
            reference.Dispose();
    }

    async Task UnbindSelectionKeysAsync(IJSRuntime js, DotNetObjectReference<SelectionKeysTarget> reference)
    {
        try
        {
            await js.InvokeVoidAsync(
                "dorririoDataGridEdit.unbindSelectionKeys",
                _selectionKeysId,
                reference);
        }
        catch (Exception)
        {
            // The circuit may already be gone.
        }
        finally
        {
            reference.Dispose();
        }
    }

    /// <summary>Empty selection to host, repaint rows deselected.</summary>
    public async Task ClearSelectionAsync()
    {
        // With no selection and no current row there is nothing to publish, so the host is not
        // notified.
        if (SelectionKeysBlocked || ((Selection == null || Selection.Count == 0) && CurrentItem is null))
            return;

        _anchor = null;
        await PublishAsync(MudDataGridSelection.Clear(Selection), null);
        StateHasChanged();
    }

    /// <summary>
    /// Ctrl+A: select every <i>visible</i> row. Under MudDataGrid pagination "visible" is the
    /// current page only, so that case uses <see cref="PageRows"/>.
    /// </summary>
    public async Task SelectAllShownAsync()
    {
        if (!MultiSelection || SelectionKeysBlocked) return;

        var rows = PageRows();
        var next = MudDataGridSelection.SelectAll(Selection, rows);
        // The current row survives select-all if it is among the selected rows; otherwise the
        // first row on the page becomes current.
        var current = CurrentItem is not null && next.Contains(CurrentItem)
            ? CurrentItem
            : rows.FirstOrDefault();

        if (_anchor is null || !next.Contains(_anchor))
            _anchor = current;

        await PublishAsync(next, current);
        StateHasChanged();
    }

    /// <summary>Rows on the current MudDataGrid page, or all shown rows when not paginated.</summary>
    protected IReadOnlyList<T> PageRows() =>
        PagerContent is not null
            ? GetItemsOfPage(CurrentPage, RowsPerPage).ToList()
            : ShownRows();

    /// <summary>The tab, when rendered under one; independent of CurrentItem. Null outside a tab.</summary>
    [CascadingParameter] public TabGridState GridState { get; set; }

    /// <summary>
    /// The grid's state key; else the markup id, else the row type. The type is the last resort
    /// only — every grid of a type shares it, so two of a type would share a layout.
    /// Hand every real grid its own key.
    /// </summary>
    [Parameter] public string GridStateKey { get; set; }

    string _stateKey = "";

    /// <summary>The grid's element id: the supplied one, else its state key.</summary>
    string _domId = "";

    [Inject] public IJSRuntime JS { get; set; }

    /// <summary>The grid's element id, used for scroll and focus.</summary>
    string DomId => _domId;

    protected override void OnInitialized()
    {
        // Only an id the host supplied counts; adopting our own as the key would let a second
        // grid over the same path inherit its saved layout.
        string markupId = null;
        if (UserAttributes.TryGetValue("id", out var value)
            && value is string id
            && id.Length > 0)
        {
            markupId = id;
        }

        // Resolved once; a GridStateKey that changes later does not move the grid to another
        // slice.
        _stateKey = ResolveStateKey(GridStateKey, markupId, typeof(T));
        if (markupId is null)
            UserAttributes["id"] = _stateKey;
        _domId = markupId ?? _stateKey;

        base.OnInitialized();
    }

    /// <summary>What names a grid's slice; explicit key, else supplied id, else the row type.</summary>
    internal static string ResolveStateKey(string gridStateKey, string markupId, Type rowType)
    {
        if (!string.IsNullOrWhiteSpace(gridStateKey))
            return gridStateKey;
        if (!string.IsNullOrWhiteSpace(markupId))
            return markupId;
        // Example: row type Ns.Outer+Row gives "sc-grid-Ns.Outer-Row".
        return "sc-grid-" + (rowType.FullName ?? rowType.Name).Replace('+', '-').Replace('`', '-');
    }

    /// <summary>Restore once real columns exist; quietly tolerate missing JS or tabs.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
            await BindSelectionKeysAsync();

        // Guarded by a flag, never by RenderedColumns.Count: a Count of 0 is before the first
        // render and after a genuine empty list alike, so counting cannot mean "not yet".
        _rendered = true;
        // Recaptured on every render, so columns that come and go are tracked.
        CaptureDeclaredColumnOrder();

        // Outside a tab nothing is restored or saved; only the preset order applies.
        if (GridState is null)
        {
            ApplyColumnOrderPreset();
            return;
        }

        var chrome = TabGridChrome.Read(GridState, _stateKey);
        // Widths, groups, sorts and filters are restored once, so later changes by the user are
        // not overwritten on each render.
        if (!_chromeApplied)
        {
            _chromeApplied = true;
            ApplyWidths(chrome.ColumnWidths);
            await ApplyGroupsAsync(chrome);
            await ApplySortsAsync(chrome.Sorts);
            ApplyFilters(chrome.Filters);
        }

        if (!_columnOrderApplied)
        {
            if (TryApplyColumnOrder(chrome.ColumnOrder))
            {
                _columnOrderApplied = true;
                ClearLoading();
                // A re-render is asked for only when a saved order could actually have moved
                // columns.
                if (chrome.ColumnOrder.Count > 0)
                    StateHasChanged();
            }
            else if (_orderAttempts < MaxOrderAttempts)
            {
                // RenderedColumns reconciles one render late; ask for that one.
                StateHasChanged();
            }
            else
            {
                // Give up rather than leave the grid dimmed.
                _columnOrderApplied = true;
                ClearLoading();
            }
        }

        // Selection and scroll wait for rows, since saved keys can only be matched against loaded
        // items.
        if (!_rowsApplied && HasRows())
        {
            _rowsApplied = true;
            await ApplyRowsAsync(chrome);
            ClearLoading();
        }

        // Read on every render, because the element may already be detached when Dispose saves.
        await RememberScrollAsync();

        // Runs last, after the saved order, on every render.
        ApplyColumnOrderPreset();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            UnbindSelectionKeys();

        // Saving needs at least one render; a grid disposed before that would save a slice with no
        // columns.
        if (disposing && _rendered && GridState is not null)
        {
            try
            {
                SaveChrome();
            }
            catch (Exception exception)
            {
                // Dispose must not throw; a failed save only loses this visit's layout.
                Console.WriteLine("Grid state save failed: " + exception.Message);
            }
        }

        base.Dispose(disposing);
    }

    async Task ApplyRowsAsync(TabGridChrome chrome)
    {
        ApplySelection(chrome.SelectedKeys);

        var shell = await ModuleAsync();
        // Scroll is written only when positive. Focus is always set once rows exist.
        if (shell is not null && chrome.ScrollTop > 0)
            await shell.InvokeVoidAsync("writeGridScroll", DomId, chrome.ScrollTop);
        if (shell is not null)
            await shell.InvokeVoidAsync("focusGrid", DomId);
    }

    void SaveChrome()
    {
        if (GridState is null)
            return;

        // Filters without a column name and rows without a key are left out, since neither could
        // be matched back on restore.
        var chrome = new TabGridChrome
        {
            Sorts = SortDefinitions.Values
                .OrderBy(sort => sort.Index)
                .Select(sort => new TabGridSort(sort.SortBy, sort.Descending, sort.Index))
                .ToList(),
            Filters = FilterDefinitions
                .Select(filter => new TabGridFilter(
                    filter.Column?.PropertyName ?? filter.Title ?? "",
                    filter.Operator,
                    filter.Value?.ToString()))
                .Where(filter => filter.Column.Length > 0)
                .ToList(),
            GroupKeys = RenderedColumns
                .Where(column => column.GetState(item => item.Grouping))
                .Select(ColumnKey)
                .Where(key => key.Length > 0)
                .ToList(),
            ExpandedGroupKeys = ReadExpandedGroups().ToList(),
            ColumnWidths = ReadWidths(),
            ColumnOrder = RenderedColumns.Select(ColumnKey).Where(key => key.Length > 0).ToList(),
            SelectedKeys = this.GetState(grid => grid.SelectedItems)
                ?.Select(RowKey)
                .Where(key => key is not null)
                .Cast<string>()
                .ToList() ?? [],
            ScrollTop = ReadScrollNow(),
        };

        chrome.Write(GridState, _stateKey);
    }

    bool TryApplyColumnOrder(IReadOnlyList<string> order)
    {
        // Counts every call, successful or not, toward the cap.
        _orderAttempts++;

        // An empty saved order succeeds at once.
        if (order.Count == 0)
            return true;

        if (RenderedColumns.Count == 0)
            return false;

        // At the cap, the order is applied even if the count never settled.
        if (_orderAttempts >= MaxOrderAttempts)
        {
            ApplyColumnOrder(order);
            return true;
        }

        // RenderedColumns follows the columns one render behind; re-check until stable.
        if (RenderedColumns.Count != _columnsSeen)
        {
            _columnsSeen = RenderedColumns.Count;
            return false;
        }

        ApplyColumnOrder(order);
        return true;
    }

    void ApplyColumnOrder(IReadOnlyList<string> order)
    {
        if (order.Count == 0 || RenderedColumns.Count == 0)
            return;

        var current = RenderedColumns.ToList();
        var keys = current.Select(ColumnKey).ToList();
        var merged = TabGridChrome.MergeColumnOrder(keys, order);
        // Only slots whose key is flagged movable change; the rest stay as they were.
        var movable = TabGridChrome.MovableColumnSlots(keys, order);
        var byKey = new Dictionary<string, Column<T>>();

        for (var i = 0; i < current.Count; i++)
        {
            if (movable[i])
                byKey[keys[i]] = current[i];
        }

        // Everything a caller may own, in the saved order, duplicates dropped.
        var ordered = new List<Column<T>>();
        var seen = new HashSet<string>();
        foreach (var key in merged)
        {
            // Empty keys and repeats are skipped, so each column is placed once.
            if (key.Length == 0 || !seen.Add(key))
                continue;

            if (byKey.TryGetValue(key, out var column))
                ordered.Add(column);
        }

        // Walk the old row and fill its movable slots with the movable columns in their
        // new order; everything on an unkeyed slot keeps its exact sequence and place.
        var next = 0;
        RenderedColumns.Clear();

        for (var i = 0; i < current.Count; i++)
        {
            RenderedColumns.Add(movable[i] ? ordered[next++] : current[i]);
        }
    }

    void ClearLoading()
    {
        if (!Loading)
            return;

        Loading = false;
        StateHasChanged();
    }

    void ApplyWidths(IReadOnlyDictionary<string, string> widths)
    {
        if (widths.Count == 0)
            return;

        foreach (var column in RenderedColumns)
        {
            var key = ColumnKey(column);
            if (key.Length == 0 || !widths.TryGetValue(key, out var pixels)
                || string.IsNullOrWhiteSpace(pixels))
            {
                continue;
            }

            // Example: "120" becomes "120px"; "120PX" is kept as it is.
            var value = pixels.EndsWith("px", StringComparison.OrdinalIgnoreCase)
                ? pixels
                : pixels + "px";
            // Equal min and max pin the width, so the content cannot stretch the column.
            var style = $"width:{value};min-width:{value};max-width:{value}";
            column.HeaderStyle = AppendStyle(column.HeaderStyle, style);
            column.CellStyle = AppendStyle(column.CellStyle, style);
            // Also sets the header cell's width, which ReadWidths reads back when saving.
            TrySetHeaderWidth(column, value);
        }
    }

    async Task ApplyGroupsAsync(TabGridChrome chrome)
    {
        if (chrome.GroupKeys.Count == 0 && chrome.ExpandedGroupKeys.Count == 0)
            return;

        // MudBlazor has no public grouping setter; reach SetGroupingAsync by reflection,
        // regroup once, then flip the expansions.
        var groupMethod = typeof(Column<T>).GetMethod(
            "SetGroupingAsync",
            BindingFlags.Instance | BindingFlags.NonPublic);

        foreach (var column in RenderedColumns)
        {
            var key = ColumnKey(column);
            if (!chrome.GroupKeys.Contains(key, StringComparer.Ordinal))
                continue;

            // Columns are flagged one by one, and the rows are regrouped once afterwards.
            if (groupMethod?.Invoke(column, [true]) is Task task)
                await task;
        }

        if (chrome.GroupKeys.Count > 0)
            GroupItems(false);

        foreach (var token in chrome.ExpandedGroupKeys)
        {
            if (!TabGridChrome.TrySplitGroupToken(token, out var title, out var itemKey))
            {
                continue;
            }

            // ItemsKey is the dictionary key that produced this group. ToggleGroupExpand
            // resolves the same GroupKeyPath against _groupExpansionsDict.
            var path = new GroupKeyPath([.. itemKey.Split('\u001E').Cast<object>()]);
            ToggleGroupExpand(title, path, true);
        }
    }

    async Task ApplySortsAsync(IReadOnlyList<TabGridSort> sorts)
    {
        if (sorts.Count == 0)
            return;

        // Applied in saved index order: the first sort replaces any sort, the rest extend it.
        var ordered = sorts.OrderBy(sort => sort.Index).ToList();

        for (var i = 0; i < ordered.Count; i++)
        {
            var sort = ordered[i];
            var column = FindColumn(sort.Field);
            var direction = sort.Descending ? SortDirection.Descending : SortDirection.Ascending;
            // A saved field without a column still keeps its place in the sort, with a null key.
            Func<T, object> sortBy = column?.SortBy ?? (_ => null);

            if (i == 0)
                await SetSortAsync(sort.Field, direction, sortBy, column?.Comparer);
            else
                await ExtendSortAsync(sort.Field, direction, sortBy, column?.Comparer);
        }
    }

    void ApplyFilters(IReadOnlyList<TabGridFilter> filters)
    {
        foreach (var filter in filters)
        {
            var column = FindColumn(filter.Column);
            if (column is null)
                continue;

            FilterDefinitions.Add(new FilterDefinition<T>
            {
                Title = column.Title,
                Column = column,
                Operator = filter.Operator,
                Value = CoerceFilterValue(column, filter.Value),
            });
        }
    }

    void ApplySelection(IReadOnlyCollection<string> keys)
    {
        if (keys.Count == 0 || Items is null)
            return;

        // Ordinal matching, the same comparison RowKey values were saved under.
        var wanted = new HashSet<string>(keys, StringComparer.Ordinal);
        var selected = new HashSet<T>(Items.Where(item =>
        {
            var key = RowKey(item);
            return key is not null && wanted.Contains(key);
        }));

        // When no saved key matches, the existing selection is kept.
        if (selected.Count == 0)
            return;

        Selection = selected;
        SelectedItems = selected;
    }

    /// <summary>MudBlazor exposes expansion only through a private dictionary.</summary>
    List<string> ReadExpandedGroups()
    {
        var field = typeof(MudDataGrid<T>).GetField(
            "_groupExpansionsDict",
            BindingFlags.Instance | BindingFlags.NonPublic);

        // When the private field is absent, no expansions are saved.
        if (field?.GetValue(this) is not System.Collections.IDictionary dictionary)
            return [];

        var expanded = new List<string>();
        foreach (System.Collections.DictionaryEntry entry in dictionary)
        {
            // Only groups expanded right now are kept; collapsed entries are skipped.
            if (entry.Value is not true)
                continue;

            var keyType = entry.Key.GetType();
            var title = keyType.GetProperty("Title")?.GetValue(entry.Key) as string;
            var itemKey = FormatGroupKey(keyType.GetProperty("ItemsKey")?.GetValue(entry.Key));

            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(itemKey))
                expanded.Add(TabGridChrome.GroupToken(title, itemKey));
        }

        return expanded;
    }

    Dictionary<string, string> ReadWidths()
    {
        var widths = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var column in RenderedColumns)
        {
            var key = ColumnKey(column);
            if (key.Length == 0)
                continue;

            var width = ReadHeaderWidth(column);
            if (width is > 0)
                widths[key] = Math.Round(width.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        return widths;
    }

    /// <summary>Last scroll position while the grid is attached to the DOM.</summary>
    double _scrollTop;

    double ReadScrollNow()
    {
        // Dispose cannot await, so a synchronous read is possible only on an in-process runtime.
        // Otherwise the last remembered position is used.
        if (_shellModule is { IsCompletedSuccessfully: true } && _shellModule.Result is IJSInProcessObjectReference inProcess)
        {
            try
            {
                return inProcess.Invoke<double>("readGridScroll", DomId);
            }
            catch (JSException)
            {
                return _scrollTop;
            }
        }

        return _scrollTop;
    }

    async Task RememberScrollAsync()
    {
        var module = await ModuleAsync();
        if (module is null)
            return;

        try
        {
            _scrollTop = await module.InvokeAsync<double>("readGridScroll", DomId);
        }
        catch (JSException)
        {
            // Keep the last position read while attached.
        }
    }

    async Task<IJSObjectReference> ModuleAsync()
    {
        if (JS is null)
            return null;

        try
        {
            // The task is reset on failure, so a later call tries the import again.
            _shellModule ??= JS.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/Dorririo.UI/shellTabs.js").AsTask();

            return await _shellModule;
        }
        catch (JSException)
        {
            _shellModule = null;
            return null;
        }
        catch (InvalidOperationException)
        {
            _shellModule = null;
            return null;
        }
    }

    bool HasRows() => Items?.Any() == true;

    Column<T> FindColumn(string name)
    {
        return string.IsNullOrEmpty(name)
            ? null
            : RenderedColumns.FirstOrDefault(column =>
                string.Equals(column.PropertyName, name, StringComparison.Ordinal)
                || string.Equals(column.Identifier, name, StringComparison.Ordinal)
                || string.Equals(column.Title, name, StringComparison.Ordinal));
    }

    static string ColumnKey(Column<T> column)
    {
        // A template column has no property, so its title keys it first, then its identifier.
        if (column is TemplateColumn<T>)
            return string.IsNullOrEmpty(column.Title)
                ? (string.IsNullOrEmpty(column.Identifier) ? "" : column.Identifier)
                : column.Title;

        if (!string.IsNullOrEmpty(column.PropertyName))
            return column.PropertyName;
        if (!string.IsNullOrEmpty(column.Identifier))
            return column.Identifier;

        return column.Title ?? "";
    }

    static string RowKey(T item)
    {
        // IDocument's Id is preferred, then any Id property. Null means the row cannot be saved as
        // selected.
        if (item is IDocument document && !string.IsNullOrEmpty(document.Id))
            return document.Id;

        var id = item.GetType().GetProperty("Id")?.GetValue(item)?.ToString();
        if (!string.IsNullOrEmpty(id))
            return id;

        return null;
    }

    static string AppendStyle(string style, string piece)
    {
        if (string.IsNullOrWhiteSpace(style))
            return piece;

        // Example: " color:red; " plus a width gives "color:red;width:…".
        return style.Trim().TrimEnd(';') + ";" + piece;
    }

    static object CoerceFilterValue(Column<T> column, string value)
    {
        if (value is null)
            return null;

        // The field type comes from the column, so the saved text is converted to what that column
        // filters on.
        var type = new FilterDefinition<T> { Column = column }.FieldType;

        if (type.IsBoolean && bool.TryParse(value, out var flag))
            return flag;
        // Invariant culture with any style: "1,234.5" parses to 1234.5m.
        if (type.IsNumber && decimal.TryParse(value, System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture, out var number))
            return number;

        return value;
    }

    /// <summary>
    /// The dictionary key is GroupKeyPath.GroupKey: the property value, or the property values
    /// joined with the unit separator when grouping by several columns.
    /// </summary>
    static string FormatGroupKey(object itemKey)
    {
        if (itemKey is null)
            return null;

        if (itemKey is string text)
            return text;

        if (itemKey is System.Collections.IEnumerable values)
        {
            var pieces = new List<string>();
            foreach (var value in values)
                pieces.Add(value?.ToString() ?? "");

            // An empty composite key gives null, so that group is not saved.
            return pieces.Count == 0 ? null : string.Join('\u001E', pieces);
        }

        return itemKey.ToString();
    }

    static double? ReadHeaderWidth(Column<T> column)
    {
        var header = typeof(Column<T>)
            .GetProperty("HeaderCell", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.GetValue(column);

        if (header is null)
            return null;

        return header.GetType().GetProperty("Width")?.GetValue(header) as double?;
    }

    static void TrySetHeaderWidth(Column<T> column, string pixels)
    {
        if (!double.TryParse(pixels.Replace("px", "", StringComparison.OrdinalIgnoreCase),
            System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var width))
            return;

        var header = typeof(Column<T>)
            .GetProperty("HeaderCell", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.GetValue(column);

        header?.GetType().GetProperty("Width")?.SetValue(header, width);
    }

    /// <summary>
    /// Per grid, so each import belongs to the grid's own circuit.
    /// </summary>
    Task<IJSObjectReference> _shellModule;
    bool _rendered;
    bool _chromeApplied;
    bool _columnOrderApplied;

    /// <summary>Columns exactly as declared, captured as they render.</summary>
    readonly List<Column<T>> _declaredColumnOrder = [];
    bool _rowsApplied;

    int _orderAttempts;

    /// <summary>
    /// -1 never equals a count, so the first check always waits one more render.
    /// </summary>
    int _columnsSeen = -1;

    /// <summary>
    /// Applies the element's own preset to the declared columns after every render.
    /// An empty preset is a no-op, so unkeyed use changes nothing.
    /// </summary>
    void ApplyColumnOrderPreset()
    {
        if (_declaredColumnOrder.Count == 0)
            return;

        // Keyed by a string Tag, else by Identifier, the way the call site names the column.
        var ordered = GridColumnOrder.Apply(
            _declaredColumnOrder,
            ColumnOrder,
            column => (column.Tag as string) ?? column.Identifier);

        // Unchanged order returns early; re-rendering here after every render would loop.
        if (RenderedColumns.SequenceEqual(ordered))
            return;

        RenderedColumns.Clear();
        RenderedColumns.AddRange(ordered);
        StateHasChanged();
    }

    void CaptureDeclaredColumnOrder()
    {
        // The preset may arrive after the columns; forget columns that have gone.
        if (ColumnOrder is null && _declaredColumnOrder.Count == 0)
            return;

        // Columns that are gone are dropped; new ones are added at the end, in render order.
        _declaredColumnOrder.RemoveAll(column => !RenderedColumns.Contains(column));

        foreach (var column in RenderedColumns)
        {
            if (!_declaredColumnOrder.Contains(column))
                _declaredColumnOrder.Add(column);
        }
    }

    /// <summary>
    /// The element's own column preset, by key as the call site names each column.
    /// </summary>
    [Parameter] public IReadOnlyList<string> ColumnOrder { get; set; }

    /// <summary>
    /// Bounds the "columns not yet reconciled" retry.
    /// </summary>
    const int MaxOrderAttempts = 8;

    /// <summary>Target of the DOM key handler; runs the grid's selection keys on its dispatcher.</summary>
    internal sealed class SelectionKeysTarget
    {
        readonly DorririoDataGrid<T> _grid;

        public SelectionKeysTarget(DorririoDataGrid<T> grid)
        {
            _grid = grid;
        }

        [JSInvokable]
        public Task ClearSelectionFromKeys() => _grid.InvokeAsync(_grid.ClearSelectionAsync);

        [JSInvokable]
        public Task SelectAllShownFromKeys() => _grid.InvokeAsync(_grid.SelectAllShownAsync);
    }
}
