/*
 * A MudBlazor-based grid that adds two things on top of DorririoDataGrid: a right-click row menu
 * that copies or exports rows to Excel, and a single-cell edit state machine. Each item gets a
 * small integer key, held weakly, that is written into its row's CSS class. The browser scripts
 * use that key to map a clicked or read <tr> back to its item, and they call back through
 * RowMenuTarget. An export takes values from the property columns through compiled expressions and
 * reads templated cells as on-screen text through JS; when rows are missing from the DOM, it
 * briefly turns off virtualization or paging and waits for OnAfterRenderAsync to signal the
 * repaint. SetParametersAsync rewrites the incoming parameters on every pass: the pinned item
 * order, a default page size, the combined row-class function and a trailing filler column. Begin,
 * commit and cancel all pass through EditItem, EditSession and the _finishing guard, and every
 * change bumps a per-row version so the row repaints.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Cards.Services.Files;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Extensions;
using Dorririo.UI.Shell;
using Calteto.Blazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// CascadingTypeParameter lets the column components placed inside this grid infer T from it, so
/// callers need not repeat the item type on each column.
/// </summary>
[CascadingTypeParameter(nameof(T))]
public class SylanexDataGrid<T> : DorririoDataGrid<T>, ISylanexEditGrid
    where T : class
{
    /// <summary>
    /// Prefix of the CSS class that carries each row's key, so the scripts can
    /// tie a given <c>&lt;tr&gt;</c> back to its item.
    /// </summary>
    public const string RowKeyClassPrefix = "sylanex-rk-";

    /// <summary>
    /// A stable key per item, held weakly, that the row's CSS class carries to
    /// the row-menu and row-reading scripts.
    /// </summary>
    private readonly ConditionalWeakTable<T, StrongBox<int>> _rowKeys = new();

    /// <summary>
    /// The hidden row menu, opened at the pointer on a right-click.
    /// </summary>
    private MudMenu? _rowMenu;

    /// <summary>
    /// The reference the row-menu script holds to call back in. It is created on the first bind,
    /// reused on retries, and disposed only by UnbindRowMenu.
    /// </summary>
    private DotNetObjectReference<RowMenuTarget>? _rowMenuReference;
    /// <summary>
    /// Set before the bind call is awaited, so a render that arrives meanwhile does not bind again.
    /// It stays true even when the script call failed.
    /// </summary>
    private bool _rowMenuBound;

    // Completed by OnAfterRenderAsync once the grid has rendered; the export
    // waits on it after switching the grid to render every row.
    private TaskCompletionSource? _renderedAll;

    /// <summary>
    /// The last <see cref="GridState"/> passed in, kept as a fallback for the
    /// export name.
    /// </summary>
    private TabGridState? _tabState;

    /// <summary>
    /// Memo for <see cref="PinnedItems"/>.
    /// </summary>
    private SylanexPinnedOrder.PinnedItems<T>? _pinnedItems;

    /// <summary>
    /// Bumped by every parameter set this grid receives.
    /// </summary>
    internal int RenderVersion { get; private set; }

    /// <summary>
    /// The caller's own row-class function, combined into the grid's row classes.
    /// </summary>
    private Func<T, int, string>? _callerRowClass;

    /// <summary>
    /// Optional services are resolved with GetService, so a host without a clipboard, snackbar or
    /// file-save service loses only that feature instead of failing to render.
    /// </summary>
    [Inject] private IServiceProvider MenuServices { get; set; } = default!;

    /// <summary>
    /// Keys start at 1 and grow by one for each new item reference. The table compares by
    /// reference, so two equal but distinct objects get different keys. For example, the first item
    /// asked for gets 1, the second gets 2, and the first asked again still gets 1.
    /// </summary>
    internal int RowKey(T item) =>
        _rowKeys.GetValue(item, _ => new StrongBox<int>(++_nextRowKey)).Value;

    /// <summary>
    /// Emitted only while the menu is on. Key 7 gives "sylanex-rk-7"; invariant culture keeps the
    /// digits plain, so ReadRowsAsync can parse them back.
    /// </summary>
    private string RowKeyClass(T item) =>
        ShowExcelMenu ? RowKeyClassPrefix + RowKey(item).ToString(System.Globalization.CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// Whether there is a selection for the row menu to act on. A null set
    /// reads the same as an empty one.
    /// </summary>
    private bool HasSelectedRows => SelectedItems is { Count: > 0 };

    /// <summary>
    /// An empty activator: the row menu is opened from code, never by a click
    /// on the menu itself.
    /// </summary>
    private static RenderFragment<MenuContext> HiddenMenuActivator => _ => _ => { };

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The clear-then-complete order means a later render cannot complete the same export
        // signal twice.
        await base.OnAfterRenderAsync(firstRender);
        var renderedAll = _renderedAll;
        if (renderedAll is not null)
        {
            _renderedAll = null;
            // TrySetResult tolerates a source that is already completed.
            renderedAll.TrySetResult();
        }

        // The row-menu script stays bound while the menu is shown, and is
        // unbound once it is turned off.
        if (ShowExcelMenu)
            await BindRowMenuAsync();
        else if (_rowMenuBound)
            UnbindRowMenu();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            UnbindRowMenu();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Binding is idempotent: nothing happens when already bound or when no JS runtime is
    /// available.
    /// </summary>
    private async Task BindRowMenuAsync()
    {
        if (_rowMenuBound || JS is null) return;

        _rowMenuBound = true;
        // ??= keeps the same reference across renders, so the script never holds two targets for
        // one grid.
        _rowMenuReference ??= DotNetObjectReference.Create(new RowMenuTarget(this));
        try
        {
            await JS.InvokeVoidAsync("dorririoDataGridEdit.bindRowMenu", GridKeysId, _rowMenuReference);
        }
        catch (Exception ex) when (
            ex is JSException or JSDisconnectedException
            or InvalidOperationException or TaskCanceledException)
        {
            // Right-click falls through to the browser's own menu.
        }
    }

    private void UnbindRowMenu()
    {
        // The fields are cleared before any await, so a render or Dispose that runs meanwhile sees
        // the menu as unbound, and a later bind creates a fresh reference.
        var reference = _rowMenuReference;
        var bound = _rowMenuBound;
        _rowMenuReference = null;
        _rowMenuBound = false;

        if (reference is null) return;

        // A reference the script was given must be unregistered before it is disposed. That
        // happens asynchronously, and the task is not awaited.
        if (JS is not null && bound)
        {
            _ = UnbindRowMenuAsync(JS, reference);
            return;
        }

        // Never bound: nothing registered the reference with the script.
        reference.Dispose();
    }

    private async Task UnbindRowMenuAsync(
        IJSRuntime js,
        DotNetObjectReference<RowMenuTarget> reference)
    {
        try
        {
            await js.InvokeVoidAsync("dorririoDataGridEdit.unbindRowMenu", GridKeysId, reference);
        }
        catch (Exception)
        {
            // Fire-and-forget disposal on a circuit that is already going away.
        }
        finally
        {
            // Disposed in finally, so the .NET side releases the reference whether or not the
            // unbind call reached the browser.
            reference.Dispose();
        }
    }

    /// <summary>
    /// Opens the row menu at the pointer for the row with the given key,
    /// selecting that row first. Called by the row-menu script through
    /// <see cref="RowMenuTarget"/>.
    /// </summary>
    public async Task OpenRowMenuAsync(int key, double clientX, double clientY)
    {
        if (!ShowExcelMenu) return;

        // The key is matched only among the rows currently shown. TryGetValue never creates keys,
        // so a row that was filtered out or paged away since the script captured its key simply
        // yields nothing.
        var item = ShownRows()
            .FirstOrDefault(row => _rowKeys.TryGetValue(row, out var boxed) && boxed.Value == key);
        if (item is null) return;

        // The row is selected before the rerender, so the menu's Copy item reads an up-to-date
        // HasSelectedRows when it is enabled or disabled.
        await SelectForRowMenuAsync(item);
        StateHasChanged();

        if (_rowMenu is null) return;

        // Button = 2: opened as a right-click at the given coordinates.
        await _rowMenu.OpenMenuAsync(new MouseEventArgs
        {
            ClientX = clientX,
            ClientY = clientY,
            PageX = clientX,
            PageY = clientY,
            Button = 2,
        }, false);
    }

    /// <summary>
    /// Copies the selected rows to the clipboard as tab-separated text, in
    /// on-screen order &mdash; the same slice and order as the export.
    /// </summary>
    public async Task CopySelectedToExcelAsync()
    {
        if (SelectedItems is not { Count: > 0 } selection) return;

        // Starting from the shown rows keeps the on-screen order. It also drops selected items
        // that are filtered out or on another page, so three selected rows with one hidden copy as
        // two.
        var rows = ShownRows().Where(selection.Contains).ToList();
        if (rows.Count == 0) return;

        var table = await BuildExportTableAsync(rows);
        var text = GridExport.ToTabSeparated(table);
        // A registered clipboard service is preferred, then one built over the JS runtime. The
        // result is null when neither exists.
        var clipboard = MenuServices.GetService<ClipboardService>()
            ?? (JS is null ? null : new ClipboardService(JS));

        try
        {
            // Thrown into the catch below, so a missing clipboard is reported through the same
            // error notification as a failed copy.
            if (clipboard is null)
                throw new InvalidOperationException("No clipboard in this host.");
            await clipboard.CopyToClipboardAsync(text);
            Notify(
                rows.Count == 1
                    ? "Copied 1 row. Paste it into Excel."
                    : $"Copied {rows.Count} rows. Paste them into Excel.",
                Severity.Success);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Notify("Copy to Excel failed: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Exports the shown rows to an .xlsx, in on-screen order, honoring sort,
    /// filter, page and visible columns.
    /// </summary>
    public async Task ExportToExcelAsync()
    {
        // Snapshot the slice before any await.
        var rows = ShownRows();
        // The name is also taken before the await, so both the sheet name and the file name match
        // the state at the moment of the click.
        var name = ExportFileBaseName();
        byte[] xlsx;
        try
        {
            var table = await BuildExportTableAsync(rows);
            // Building or writing errors become a notification, while cancellation still
            // propagates to the caller.
            xlsx = GridXlsxWriter.Write(table, name);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Notify("Export to Excel failed: " + ex.Message, Severity.Error);
            return;
        }

        // The workbook is built before checking for a save service, so a host without one still
        // reports any build error first.
        if (MenuServices.GetService<IFileSaveService>() is not { } files)
        {
            Notify("Export to Excel is not available here.", Severity.Warning);
            return;
        }

        // The default file name comes from the base name and today's date. The MIME type is the
        // standard one for .xlsx workbooks.
        var result = await files.SaveAsync(
            GridExport.FileName(name, DateTime.Today),
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            xlsx);

        // Saved and Downloaded report the row count taken at the click. Failed shows the service's
        // own error text.
        switch (result.Status)
        {
            case FileSaveStatus.Saved:
                Notify($"Saved {rows.Count} rows to {result.Location}", Severity.Success);
                break;
            case FileSaveStatus.Downloaded:
                Notify($"Downloaded {result.Location} ({rows.Count} rows).", Severity.Success);
                break;
            case FileSaveStatus.Failed:
                Notify("Export to Excel failed: " + result.Error, Severity.Error);
                break;
        }
    }

    /// <summary>
    /// The base for the export's sheet name and default file name: an explicit
    /// <see cref="ExportName"/>, else the grid state's title, else the
    /// GridStateKey, else the grid's id attribute, else the item type's name.
    /// </summary>
    /// <remarks>
    /// An id with the synthesized grid prefix is not used.
    /// </remarks>
    internal string ExportFileBaseName()
    {
        if (!string.IsNullOrWhiteSpace(ExportName))
            return ExportName;

        // The GridState parameter wins. Otherwise the last TabGridState seen in SetParametersAsync
        // is used.
        var state = GridState ?? _tabState;
        if (!string.IsNullOrWhiteSpace(state?.Title))
            return state.Title;

        if (!string.IsNullOrWhiteSpace(GridStateKey))
            return GridStateKey;

        // An id is used only when it is a non-empty string that does not start with the
        // synthesized "sc-grid-" prefix. For example, "orders" is used, while "sc-grid-12" falls
        // through to the type name.
        if (UserAttributes.TryGetValue("id", out var id)
            && id is string text
            && text.Length > 0
            && !text.StartsWith("sc-grid-", StringComparison.Ordinal))
            return text;

        return typeof(T).Name;
    }

    /// <summary>
    /// Without a snackbar service, the message is dropped.
    /// </summary>
    private void Notify(string message, Severity severity) =>
        MenuServices.GetService<ISnackbar>()?.Add(message, severity);

    /// <summary>
    /// The visible columns in their rendered order, without the selection,
    /// hierarchy and filler columns.
    /// </summary>
    internal IReadOnlyList<GridExportColumn<T>> ExportColumns()
    {
        var columns = new List<GridExportColumn<T>>();
        var index = 0;

        // RenderedColumns gives the on-screen order, which is also the order of the cells that the
        // DOM read returns.
        foreach (var column in RenderedColumns)
        {
            if (column.GetState(c => c.Hidden))
                continue;

            // Every visible column holds a position, including the ones left
            // out of the export.
            var position = index++;

            // The position is taken before the skip, so the indexes line up with the DOM cells.
            // For columns Select, Name, hidden Age, Price and filler, the positions are 0, 1,
            // skipped, 2 and 3, and only Name (1) and Price (2) are exported.
            if (column is SelectColumn<T> or HierarchyColumn<T>
                || column.HeaderClass == "sylanex-grid-filler")
                continue;

            // The title is preferred, then the property name. A column with neither is left out,
            // and it does not shift later positions, since its position was already taken.
            var header = !string.IsNullOrWhiteSpace(column.Title) ? column.Title : column.PropertyName;
            if (string.IsNullOrWhiteSpace(header))
                continue;

            // A column that is not a property column gets no reader, markup or format, so its text
            // can only come from the DOM read.
            columns.Add(PropertyAccess(column, header, position) ?? new(header, position, null, null, null));
        }

        return columns;
    }

    /// <summary>
    /// A <see cref="PropertyColumn{T,TProp}"/>'s property getter, compiled once
    /// per expression and boxed.
    /// </summary>
    private static readonly ConditionalWeakTable<LambdaExpression, Func<T, object?>> CompiledProperties = new();

    /// <summary>
    /// Reflection is used because a PropertyColumn has a second type argument that this class
    /// cannot name. Any other column type returns null.
    /// </summary>
    private static GridExportColumn<T>? PropertyAccess(Column<T> column, string header, int index)
    {
        var type = column.GetType();
        if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(PropertyColumn<,>))
            return null;

        if (type.GetProperty("Property")?.GetValue(column) is not LambdaExpression lambda)
            return null;

        // The compiled getter is cached per expression instance and held weakly.
        // Expression.Convert boxes value-type results, so one Func<T, object?> shape fits every
        // property type.
        var read = CompiledProperties.GetValue(
            lambda,
            l => Expression.Lambda<Func<T, object?>>(Expression.Convert(l.Body, typeof(object)), l.Parameters).Compile());

        var format = type.GetProperty("Format")?.GetValue(column) as string;
        var culture = column.Culture;

        // A cell template owns its own markup, so its text cannot be rebuilt
        // from the property.
        Func<T, string>? markup = column.CellTemplate is null
            ? item => GridExportBuilder.FormatValue(read(item), format, culture)
            : null;

        return new GridExportColumn<T>(header, index, read, markup, format);
    }

    private async Task<GridExportTable> BuildExportTableAsync(IReadOnlyList<T> rows)
    {
        var columns = ExportColumns();

        // RowKey is passed so the builder can match each row to its entry in the DOM text read.
        return GridExportBuilder.Build(columns, rows, RowKey, await ReadRenderedRowsAsync(rows, columns));
    }

    /// <summary>
    /// Reads the text each row is showing on screen, for the columns that own
    /// their markup. When rows are missing from the DOM, the grid briefly stops
    /// virtualizing (and, for a paged grid, shows every row on one page), reads
    /// again, and then restores the original settings.
    /// </summary>
    private async Task<IReadOnlyDictionary<int, string[]>> ReadRenderedRowsAsync(
        IReadOnlyList<T> rows,
        IReadOnlyList<GridExportColumn<T>> columns)
    {
        // With no JS runtime or no rows, the export relies on the property values alone.
        if (JS is null || rows.Count == 0)
            return new Dictionary<int, string[]>();

        // Read before any await: the snapshot of the rows the export covers.
        var keys = rows.Select(RowKey).ToArray();
        var read = await ReadRowsAsync(keys);
        // The read is final when every column has a display function or every key came back. For
        // example, 50 keys with 50 rows read returns at once, with no repaint.
        if (!columns.Any(column => column.Display is null)
            || read.Count >= keys.Length)
            return read;

        // These originals are restored in the finally block below.
        var originalVirtualize = Virtualize;
        var originalPage = CurrentPage;
        var originalRowsPerPage = RowsPerPage;
        var shown = ShownRows().Count;
        // Paging is clamped only for a client-side pager (a pager is present and there is no
        // server data callback) that shows more rows than fit on one page.
        var clamp = PagerContent is not null
            && ServerData is null
            && VirtualizeServerData is null
            && shown > originalRowsPerPage;
        // Neither change would put more rows into the DOM, so the partial read stands.
        if (!originalVirtualize && !clamp)
            return read;

        // Created before the rerender is requested, so OnAfterRenderAsync completes it.
        // RunContinuationsAsynchronously keeps this method's continuation off the render
        // callback's stack.
        _renderedAll = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var repainted = _renderedAll.Task;

        try
        {
            if (originalVirtualize)
                Virtualize = false;

            // The page size is raised to the shown count, so every row fits on one page. For
            // example, 120 rows at 50 per page become 120 per page.
            if (clamp)
                await SetRowsPerPageAsync(shown, true);

            StateHasChanged();
            // The read proceeds after the repaint or after 10 seconds, whichever comes first, so a
            // render that never arrives cannot hang the export.
            await Task.WhenAny(repainted, Task.Delay(TimeSpan.FromSeconds(10)));
            read = await ReadRowsAsync(keys);
        }
        finally
        {
            // Restoring in finally puts back the user's view even when the second read throws.
            if (originalVirtualize)
                Virtualize = true;

            if (clamp)
            {
                // The page size is put back first and then the page index, so the user returns to
                // the page they were on.
                await SetRowsPerPageAsync(originalRowsPerPage, false);
                CurrentPage = originalPage;
            }

            StateHasChanged();
        }

        return read;
    }

    /// <summary>
    /// One snapshot read, keyed by row key: the row's visible cells, first
    /// cell first. A row the DOM does not hold is simply absent.
    /// </summary>
    private async Task<Dictionary<int, string[]>> ReadRowsAsync(int[] keys)
    {
        try
        {
            // The script returns one string array per row found, with the key first and the
            // visible cell texts after it.
            var result = await JS!.InvokeAsync<string[][]>("dorririoDataGridEdit.readGridRows", GridKeysId, keys) ?? Array.Empty<string[]>();
            var read = new Dictionary<int, string[]>();
            // Rows that are empty, or whose first entry is not a plain unsigned integer, are
            // skipped, and a duplicate key keeps the last row. For example, ["7","Alice","12"]
            // becomes read[7] = ["Alice","12"].
            foreach (var row in result)
                if (row is { Length: > 0 }
                    && int.TryParse(row[0], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var key))
                    read[key] = row[1..];
            return read;
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException
            or InvalidOperationException or TaskCanceledException)
        {
            // No rows; the export still carries its values.
            return new();
        }
    }

    /// <summary>
    /// Per-row repaint counters, bumped whenever a row's edit state changes,
    /// keyed by reference.
    /// </summary>
    private readonly Dictionary<T, int> _rowVersions = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// A row that was never bumped reads as version 0.
    /// </summary>
    internal int RowVersion(T item) => _rowVersions.TryGetValue(item, out var version) ? version : 0;

    private void RepaintRow(T? item)
    {
        if (item is null) return;
        // Bumping the version changes the row's value, which forces that row to rerender. For
        // example, 0 becomes 1 on the first edit change.
        _rowVersions[item] = RowVersion(item) + 1;
    }

    public SylanexDataGrid()
    {
        // These are defaults only: a caller's parameters are applied later by SetParametersAsync
        // and override them.
        Dense = true;
        Hover = true;
        Elevation = 0;
        Square = true;
        MultiSelection = true;
        Height = "100%";
        FixedHeader = true;
        FixedFooter = true;
        HorizontalScrollbar = true;
        Breakpoint = Breakpoint.None;
    }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Counts every parameter pass, including cascaded-only ones, since it runs before anything
        // else.
        RenderVersion++;
        if (parameters.TryGetValue<TabGridState>(nameof(GridState), out var state))
            _tabState = state;

        // The caller's function is remembered here, because the outgoing parameters below replace
        // it with EditingRowClass.
        if (parameters.TryGetValue<Func<T, int, string>>(nameof(RowClassFunc), out var caller))
            _callerRowClass = caller;

        // Copied into a mutable dictionary so parameters can be removed, replaced or added before
        // they are passed to the base grid.
        var values = parameters.ToDictionary().ToDictionary(pair => pair.Key, pair => pair.Value);
        // The tab's state arrives cascaded; handed on as a plain value it would be taken for an unmatched attribute.
        if (values.Remove(nameof(GridState)))
            GridState = _tabState;

        // With a pin order, the items are handed on in pinned order.
        parameters.TryGetValue(nameof(PinnedOrder), out Func<T, int>? order);

        // Replaced only when Items arrive as IEnumerable<T> and a pin order is set. The memo keeps
        // the same wrapper instance while neither changes.
        if (values.TryGetValue(nameof(Items), out var supplied) && supplied is IEnumerable<T> items && order is not null)
            values[nameof(Items)] = PinnedItems(items, order);

        // TryAdd keeps a caller's page size. Otherwise 10000 rows per page is the default.
        values.TryAdd(nameof(RowsPerPage), 10000);
        // Always set, so the editing and row-key classes are present even when the caller gives no
        // row-class function.
        values[nameof(RowClassFunc)] = new Func<T, int, string>(EditingRowClass);

        if (parameters.TryGetValue<RenderFragment>(nameof(Columns), out var columns))
        {
            // A trailing, empty filler column after the caller's columns.
            values[nameof(Columns)] = new RenderFragment(builder =>
            {
                // The caller's columns render first, so the filler is always the last rendered
                // column.
                builder.AddContent(0, columns);
                builder.OpenComponent<TemplateColumn<T>>(1);
                builder.AddAttribute(2, nameof(TemplateColumn<T>.Sortable), false);
                builder.AddAttribute(3, nameof(TemplateColumn<T>.Filterable), false);
                builder.AddAttribute(4, nameof(TemplateColumn<T>.Editable), false);
                builder.AddAttribute(5, nameof(TemplateColumn<T>.ShowColumnOptions), false);
                builder.AddAttribute(6, nameof(TemplateColumn<T>.HeaderClass), "sylanex-grid-filler");
                builder.AddAttribute(7, nameof(TemplateColumn<T>.CellClass), "sylanex-grid-filler");
                builder.AddAttribute(8, nameof(TemplateColumn<T>.FooterClass), "sylanex-grid-filler");
                // The empty cell and footer templates render nothing, and ExportColumns skips this
                // column by its header class.
                builder.AddAttribute(9, nameof(TemplateColumn<T>.CellTemplate), (RenderFragment<CellContext<T>>)(_ => _ => { }));
                builder.AddAttribute(10, nameof(TemplateColumn<T>.FooterTemplate), (RenderFragment<FooterContext<T>>)(_ => _ => { }));
                builder.CloseComponent();
            });
        }

        return base.SetParametersAsync(ParameterView.FromDictionary(values));
    }

    // The MudBlazor grid itself, with the pin order applied to its sort.
    private RenderFragment NativeGrid => builder =>
    {
        // The pin order is applied to the sort definitions on every render of the native grid, so
        // the pinned rows keep their place whatever sort the user chose.
        SylanexPinnedOrder.Apply(SortDefinitions, PinnedOrder);

        base.BuildRenderTree(builder);
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This registration receives the grid itself, which lets it know when this grid has an
        // open edit.
        builder.OpenComponent<SylanexOpenEditsRegistration>(0);
        builder.AddComponentParameter(1, "Grid", this);
        builder.CloseComponent();

        builder.OpenComponent<SylanexRowEditGate>(3);
        // The gate learns whether an edit is open and can commit or cancel it through the grid's
        // own methods.
        builder.AddComponentParameter(4, "Editing", EditItem is not null);
        builder.AddComponentParameter(5, "Commit", EventCallback.Factory.Create(this, new Func<Task>(CommitEditAsync)));
        builder.AddComponentParameter(6, "Cancel", EventCallback.Factory.Create(this, new Func<Task>(CancelEditAsync)));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(gate =>
        {
            // Cells and columns below can reach this grid, and its edit state, through the
            // cascading value.
            gate.OpenComponent<CascadingValue<SylanexDataGrid<T>>>(8);
            gate.AddComponentParameter(9, "Value", this);
            gate.AddComponentParameter(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "sylanex-grid sylanex-align-" + CellVerticalAlign.ToString().ToLowerInvariant());
                content.AddContent(14, NativeGrid);
                content.CloseElement();
            }));
            gate.CloseComponent();
        }));
        builder.CloseComponent();

        if (ShowExcelMenu)
        {
            builder.OpenComponent<MudMenu>(15);
            builder.AddComponentParameter(16, "PositionAtCursor", true);
            builder.AddComponentParameter(17, "Dense", true);
            // With an empty activator and a zero-size style, the menu can only be opened from
            // OpenRowMenuAsync.
            builder.AddComponentParameter(18, "ActivatorContent", HiddenMenuActivator);
            builder.AddComponentParameter(19, "Class", "sylanex-row-menu");
            builder.AddComponentParameter(20, "Style", "position:absolute;width:0;height:0;overflow:hidden;");
            builder.AddComponentParameter(21, "aria-label", "Row menu");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<MudMenuItem>(23);
                menu.AddComponentParameter(24, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>");
                // Disabled when nothing is selected, which matches CopySelectedToExcelAsync
                // returning early in that case.
                menu.AddComponentParameter(25, "Disabled", !HasSelectedRows);
                menu.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CopySelectedToExcelAsync)));
                menu.AddAttribute(27, "ChildContent", (RenderFragment)(item => item.AddContent(28, "Copy to Excel")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(30);
                menu.AddComponentParameter(31, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M18,15v3H6v-3H4v3c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2v-3H18z M17,11l-1.41-1.41L13,12.17V4h-2v8.17L8.41,9.59L7,11l5,5 L17,11z\"/></g>");
                menu.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ExportToExcelAsync)));
                menu.AddAttribute(33, "ChildContent", (RenderFragment)(item => item.AddContent(34, "Export to Excel")));
                menu.CloseComponent();
            }));
            // The captured reference is what OpenRowMenuAsync opens. It stays null when the menu
            // is not rendered.
            builder.AddComponentReferenceCapture(35, value => _rowMenu = (MudMenu)value);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// A per-row pin order, applied to the items and to the grid's sort.
    /// </summary>
    [Parameter]
    public Func<T, int>? PinnedOrder { get; set; }

    /// <summary>
    /// Memoised <see cref="SylanexPinnedOrder.PinnedItems{T}"/>: rebuilt only when
    /// the source or the order changes.
    /// </summary>
    private IEnumerable<T> PinnedItems(IEnumerable<T> source, Func<T, int> order)
    {
        // The wrapper is reused when the source is the same reference and the delegate is equal
        // (same method and target). Anything else builds a new one.
        if (_pinnedItems is null || !ReferenceEquals(_pinnedItems.Source, source) || !Equals(_pinnedItems.Order, order))
            _pinnedItems = new(source, order);
        return _pinnedItems;
    }

    /// <summary>Vertical alignment of the cell content.</summary>
    [Parameter] public SylanexCellVerticalAlign CellVerticalAlign { get; set; }
    /// <summary>
    /// When true, rows carry key classes, the script is bound and the menu renders. Switching it to
    /// false unbinds the script on the next render.
    /// </summary>
    [Parameter] public bool ShowExcelMenu { get; set; } = true;

    /// <summary>
    /// The base name for an export's sheet and default file.
    /// </summary>
    [Parameter] public string? ExportName { get; set; }

    /// <summary>Whether cells can be edited.</summary>
    [Parameter] public bool CanEdit { get; set; }

    /// <summary>
    /// Fires after a commit whose edit session reports changes.
    /// </summary>
    [Parameter] public EventCallback<T> ItemCommitted { get; set; }

    /// <summary>
    /// ItemCanceled fires with the row after an open edit is cancelled and cleared. DeleteRequested
    /// receives the rows chosen for deletion; the grid itself removes nothing.
    /// </summary>
    [Parameter] public EventCallback<T> ItemCanceled { get; set; }
    [Parameter] public EventCallback<IReadOnlyList<T>> DeleteRequested { get; set; }

    /// <summary>
    /// Called with the row that enters edit mode, and with <c>null</c> when the
    /// edit ends.
    /// </summary>
    [Parameter] public Action<T?>? EditRowChanged { get; set; }

    public T? EditItem { get; private set; }
    public string? EditField { get; private set; }

    /// <summary>
    /// The edit session over the current row, or <c>null</c> when nothing is
    /// being edited.
    /// </summary>
    public SylanexEditSession? EditSession { get; private set; }

    /// <summary>
    /// Holds the last key handed out, so the first key is 1.
    /// </summary>
    private int _nextRowKey;

    public bool HasOpenEdit => EditItem is not null;

    // Set while a commit is running, so it cannot be re-entered.
    private bool _finishing;

    /// <summary>
    /// Selection keys are blocked both during an edit and during a commit, so the selected row
    /// cannot move under an open cell.
    /// </summary>
    protected override bool SelectionKeysBlocked => EditItem is not null || _finishing;

    protected override bool QuietUnchangedRowClick => true;

    /// <summary>
    /// Non-empty parts are joined with spaces. For example, a caller class "warn" on the edited row
    /// with key 3 gives "warn sylanex-row-editing sylanex-rk-3".
    /// </summary>
    private string EditingRowClass(T item, int index) => string.Join(" ",
        new[]
        {
            _callerRowClass?.Invoke(item, index),
            ReferenceEquals(item, EditItem) ? "sylanex-row-editing" : null,
            RowKeyClass(item)
        }.Where(s => !string.IsNullOrEmpty(s)));

    public async Task DeleteSelectedAsync()
    {
        // The open edit is cancelled first, so a row being deleted is never left in edit mode.
        await CancelEditAsync();

        var selection = SelectedItems;
        var current = CurrentItem;
        // A null Items is treated as empty. ForDelete then picks from the selection, the current
        // row and the rows.
        var rows = Items ?? Array.Empty<T>();
        var toDelete = MudDataGridSelection.ForDelete(selection, current, rows).ToArray();
        if (toDelete.Length == 0) return;
        await DeleteRequested.InvokeAsync(toDelete);
    }

    //── Edit state machine ───────────────────────────────────────────
    public bool IsEditing(T item, string field) => ReferenceEquals(item, EditItem) && EditField == field;

    protected override async Task OnParametersSetAsync()
    {
        // An edit whose row is gone, or whose grid no longer edits, is dropped.
        if (EditItem is not null && (!CanEdit || Items is not null && !Items.Contains(EditItem)))
        {
            EditSession?.Cancel();
            ClearEdit();
        }

        // Counters for rows that left Items are pruned, so the dictionary does not keep removed
        // rows alive.
        if (_rowVersions.Count > 0 && Items is not null)
        {
            foreach (var row in _rowVersions.Keys.Where(row => !Items.Contains(row)).ToList())
                _rowVersions.Remove(row);
        }

        await base.OnParametersSetAsync();
    }

    public async Task BeginEditAsync(T item, string field)
    {
        if (!CanEdit) return;
        // A request to edit the cell already open has nothing to change.
        if (IsEditing(item, field)) return;

        // Commit any open edit first, so switching cells doesn't drop it. A
        // commit that keeps the edit open leaves EditItem set, and the new edit
        // is not opened.
        await CommitEditAsync();

        // A declined commit leaves EditItem set, and the requested cell is not opened.
        if (EditItem is not null) return;

        EditItem = item;
        EditField = field;

        // The session's Finish points back to CommitEditAsync, so the session can end its own edit
        // through the same guarded path.
        EditSession = new()
        {
            Finish = CommitEditAsync,
        };

        EditRowChanged?.Invoke(item);
        RepaintRow(item);
        StateHasChanged();
    }

    /// <summary>
    /// Commits the open edit: the session resolves it, the row repaints, and
    /// <see cref="ItemCommitted"/> fires when something changed. A session that
    /// declines the commit keeps the edit open.
    /// </summary>
    public async Task CommitEditAsync()
    {
        // Don't intercept while a commit is already underway.
        if (_finishing || EditItem is null) return;

        // Set for the whole commit, so a Finish callback or a cancel that arrives during the await
        // returns at once.
        _finishing = true;
        try
        {
            // A session that declines keeps the edit open. The row still repaints so it can show
            // the session's current state.
            if (EditSession is { } session && !await session.CommitAsync())
            {
                RepaintRow(EditItem);
                StateHasChanged();
                return;
            }

            var item = EditItem;
            // HasChanges is read before ClearEdit discards the session.
            var fire = EditSession?.HasChanges is true;

            RepaintRow(item);
            // The edit is cleared before ItemCommitted fires, so the handler sees no open edit and
            // can begin a new one.
            ClearEdit();

            if (fire)
                await ItemCommitted.InvokeAsync(item);

            StateHasChanged();
        }
        finally
        {
            _finishing = false;
        }
    }

    /// <summary>
    /// Resolves the open edit for a save without ending it. Returns
    /// <c>true</c> when there is nothing to resolve.
    /// </summary>
    public async Task<bool> ResolveForSaveAsync()
    {
        // Don't intercept while a commit is already underway.
        if (_finishing || EditItem is null || EditSession is null) return true;

        var item = EditItem;
        // The edit stays open. Only the row's repaint and the session's answer come from here.
        var resolved = await EditSession.ResolveForSaveAsync(true);

        RepaintRow(item);
        StateHasChanged();

        return resolved;
    }

    public async Task CancelEditAsync()
    {
        // Don't intercept while a commit is already underway, and don't repaint
        // rows that aren't in edit mode.
        if (EditItem is null || _finishing) return;

        var item = EditItem;

        // The session is cancelled before the edit is cleared, while it is still reachable.
        EditSession?.Cancel();
        RepaintRow(item);
        ClearEdit();

        // Fires after the edit is cleared, with the row that was being edited.
        await ItemCanceled.InvokeAsync(item);
        StateHasChanged();
    }

    private void ClearEdit()
    {
        var wasEditing = EditItem is not null;
        EditItem = null;
        EditField = null;
        EditSession = null;
        // Only an edit that was actually open reports null, so a repeated clear never notifies
        // twice.
        if (wasEditing) EditRowChanged?.Invoke(null);
    }

    /// <summary>
    /// The object the row-menu script calls back into on a right-click.
    /// </summary>
    internal sealed class RowMenuTarget
    {
        private SylanexDataGrid<T> _grid;

        public RowMenuTarget(SylanexDataGrid<T> grid)
        {
            _grid = grid;
        }

        /// <summary>
        /// The script calls in outside the renderer's context. InvokeAsync moves the call onto it
        /// before the grid's state is touched.
        /// </summary>
        [JSInvokable]
        public Task OpenRowMenu(int key, double clientX, double clientY) =>
            _grid.InvokeAsync(() => _grid.OpenRowMenuAsync(key, clientX, clientY));
    }
}
