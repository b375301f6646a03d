/*
 * Renders the quick-search home page as a hand-built Blazor render tree and passes all search
 * state and actions to the view model exposed as VM. On the first render it imports a JavaScript
 * module and calls its "install" export, then loads recent items if VM is not yet loaded.
 * DisposeAsync calls "uninstall" and disposes that module. BuildRenderTree draws the search bar,
 * the status area and the results, in that order. Results are grouped by document type, and each
 * row sits inside a right-click menu. _rowKeysDisposed keeps the async install and the disposal
 * from both owning the module.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI;

/// <summary>
/// Every visit to the root route requires an authorized user.
/// </summary>
[Authorize]
[Route("/")]
public class HomePage : InjectedViewModelComponentBase<QuickSearchViewModel>, IAsyncDisposable
{
    /// <summary>
    /// Path passed to the JavaScript "import" call. The two names below are the exports invoked on
    /// the returned module reference.
    /// </summary>
    private const string RowKeyModule = "./_content/Dorririo.UI/Pages/HomePage.razor.js";
    private const string InstallRowKeys = "install";
    private const string UninstallRowKeys = "uninstall";

    /// <summary>
    /// Inserted verbatim through AddMarkupContent, so it is raw HTML and is not escaped.
    /// </summary>
    private const string BrandMarkup =
        "<div class=\"qs-brand\"><img src=\"images/Dorririo72.png\" alt=\"Dorririo\">\r\n        <h1>DorriRio</h1></div>\r\n\r\n    ";

    /// <summary>
    /// Path-only SVG content passed as the Icon parameter of MudBlazor components, which supply the
    /// enclosing svg element. FolderSvg is a complete svg element, so it is emitted as a
    /// MarkupString instead.
    /// </summary>
    private const string ClearIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    private const string SearchIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    private const string CheckIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";

    private const string OpenIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";

    private const string TakeoffIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M6.36,18.78L6.61,21l1.62-1.54l2.77-7.6c-0.68-0.17-1.28-0.51-1.77-0.98L6.36,18.78z\"/><path d=\"M14.77,10.88c-0.49,0.47-1.1,0.81-1.77,0.98l2.77,7.6L17.39,21l0.26-2.22L14.77,10.88z\"/><path d=\"M15,8c0-1.3-0.84-2.4-2-2.82V3h-2v2.18C9.84,5.6,9,6.7,9,8c0,1.66,1.34,3,3,3S15,9.66,15,8z M12,9c-0.55,0-1-0.45-1-1 c0-0.55,0.45-1,1-1s1,0.45,1,1C13,8.55,12.55,9,12,9z\"/></g></g>";

    private const string FolderSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.5160018,7.0210069L32,7.0210069 26.112001,21.280001 2.2460016,21.280001z M0,0L9.2969996,0 11.158,4.0930236 26.091997,4.0930236 26.087999,5.3469933 6.3500015,5.3469933 0.46300124,21.280001 0,21.280001z\" /></svg>";

    /// <summary>
    /// Set only after a successful import, and only while the component is live. From then on
    /// DisposeAsync owns its release.
    /// </summary>
    private IJSObjectReference? _rowKeys;
    /// <summary>
    /// 0 while the component is live and 1 once DisposeAsync has run. It is written with
    /// Interlocked.Exchange and read with Volatile.Read, so the install path can see a disposal
    /// that happened during its await.
    /// </summary>
    private int _rowKeysDisposed;
    /// <summary>
    /// Lazily built cache behind Targets.
    /// </summary>
    private IReadOnlyList<SearchTarget>? _targets;

    /// <summary>
    /// The base runs first, then the module install, and only on the first render. Recent items
    /// load after the install has finished. For example, firstRender true and IsLoaded false
    /// installs and then calls LoadRecentAsync; every later render returns at the check below.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
            await InstallRowKeyGuardAsync();
        if (!firstRender || VM.IsLoaded)
            return;
        await VM.LoadRecentAsync();
    }

    /// <summary>
    /// Skips if the component is disposed or the module is already held. The flag is checked again
    /// after the import because disposal can happen during that await. If it did, the module stays
    /// in the local variable, and the finally block disposes it without calling "uninstall", since
    /// "install" never ran.
    /// </summary>
    private async Task InstallRowKeyGuardAsync()
    {
        if (Volatile.Read(ref _rowKeysDisposed) != 0 || _rowKeys is not null)
            return;
        IJSObjectReference? module = null;
        try
        {
            module = await Services.GetRequiredService<IJSRuntime>().InvokeAsync<IJSObjectReference>("import", RowKeyModule);
            if (module is not null && Volatile.Read(ref _rowKeysDisposed) == 0)
            {
                _rowKeys = module;
                // Hands ownership to the field. Clearing the local stops the finally block from
                // releasing a module that DisposeAsync will release later.
                module = null;
                // If this call fails with a filtered exception, _rowKeys stays set, so
                // DisposeAsync still attempts "uninstall".
                await _rowKeys.InvokeVoidAsync(InstallRowKeys);
            }
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException
                                       or TaskCanceledException)
        {
        }
        finally
        {
            // The local is non-null only when the import succeeded after disposal began.
            if (module is not null)
                await ReleaseRowKeysAsync(module, false);
        }
    }

    /// <summary>
    /// The exchange makes disposal run once. A second call sees 1 and returns at once. The field is
    /// cleared before the await so the module cannot be released twice.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _rowKeysDisposed, 1) != 0)
            return;
        Dispose();
        var module = _rowKeys;
        _rowKeys = null;
        if (module is not null)
            await ReleaseRowKeysAsync(module, true);
    }

    /// <summary>
    /// "installed" decides whether "uninstall" is called before the module reference is disposed.
    /// </summary>
    private static async ValueTask ReleaseRowKeysAsync(IJSObjectReference module, bool installed)
    {
        try
        {
            if (installed)
                await module.InvokeVoidAsync(UninstallRowKeys);
        }
        catch (Exception ex) when (IsRowKeyTeardownFailure(ex))
        {
            // Returning from the catch still runs the finally block, so the module reference is
            // disposed even when "uninstall" fails.
            return;
        }
        finally
        {
            try
            {
                // An expected teardown failure here is ignored. Any other exception escapes to the
                // caller.
                await module.DisposeAsync();
            }
            catch (Exception ex) when (IsRowKeyTeardownFailure(ex))
            {
            }
        }
    }

    /// <summary>
    /// Failures expected once the page is going away: a lost connection, a cancelled call, an
    /// already disposed object, or an error raised on the JavaScript side.
    /// </summary>
    private static bool IsRowKeyTeardownFailure(Exception ex) => ex is JSDisconnectedException or
                                                                    TaskCanceledException or
                                                                    ObjectDisposedException or
                                                                    JSException;

    private Task Search() => VM.SearchAsync();

    private void Clear() => VM.Clear();

    private Task OnSearchKey(KeyboardEventArgs args)
    {
        // Both Enter keys start a search. Any other key completes at once without work.
        return args.Key is "Enter" or "NumpadEnter" ? Search() : Task.CompletedTask;
    }

    private void OnRowClick(SearchWrapper row) => VM.Select(row);

    /// <summary>
    /// Ignores the request while an open is in progress, so a double-click followed by Enter starts
    /// only one open. The row is selected before the open, so the highlight matches the item being
    /// opened.
    /// </summary>
    private async Task OnRowOpen(SearchWrapper row)
    {
        if (VM.IsOpening)
            return;
        VM.Select(row);
        await VM.OpenAsync(row);
    }

    private Task OpenFolder(SearchWrapper row) => VM.OpenFolderAsync(row);

    private Task OpenTakeoff(SearchWrapper row) => VM.OpenTakeoffAsync(row);

    /// <summary>
    /// Enter opens the row and Space selects it. "Spacebar" is an older key value for the same key.
    /// Other keys do nothing.
    /// </summary>
    private async Task OnRowKey(KeyboardEventArgs args, SearchWrapper row)
    {
        switch (args.Key)
        {
            case "Enter" or "NumpadEnter":
                await OnRowOpen(row);
                break;
            case " " or "Spacebar":
                VM.Select(row);
                break;
        }
    }

    /// <summary>
    /// Built once and then reused. Each lambda reads VM on every call, so the cached list reflects
    /// the current settings and permissions without being rebuilt.
    /// </summary>
    private IReadOnlyList<SearchTarget> Targets => _targets ??= new[]
    {
        new SearchTarget("Jobs", () => VM.Settings.Jobs, v => VM.Settings.Jobs = v, () => VM.CanSearchJobs),
        new SearchTarget("Bids", () => VM.Settings.Bids, v => VM.Settings.Bids = v, () => VM.CanSearchBids),
        new SearchTarget("Scopes", () => VM.Settings.Scopes, v => VM.Settings.Scopes = v, () => VM.CanSearchScopes),
        new SearchTarget("Purchase Orders", () => VM.Settings.PurchaseOrders, v => VM.Settings.PurchaseOrders = v,
            () => VM.CanSearchPurchaseOrders),
        new SearchTarget("Shippers", () => VM.Settings.Shippers, v => VM.Settings.Shippers = v,
            () => VM.CanSearchShippers),
        new SearchTarget("Work Orders", () => VM.Settings.WorkOrders, v => VM.Settings.WorkOrders = v,
            () => VM.CanSearchWorkOrders)
    };

    /// <summary>
    /// Passes the flip to VM.ToggleTargetAsync as a delegate instead of changing the setting here.
    /// </summary>
    private Task Toggle(SearchTarget target) => VM.ToggleTargetAsync(() => target.Set(!target.Get()));

    private Task Remove(SearchWrapper row) => VM.RemoveAsync(row);

    private Task Copy(SearchWrapper row) => VM.CopyJobInfoAsync(row);

    /// <summary>
    /// Zero renders as blank. Other values use the current culture's currency format; for example,
    /// 1234.5 becomes "$1,234.50" under en-US.
    /// </summary>
    private static string FormatCurrency(decimal value) => value == 0 ? "" : $"{value:c}";

    /// <summary>
    /// Sequence numbers are fixed literals tied to source positions so the renderer can match
    /// frames between renders. Keep them unique per position and never compute them from runtime
    /// values. Repeats inside loops are expected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qs-page");
        builder.AddMarkupContent(2, BrandMarkup);
        RenderSearchBar(builder);
        RenderStatus(builder);
        RenderResults(builder);
        builder.CloseElement();
    }

    private void RenderSearchBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "qs-search");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "qs-box");
        builder.AddAttribute(7, "data-sc-enter-find");
        builder.OpenComponent<MudTextField<string>>(8);
        builder.AddComponentParameter(9, "aria-label", "Search");
        builder.AddComponentParameter(10, "Variant", Variant.Text);
        builder.AddComponentParameter(11, "Margin", Margin.Dense);
        // Immediate makes MudBlazor raise ValueChanged on each keystroke, so VM.SearchText is
        // current when Enter triggers a search.
        builder.AddComponentParameter(12, "Immediate", true);
        builder.AddComponentParameter(13, "Underline", false);
        builder.AddComponentParameter(14, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));
        builder.AddComponentParameter(15, "Placeholder", "Quick Search");
        builder.AddComponentParameter(16, "Value", VM.SearchText);
        builder.AddComponentParameter(17, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => VM.SearchText = value));
        builder.CloseComponent();
        // The clear button appears only when there is text to clear.
        if (!string.IsNullOrEmpty(VM.SearchText))
        {
            builder.OpenComponent<MudIconButton>(18);
            builder.AddComponentParameter(19, "Icon", ClearIcon);
            builder.AddComponentParameter(20, "title", "Clear");
            builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            builder.CloseComponent();
        }
        builder.OpenComponent<MudIconButton>(22);
        builder.AddComponentParameter(23, "Icon", SearchIcon);
        builder.AddComponentParameter(24, "title", "Search");
        builder.AddComponentParameter(25, "aria-label", "Search");
        builder.AddComponentParameter(26, "data-sc-find", "");
        builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(28, "\r\n        ");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "qs-types");
        builder.AddAttribute(31, "role", "group");
        builder.AddAttribute(32, "aria-label", "Search in");
        builder.AddMarkupContent(33, "<span class=\"qs-types-label\">Search in</span>");
        foreach (var target in Targets)
        {
            // A chip shows as on only when the setting is true and the target is allowed. A
            // disallowed target with its setting still true shows unchecked and disabled.
            var isOn = target.Get() && target.Allowed();
            builder.OpenComponent<MudChip<string>>(34);
            builder.AddComponentParameter(35, "Text", target.Label);
            builder.AddComponentParameter(36, "Size", Size.Small);
            builder.AddComponentParameter(37, "Variant", Variant.Outlined);
            builder.AddComponentParameter(38, "Icon", isOn ? CheckIcon : null);
            builder.AddComponentParameter(39, "Class", isOn ? "qs-type qs-type-on" : "qs-type");
            builder.AddComponentParameter(40, "Disabled", !target.Allowed());
            builder.AddComponentParameter(41, "data-qs-type", target.Label);
            builder.AddComponentParameter(42, "aria-pressed", isOn ? "true" : "false");
            // A foreach variable is fresh on each iteration, so each chip's lambda toggles its own
            // target.
            builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(target)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderStatus(RenderTreeBuilder builder)
    {
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressLinear>(44);
            builder.AddComponentParameter(45, "Indeterminate", true);
            builder.AddComponentParameter(46, "Class", "qs-busy");
            builder.AddComponentParameter(47, "AriaLabel", "Searching");
            builder.CloseComponent();
        }

        if (!string.IsNullOrEmpty(VM.Status))
        {
            builder.OpenComponent<MudText>(48);
            builder.AddComponentParameter(49, "Color", Color.Error);
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(51, VM.Status)));
            builder.CloseComponent();
        }

        // This live region is rendered even when empty. Screen readers announce changes to
        // OpeningLabel only if the region already exists.
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "qs-opening-announcement");
        builder.AddAttribute(54, "role", "status");
        builder.AddAttribute(55, "aria-live", "polite");
        builder.AddAttribute(56, "aria-atomic", "true");
        builder.AddContent(57, VM.OpeningLabel);
        builder.CloseElement();

        // While an open is in progress, an overlay with a spinner covers the page. The spinner is
        // hidden from assistive technology because the live region above carries the announcement.
        if (VM.IsOpening)
        {
            builder.OpenComponent<MudOverlay>(58);
            builder.AddComponentParameter(59, "Visible", true);
            builder.AddComponentParameter(60, "Class", "qs-opening-overlay");
            builder.AddAttribute(61, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenElement(62, "div");
                overlay.AddAttribute(63, "class", "qs-opening-indicator");
                overlay.AddAttribute(64, "aria-hidden", "true");
                overlay.OpenComponent<DorririoBusySpinner>(65);
                overlay.CloseComponent();
                overlay.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderResults(RenderTreeBuilder builder)
    {
        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "qs-results");
        builder.AddAttribute(68, "role", "list");
        // aria-busy follows VM.IsOpening, which also disables every row's Open button.
        builder.AddAttribute(69, "aria-busy", VM.IsOpening ? "true" : "false");
        foreach (var group in VM.Groups)
        {
            // Copied into a local so the header's click lambda toggles this group and not a later
            // one.
            var docType = group.DocType;
            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "type", "button");
            builder.AddAttribute(72, "class", "qs-group-title");
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.ToggleGroup(docType)));
            builder.AddContent(74, VM.IsExpanded(docType) ? "▾" : "▸");
            builder.AddContent(75, " ");
            builder.AddContent(76, docType);
            builder.CloseElement();

            // Collapsed groups render only their header button.
            if (!VM.IsExpanded(docType))
                continue;
            foreach (var item in group.Rows)
                RenderRowMenu(builder, item);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Selection is computed once per row and captured by the activator fragment. Sequence numbers
    /// 82 to 166 are used inside RenderRow, which explains the jump to 167.
    /// </summary>
    private void RenderRowMenu(RenderTreeBuilder builder, SearchWrapper item)
    {
        var selected = VM.IsSelected(item);
        builder.OpenComponent<MudMenu>(77);
        builder.AddComponentParameter(78, "Class", "qs-row-host");
        builder.AddComponentParameter(79, "ActivationEvent", MouseEvent.RightClick);
        builder.AddComponentParameter(80, "PositionAtCursor", true);
        builder.AddAttribute(81, "ActivatorContent",
            (RenderFragment<MenuContext>)(_ => row => RenderRow(row, item, selected)));
        builder.AddAttribute(167, "ChildContent", (RenderFragment)(menu => RenderRowMenuItems(menu, item)));
        builder.CloseComponent();
    }

    private void RenderRowMenuItems(RenderTreeBuilder builder, SearchWrapper item)
    {
        builder.OpenComponent<MudMenuItem>(168);
        builder.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(item)));
        builder.AddAttribute(170, "ChildContent", (RenderFragment)(text => text.AddContent(171, "Remove")));
        builder.CloseComponent();
        builder.AddMarkupContent(172, "\r\n                            ");
        builder.OpenComponent<MudMenuItem>(173);
        builder.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Copy(item)));
        builder.AddAttribute(175, "ChildContent", (RenderFragment)(text => text.AddContent(176, "Copy Job Info")));
        builder.CloseComponent();
    }

    private void RenderRow(RenderTreeBuilder builder, SearchWrapper item, bool selected)
    {
        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", selected ? "qs-row qs-row--selected" : "qs-row");
        builder.AddAttribute(84, "role", "listitem");
        builder.AddAttribute(85, "tabindex", "0");
        builder.AddAttribute(86, "aria-selected", selected ? "true" : "false");
        builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowClick(item)));
        builder.AddAttribute(88, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowOpen(item)));
        builder.AddAttribute(89, "onkeydown",
            EventCallback.Factory.Create<KeyboardEventArgs>(this, args => OnRowKey(args, item)));
        // Keeps the row's keydown from bubbling to ancestor elements after OnRowKey handles it.
        builder.AddEventStopPropagationAttribute(90, "onkeydown", true);

        builder.OpenElement(91, "span");
        builder.AddAttribute(92, "class", "qs-type");
        builder.AddContent(93, item.DocType);
        builder.CloseElement();
        builder.AddMarkupContent(94, "\r\n                                ");

        builder.OpenElement(95, "span");
        builder.AddAttribute(96, "class", "qs-number");
        builder.AddContent(97, item.Number);
        builder.CloseElement();
        builder.AddMarkupContent(98, "\r\n                                ");

        RenderRowActions(builder, item);
        builder.AddMarkupContent(137, "\r\n                                ");

        builder.OpenElement(138, "span");
        builder.AddAttribute(139, "class", "qs-stack qs-desc");
        builder.OpenElement(140, "span");
        builder.AddAttribute(141, "class", "qs-primary");
        builder.AddContent(142, item.Description);
        builder.CloseElement();
        builder.AddMarkupContent(143, "\r\n                                    ");
        builder.OpenElement(144, "span");
        builder.AddAttribute(145, "class", "qs-secondary");
        builder.AddContent(146, item.Address);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(147, "\r\n                                ");

        builder.OpenElement(148, "span");
        builder.AddAttribute(149, "class", "qs-stack qs-meta");
        builder.OpenElement(150, "span");
        builder.AddAttribute(151, "class", "qs-primary");
        builder.AddContent(152, item.ExtraInfo);
        builder.CloseElement();
        builder.AddMarkupContent(153, "\r\n                                    ");
        builder.OpenElement(154, "span");
        builder.AddAttribute(155, "class", "qs-secondary");
        builder.AddContent(156, item.Contact);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(157, "\r\n                                ");

        builder.OpenElement(158, "span");
        builder.AddAttribute(159, "class", "qs-stack qs-amount");
        builder.OpenElement(160, "span");
        builder.AddAttribute(161, "class", "qs-primary");
        // Totals of zero appear as an empty cell through FormatCurrency.
        builder.AddContent(162, FormatCurrency(item.Total));
        builder.CloseElement();
        builder.AddMarkupContent(163, "\r\n                                    ");
        builder.OpenElement(164, "span");
        builder.AddAttribute(165, "class", "qs-secondary");
        // A null date yields null content, which renders as an empty cell.
        builder.AddContent(166, item.Date?.ToShortDateString());
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Stopping click, double-click and keydown propagation here means pressing an action button
    /// does not also select or open the row through the row's own handlers.
    /// </summary>
    private void RenderRowActions(RenderTreeBuilder builder, SearchWrapper item)
    {
        builder.OpenElement(99, "span");
        builder.AddAttribute(100, "class", "qs-actions");
        builder.AddEventStopPropagationAttribute(101, "onclick", true);
        builder.AddEventStopPropagationAttribute(102, "ondblclick", true);
        builder.AddEventStopPropagationAttribute(103, "onkeydown", true);

        var canOpenFolder = VM.CanOpenFolder(item);
        builder.OpenElement(104, "button");
        builder.AddAttribute(105, "type", "button");
        // The disabled class and the disabled attribute both come from CanOpenFolder. Change them
        // together.
        builder.AddAttribute(106, "class", canOpenFolder ? "qs-action" : "qs-action qs-action--disabled");
        builder.AddAttribute(107, "disabled", !VM.CanOpenFolder(item));
        builder.AddAttribute(108, "title", VM.FolderTitle(item));
        builder.AddAttribute(109, "aria-label", VM.FolderTitle(item));
        builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFolder(item)));
        builder.OpenElement(111, "span");
        builder.AddAttribute(112, "class", "qs-folder-icon");
        builder.AddAttribute(113, "aria-hidden", "true");
        builder.AddContent(114, (MarkupString)FolderSvg);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(115, "\r\n                                    ");

        builder.OpenElement(116, "button");
        builder.AddAttribute(117, "type", "button");
        builder.AddAttribute(118, "class", "qs-action qs-open");
        // Disabled during an open, matching the guard in OnRowOpen.
        builder.AddAttribute(119, "disabled", VM.IsOpening);
        builder.AddAttribute(120, "title", "Open");
        builder.AddAttribute(121, "aria-label", "Open");
        builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowOpen(item)));
        builder.OpenComponent<MudIcon>(123);
        builder.AddComponentParameter(124, "Icon", OpenIcon);
        builder.AddComponentParameter(125, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();

        // Rows that do not offer a takeoff get an empty aria-hidden slot span instead. This keeps
        // the same number of action children in every row.
        if (item.ShowTakeoff)
        {
            builder.OpenElement(126, "button");
            builder.AddAttribute(127, "type", "button");
            builder.AddAttribute(128, "class", VM.CanOpenTakeoff ? "qs-action" : "qs-action qs-action--disabled");
            builder.AddAttribute(129, "disabled", !VM.CanOpenTakeoff);
            builder.AddAttribute(130, "title", VM.TakeoffTitle);
            builder.AddAttribute(131, "aria-label", VM.TakeoffTitle);
            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenTakeoff(item)));
            builder.OpenComponent<MudIcon>(133);
            builder.AddComponentParameter(134, "Icon", TakeoffIcon);
            builder.AddComponentParameter(135, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(136, "<span class=\"qs-action qs-action--slot\" aria-hidden=\"true\"></span>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// One "Search in" chip. Get and Set read and write a VM.Settings flag, and Allowed reports
    /// whether the user may search that type.
    /// </summary>
    internal sealed record SearchTarget(string Label, Func<bool> Get, Action<bool> Set, Func<bool> Allowed);
}
