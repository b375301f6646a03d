/*
 * Renders a hand-built Blazor page for editing nests: a filterable nest list on the left, a name
 * field, and four tabs showing a stock grid, a parts grid, a three-level results grid and a
 * markdown summary. Nest data lives in the injected NestingSandboxViewModel. The page itself keeps
 * only grid selection, the shared search text and a cached results grouping, and it writes cell
 * edits back through small setters that end in Edited, which notifies the view model and requests
 * a render. On every parameter set and on initialization, the page gives its open-cell commit to
 * the view model and attaches the view model to the session. Save and that commit both go through
 * one SylanexOpenEdits, which is cascaded to the grids so a cell still being typed in can be
 * committed first. Dispose removes the commit from the view model again.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Radzen.Blazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Hosting;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

/// <summary>
/// Standard ASP.NET Core authorization means only an authenticated user can reach this route.
/// </summary>
[Authorize]
[Route("/jobs/nesting-sandbox")]
public class NestingSandboxPage : InjectedViewModelComponentBase<NestingSandboxViewModel>
{
    /// <summary>
    /// VM.TabIndex indexes this array for the tab captions and for the panel's aria-label.
    /// RenderBody treats 0 as stock, 1 as parts, 2 as results and any other value as summary, so
    /// TabIndex must stay within 0..3 or Tabs[VM.TabIndex] throws.
    /// </summary>
    static readonly string[] Tabs = { "Stock", "Parts", "Results", "Summary" };

    /// <summary>
    /// Each icon constant is written into the page unchanged with AddMarkupContent, so it must stay
    /// well-formed markup. Its fill of currentColor makes the shape take the CSS color of the
    /// button it sits in.
    /// </summary>
    const string AddIcon = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z" /></svg>""";

    const string SaveIcon = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M5.3999969,24.699982L5.3999969,27.899994 26.199997,27.899994 26.199997,24.699982z M8.2999927,0L12.299995,0 12.299995,8.1000061 8.2999927,8.1000061z M0,0L5.2999908,0 5.2999908,9.7999878 26.199997,9.7999878 26.199997,0 31.700001,0 31.700001,32 0,32z" /></svg>""";

    const string PrintIcon = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M10,24L20,24 20,26 10,26z M10,20L22,20 22,22 10,22z M8,18L8,30 24,30 24,18z M28,10.400009C27.100006,10.400009 26.400024,11.100006 26.400024,12 26.400024,12.900009 27.100006,13.600006 28,13.600006 28.900024,13.600006 29.600006,12.900009 29.600006,12 29.600006,11.100006 28.900024,10.400009 28,10.400009z M2,8L30,8C31.100006,8,32,8.9000092,32,10L32,22C32,23.100006,31.100006,24,30,24L26,24 26,30C26,31.100006,25.100006,32,24,32L8,32C6.9000244,32,6,31.100006,6,30L6,24 2,24C0.90002441,24,0,23.100006,0,22L0,10C0,8.9000092,0.90002441,8,2,8z M8,0L24,0C25.100006,0,26,0.90000916,26,2L26,6 24,6 24,2 8,2 8,6 6,6 6,2C6,0.90000916,6.9000244,0,8,0z" /></svg>""";

    const string RunIcon = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M20.104999,25.420994L24.278002,29.594032C21.860994,31.061014 19.034992,31.921001 16.000996,31.921001 13.129002,31.921001 10.439,31.155008 8.1079921,29.829019L12.342,25.595005C13.481999,26.026035 14.711994,26.274021 16.000996,26.274021 17.459003,26.274021 18.845997,25.967991 20.104999,25.420994z M26.248003,14.522968L31.929001,14.522968C31.970001,14.983968 32,15.448995 32,15.920004 32,20.602016 29.978989,24.798983 26.774996,27.725012L22.778002,23.728973C24.963991,21.82797 26.352999,19.037012 26.352999,15.920004 26.352999,15.444966 26.309999,14.98 26.248003,14.522968z M0.071998594,14.522968L5.7529968,14.522968C5.6910004,14.98 5.6480011,15.444966 5.6480011,15.920004 5.6480011,19.193018 7.179007,22.113981 9.5600032,24.011995L5.551001,28.019995C2.1570048,25.087007 0,20.758022 0,15.920004 0,15.448995 0.029998772,14.983968 0.071998594,14.522968z M17.545002,0C24.134996,0.63098227,29.549988,5.2599558,31.350998,11.435989L25.316988,11.435989C23.855989,8.4149894,20.976992,6.2129597,17.545002,5.6959914z M14.455997,0L14.455997,5.6959914C11.024999,6.2129597,8.1449947,8.4149894,6.6839966,11.435989L0.65000151,11.435989C2.4509958,5.2599558,7.8649959,0.63098227,14.455997,0z" /></svg>""";

    const string ShowMoreIcon = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M0,14.600012L32,14.600012 32,19.9 0,19.9z M13.700012,0L18.299988,0 18.299988,7.1999843 22.899994,7.1999843 16,12.899998 9.1000061,7.1999843 13.700012,7.1999843z" /></svg>""";

    const string DeleteIcon = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z" /></svg>""";

    const string SelectIcon = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M30.49788,3.0910078L31.999873,4.4820083 14.811948,23.051016 5.3329883,12.811012 6.8339816,11.420011 14.811948,20.040014z M14.574,0C18.976962,-9.4518327E-08,22.927043,2.0010055,25.600997,5.1530112L24.241986,6.6220044 24.163007,6.6220044C21.862954,3.8280002 18.419955,2.0460189 14.574,2.0460192 7.6670061,2.0460189 2.0460241,7.7830141 2.0460244,14.835011 2.0460241,21.887985 7.6670061,27.624981 14.574,27.624981 21.480996,27.624981 27.101001,21.887985 27.101001,14.835011 27.101001,14.125996 27.041064,13.431997 26.92998,12.754995L28.617971,10.930992C28.954032,12.176993 29.148002,13.482992 29.148002,14.835011 29.148002,23.016004 22.610026,29.670999 14.574,29.670999 6.5379754,29.670999 0,23.016004 0,14.835011 0,6.6549939 6.5379754,-9.4518327E-08 14.574,0z" /></svg>""";

    /// <summary>
    /// Unlike the other icons, this one holds only path elements with no svg wrapper. It goes to
    /// MudTextField's AdornmentIcon parameter rather than being written as markup.
    /// </summary>
    const string SearchIcon = """<path d="M0 0h24v24H0z" fill="none"/><path d="M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z"/>""";

    /// <summary>
    /// Each grid has its own selection set. SetSelected replaces these sets wholesale instead of
    /// changing them, and SetCurrent swaps in a one-item set, so the grid's selection follows the
    /// current row.
    /// </summary>
    HashSet<NestingItem> _stockSelected = new();
    HashSet<NestingItem> _partSelected = new();

    /// <summary>
    /// One search text is shared by the stock and parts grids. It is cleared by NewNest and AddItem
    /// so that a newly added row is not hidden by an old filter.
    /// </summary>
    string _search;
    /// <summary>
    /// This is the cache behind Groups: the last built grouping plus the nest, result count and
    /// results revision it was built for.
    /// </summary>
    List<NestingResultGroup> _groups = new();
    /// <summary>
    /// The count and the revision start at -1, which no real value equals, so the first Groups call
    /// always builds the list.
    /// </summary>
    int _groupsCount = -1;
    int _groupsRevision = -1;
    Nest _groupsNest;

    /// <summary>
    /// This instance is cascaded to every grid and stays the same for the page's lifetime. Save and
    /// CommitOpenCellAsync both commit the focused cell through it.
    /// </summary>
    readonly SylanexOpenEdits _openEdits = new();

    /// <summary>
    /// The live sandbox session for this browser; the page attaches its
    /// view model to it.
    /// </summary>
    [Parameter] public INestingSandboxSession Session { get; set; }

    /// <summary>
    /// Attaching again on each parameter set means that a newly supplied Session also receives the
    /// view model.
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        AttachSession();
    }

    /// <summary>
    /// Attaching here as well covers the first render, before any load starts.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        AttachSession();

        // Loading runs only when the list is empty, so a view model that already holds nests is
        // not reloaded. A null VM skips loading, and the render then shows the "not loaded"
        // message.
        if (VM is not null && VM.Nests.Count == 0)
        {
            await VM.LoadAsync();
        }
    }

    /// <summary>
    /// Sequence numbers are literal and fixed per call site because Blazor's diff matches frames by
    /// them. Each nested RenderFragment starts its own numbering at 0, so new elements need new
    /// unique numbers within their own builder, never shifted old ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Nesting Sandbox")));
        __builder.CloseComponent();

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "ns-root");
        if (VM is null)
        {
            __builder.AddMarkupContent(4, "<p class=\"ns-empty\">The Nesting Sandbox is not loaded.</p>");
        }
        else
        {
            // IsFixed tells Blazor that the cascaded value never changes, so descendants read it
            // once and are not re-rendered when this cascade re-renders. Replacing the VM or
            // _openEdits instance would therefore not reach the components that already received
            // them.
            __builder.OpenComponent<CascadingValue<NestingSandboxViewModel>>(5);
            __builder.AddComponentParameter(6, "Value", VM);
            __builder.AddComponentParameter(7, "IsFixed", true);
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)(outer =>
            {
                outer.OpenComponent<CascadingValue<SylanexOpenEdits>>(0);
                outer.AddComponentParameter(1, "Value", _openEdits);
                outer.AddComponentParameter(2, "IsFixed", true);
                outer.AddAttribute(3, "ChildContent", (RenderFragment)(inner =>
                {
                    // Both methods match the RenderFragment signature, so they are passed as
                    // method groups and run inside the two cascades.
                    inner.AddContent(0, RenderTopBar);
                    inner.AddContent(1, RenderBody);
                }));
                outer.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// The Create and Save buttons are always shown. The print menu and Run Nest are live only when
    /// VM.HostAvailable is true; otherwise disabled placeholders with an explanatory tooltip take
    /// their place. A small spinner is added at the end while the view model is busy.
    /// </summary>
    void RenderTopBar(RenderTreeBuilder bar)
    {
        bar.OpenElement(0, "div");
        bar.AddAttribute(1, "class", "ns-topbar sc-menu-bar");

        bar.OpenElement(2, "button");
        bar.AddAttribute(3, "type", "button");
        bar.AddAttribute(4, "class", "ns-tool ns-tool-primary");
        bar.AddAttribute(5, "title", "Create Nest");
        bar.AddAttribute(6, "aria-label", "Create Nest");
        // A bool value for disabled makes Blazor drop the attribute when it is false, so the
        // button is enabled whenever IsBusy is false.
        bar.AddAttribute(7, "disabled", VM.IsBusy);
        bar.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewNest));
        bar.AddMarkupContent(9, AddIcon);
        bar.CloseElement();

        bar.OpenElement(10, "button");
        bar.AddAttribute(11, "type", "button");
        bar.AddAttribute(12, "class", "ns-tool ns-tool-primary");
        bar.AddAttribute(13, "title", "Save");
        bar.AddAttribute(14, "aria-label", "Save");
        bar.AddAttribute(15, "data-sylanex-save", "true");
        // Being enabled by CanSave is not enough for the save to run: Save first commits any open
        // cell and stops if that commit fails.
        bar.AddAttribute(16, "disabled", !VM.CanSave);
        bar.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        bar.AddMarkupContent(18, SaveIcon);
        bar.CloseElement();

        if (VM.HostAvailable)
        {
            bar.OpenComponent<MudMenu>(19);
            bar.AddComponentParameter(20, "Dense", true);
            bar.AddComponentParameter(21, "Class", "ns-menu");
            bar.AddComponentParameter(22, "Disabled", !VM.CanPrint);
            bar.AddComponentParameter(23, "AnchorOrigin", Origin.BottomLeft);
            bar.AddComponentParameter(24, "TransformOrigin", Origin.TopLeft);
            // The menu opens from this custom button, which calls context.ToggleAsync. Disabled is
            // set both on the MudMenu and on the button itself, so neither path opens the menu
            // when printing is not possible.
            bar.AddAttribute(25, "ActivatorContent", (RenderFragment<MenuContext>)(context => activator =>
            {
                activator.OpenElement(0, "button");
                activator.AddAttribute(1, "type", "button");
                activator.AddAttribute(2, "class", "ns-tool");
                activator.AddAttribute(3, "title", "Print");
                activator.AddAttribute(4, "aria-label", "Print");
                activator.AddAttribute(5, "disabled", !VM.CanPrint);
                activator.AddAttribute(6, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(context.ToggleAsync)));
                activator.AddMarkupContent(7, PrintIcon);
                activator.CloseElement();
            }));
            bar.AddAttribute(26, "ChildContent", (RenderFragment)(menu =>
            {
                // All four entries call VM.PrintAsync; they differ only in the NestingPrintKind
                // chosen by the wrappers at the end of the file.
                AddMenuItem(menu, 0, "Preview", PreviewNest);
                AddMenuItem(menu, 1, "Print", PrintNest);
                AddMenuItem(menu, 2, "Save to PDF", PdfNest);
                AddMenuItem(menu, 3, "Design", DesignNest);
            }));
            bar.CloseComponent();

            bar.OpenElement(27, "button");
            bar.AddAttribute(28, "type", "button");
            bar.AddAttribute(29, "class", "ns-tool");
            bar.AddAttribute(30, "title", "Run Nest");
            bar.AddAttribute(31, "aria-label", "Run Nest");
            bar.AddAttribute(32, "disabled", !VM.CanRunNest);
            bar.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunNest));
            bar.AddMarkupContent(34, RunIcon);
            bar.CloseElement();
        }
        else
        {
            bar.OpenElement(35, "button");
            bar.AddAttribute(36, "type", "button");
            bar.AddAttribute(37, "class", "ns-tool");
            bar.AddAttribute(38, "title", "Print is in the desktop Nesting Sandbox");
            bar.AddAttribute(39, "aria-label", "Print");
            // AddAttribute with only a name adds a valueless boolean attribute. With no onclick
            // attached, this placeholder can never act.
            bar.AddAttribute(40, "disabled");
            bar.AddMarkupContent(41, PrintIcon);
            bar.CloseElement();

            bar.OpenElement(42, "button");
            bar.AddAttribute(43, "type", "button");
            bar.AddAttribute(44, "class", "ns-tool");
            bar.AddAttribute(45, "title", "Run Nest is in the desktop Nesting Sandbox");
            bar.AddAttribute(46, "aria-label", "Run Nest");
            bar.AddAttribute(47, "disabled");
            bar.AddMarkupContent(48, RunIcon);
            bar.CloseElement();
        }

        // The spinner is rendered only while IsBusy is true; it reappears and disappears through
        // ordinary re-renders.
        if (VM.IsBusy)
        {
            bar.OpenComponent<MudProgressCircular>(49);
            bar.AddComponentParameter(50, "Indeterminate", true);
            bar.AddComponentParameter(51, "Size", Size.Small);
            bar.AddComponentParameter(52, "Class", "ml-2");
            bar.CloseComponent();
        }

        bar.CloseElement();
    }

    /// <summary>
    /// The body has three parts: the nest list with its name filter and Show more button, the nest
    /// name field with the tab strip, and a tab panel whose content depends on VM.TabIndex and on
    /// whether a current nest exists.
    /// </summary>
    void RenderBody(RenderTreeBuilder body)
    {
        body.OpenElement(0, "div");
        body.AddAttribute(1, "class", "ns-body");

        body.OpenElement(2, "aside");
        body.AddAttribute(3, "class", "ns-list");
        body.AddAttribute(4, "aria-label", "Nests");

        body.OpenElement(5, "div");
        body.AddAttribute(6, "class", "ns-list-head");
        body.AddAttribute(7, "data-sc-enter-find");
        body.OpenComponent<MudTextField<string>>(8);
        body.AddComponentParameter(9, "Label", "Name");
        body.AddComponentParameter(10, "Placeholder", "Nest Name Filter");
        body.AddComponentParameter(11, "Variant", Variant.Text);
        body.AddComponentParameter(12, "Margin", Margin.Dense);
        // Immediate makes the text field push each keystroke rather than waiting for blur. The
        // handler only assigns VM.CurrentFilter; the page does not reload VM.Nests here, and Show
        // more calls VM.ShowMoreAsync.
        body.AddComponentParameter(13, "Immediate", true);
        body.AddComponentParameter(14, "Value", VM.CurrentFilter);
        body.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => VM.CurrentFilter = value));
        body.CloseComponent();
        body.OpenElement(16, "button");
        body.AddAttribute(17, "type", "button");
        body.AddAttribute(18, "class", "ns-tool");
        body.AddAttribute(19, "title", "Show more");
        body.AddAttribute(20, "aria-label", "Show more");
        body.AddAttribute(21, "data-sc-find");
        body.AddAttribute(22, "disabled", VM.IsBusy);
        body.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMore));
        body.AddMarkupContent(24, ShowMoreIcon);
        body.CloseElement();
        body.CloseElement();

        body.OpenElement(25, "div");
        body.AddAttribute(26, "class", "ns-nests");
        // SetKey ties each button to its Nest instance, so Blazor keeps element identity when the
        // list is reloaded or reordered. Blazor throws on duplicate sibling keys, so the same Nest
        // instance must not appear twice in VM.Nests.
        foreach (var listed in VM.Nests)
        {
            body.OpenElement(27, "button");
            body.AddAttribute(28, "type", "button");
            // Concatenating null leaves the class as "ns-nest"; only the nest that is
            // reference-equal to CurrentNest gets the selected-row class.
            body.AddAttribute(29, "class", "ns-nest" + (ReferenceEquals(listed, VM.CurrentNest) ? " sc-datagrid-row-selected" : null));
            body.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.CurrentNest = listed));
            body.SetKey(listed);
            body.AddContent(31, listed.Name);
            body.CloseElement();
        }
        // The empty message is held back while busy so it does not flash during a load that has
        // not yet filled the list.
        if (VM.Nests.Count == 0 && !VM.IsBusy)
        {
            body.AddMarkupContent(32, "<p class=\"ns-empty\">No nests found.</p>");
        }
        body.CloseElement();
        body.CloseElement();

        body.OpenElement(33, "div");
        body.AddAttribute(34, "class", "ns-work");

        body.OpenElement(35, "div");
        body.AddAttribute(36, "class", "ns-name");
        // The field shows the current nest's name and is disabled without one; SetName writes the
        // typed value back into the nest.
        body.OpenComponent<MudTextField<string>>(37);
        body.AddComponentParameter(38, "Label", "Nest Name");
        body.AddComponentParameter(39, "Placeholder", "Nest Name");
        body.AddComponentParameter(40, "Value", VM.CurrentNest?.Name);
        body.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, SetName));
        body.AddComponentParameter(42, "Disabled", VM.CurrentNest is null);
        body.AddComponentParameter(43, "Variant", Variant.Text);
        body.AddComponentParameter(44, "Margin", Margin.Dense);
        body.CloseComponent();
        body.CloseElement();

        body.OpenElement(45, "nav");
        body.AddAttribute(46, "class", "ns-tabs");
        body.AddAttribute(47, "role", "tablist");
        body.AddAttribute(48, "aria-label", "Nest sections");
        // The loop variable is copied into index so each click lambda captures its own tab number;
        // capturing i directly would leave every button with Tabs.Length.
        for (var i = 0; i < Tabs.Length; i++)
        {
            var index = i;
            body.OpenElement(49, "button");
            body.AddAttribute(50, "type", "button");
            body.AddAttribute(51, "role", "tab");
            body.AddAttribute(52, "aria-selected", VM.TabIndex == index ? "true" : "false");
            body.AddAttribute(53, "class", "ns-tab" + (VM.TabIndex == index ? " ns-tab-active" : null));
            body.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VM.TabIndex = index));
            body.AddContent(55, Tabs[index]);
            body.CloseElement();
        }
        body.CloseElement();

        body.OpenElement(56, "section");
        body.AddAttribute(57, "class", "ns-main");
        body.AddAttribute(58, "role", "tabpanel");
        // This lookup runs even when no nest is chosen, so an out-of-range TabIndex fails here
        // first.
        body.AddAttribute(59, "aria-label", Tabs[VM.TabIndex]);
        // The nest is read once into a local so the results fragment, which runs later, captures
        // this nest rather than reading CurrentNest again.
        Nest nest = VM.CurrentNest;
        if (nest == null)
        {
            body.AddMarkupContent(60, "<p class=\"ns-empty\">Pick a nest from the list, or press <strong>+</strong> to start a new one.</p>");
        }
        else if (VM.TabIndex == 0)
        {
            body.AddContent(61, ItemGrid(VM, nest.Stock, true));
        }
        else if (VM.TabIndex == 1)
        {
            body.AddContent(62, ItemGrid(VM, nest.Parts, false));
        }
        else if (VM.TabIndex == 2)
        {
            body.AddContent(63, results => RenderResults(results, nest));
        }
        else if (string.IsNullOrWhiteSpace(nest.SummaryText))
        {
            body.AddMarkupContent(64, "<p class=\"ns-empty\">No summary yet. Run the nest in the desktop app.</p>");
        }
        else
        {
            body.OpenElement(65, "div");
            body.AddAttribute(66, "class", "ns-summary");
            body.OpenComponent<RadzenMarkdown>(67);
            // The stored summary text is converted by NestEX.ToSummaryMarkdown before rendering,
            // and AllowHtml is turned off for the markdown component.
            body.AddComponentParameter(68, "Text", NestEX.ToSummaryMarkdown(nest.SummaryText));
            body.AddComponentParameter(69, "AllowHtml", false);
            body.CloseComponent();
            body.CloseElement();
        }
        body.CloseElement();

        body.CloseElement();
        body.CloseElement();
    }

    /// <summary>
    /// The results are shown as three nested grids. Each result group expands to its NestedStock
    /// rows, and each of those expands to the NestingItem parts cut from it. The group list comes
    /// from Groups, so it is rebuilt only when the nest, its result count or the view model's
    /// results revision changes.
    /// </summary>
    void RenderResults(RenderTreeBuilder results, Nest nest)
    {
        results.OpenElement(0, "div");
        results.AddAttribute(1, "class", "ns-grid");
        results.OpenComponent<SylanexDataGrid<NestingResultGroup>>(2);
        results.AddComponentParameter(3, "Items", Groups(nest));
        results.AddComponentParameter(4, "Filterable", false);
        results.AddAttribute(5, "NoRecordsContent", (RenderFragment)(empty =>
            empty.AddMarkupContent(0, "<p class=\"ns-empty\">No results yet. Run the nest in the desktop app.</p>")));
        results.AddAttribute(6, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<HierarchyColumn<NestingResultGroup>>(0);
            columns.CloseComponent();
            // _col() keeps the column as narrow as its content, while _col(8) also sets a minimum
            // width of 8rem.
            AddPropertyColumn<NestingResultGroup, int>(columns, 1, x => x.quan, "Quantity", _col());
            AddPropertyColumn<NestingResultGroup, string>(columns, 2, x => x.SizeSummary, "Size", _col(8));
            AddTemplateColumn<NestingResultGroup>(columns, 3, "Length", _col(),
                context => cell => cell.AddContent(0, LengthText(context.Item.length)));
        }));
        // Each group row gets its own child grid, built from that group's Items when the row is
        // expanded.
        results.AddAttribute(7, "ChildRowContent", (RenderFragment<CellContext<NestingResultGroup>>)(group => detail =>
        {
            detail.OpenElement(0, "div");
            detail.AddAttribute(1, "class", "ns-detail");
            detail.OpenComponent<SylanexDataGrid<NestedStock>>(2);
            detail.AddComponentParameter(3, "Items", group.Item.Items);
            detail.AddComponentParameter(4, "Filterable", false);
            // A height of auto lets each nested grid size to its rows instead of a fixed viewport.
            detail.AddComponentParameter(5, "Height", "auto");
            detail.AddAttribute(6, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<HierarchyColumn<NestedStock>>(0);
                columns.CloseComponent();
                AddPropertyColumn<NestedStock, int>(columns, 1, x => x.quan, "Quantity", _col());
                AddTemplateColumn<NestedStock>(columns, 2, "Length", _col(),
                    s => cell => cell.AddContent(0, LengthText(s.Item.length)));
                AddPropertyColumn<NestedStock, int>(columns, 3, x => x.partCount, "Parts Nested", _col());
                AddTemplateColumn<NestedStock>(columns, 4, "Remnant", _col(),
                    s => cell => cell.AddContent(0, LengthText(s.Item.rem)));
            }));
            // The innermost level lists the parts nested on one stock length, with no hierarchy
            // column because it does not expand further.
            detail.AddAttribute(7, "ChildRowContent", (RenderFragment<CellContext<NestedStock>>)(stock => parts =>
            {
                parts.OpenElement(0, "div");
                parts.AddAttribute(1, "class", "ns-detail");
                parts.OpenComponent<SylanexDataGrid<NestingItem>>(2);
                parts.AddComponentParameter(3, "Items", stock.Item.Parts);
                parts.AddComponentParameter(4, "Filterable", false);
                parts.AddComponentParameter(5, "Height", "auto");
                parts.AddAttribute(6, "Columns", (RenderFragment)(columns =>
                {
                    AddPropertyColumn<NestingItem, int>(columns, 0, x => x.quan, "Quantity", _col());
                    AddPropertyColumn<NestingItem, string>(columns, 1, x => x.mark, "Mark", _col());
                    AddTemplateColumn<NestingItem>(columns, 2, "Length", _col(),
                        part => cell => cell.AddContent(0, LengthText(part.Item.length)));
                }));
                parts.CloseComponent();
                parts.CloseElement();
            }));
            detail.CloseComponent();
            detail.CloseElement();
        }));
        results.CloseComponent();
        results.CloseElement();
    }

    /// <summary>
    /// One fragment serves both item tabs. The stock flag picks the captions, the current item, the
    /// selection set, the empty-text wording and whether the Mark column appears. The VM parameter
    /// shadows the property and is what CanEdit is read from. Keying the grid "stock" or "parts"
    /// makes Blazor build a fresh grid when switching tabs, instead of reusing one grid's internal
    /// state for the other list.
    /// </summary>
    RenderFragment ItemGrid(NestingSandboxViewModel VM, IList<NestingItem> items, bool stock) => __builder2 =>
    {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "ns-pane");

        __builder2.OpenElement(2, "div");
        __builder2.AddAttribute(3, "class", "ns-toolbar");

        __builder2.OpenElement(4, "button");
        __builder2.AddAttribute(5, "type", "button");
        __builder2.AddAttribute(6, "class", "ns-tool ns-tool-primary");
        __builder2.AddAttribute(7, "title", stock ? "Add stock" : "Add part");
        __builder2.AddAttribute(8, "aria-label", stock ? "Add stock" : "Add part");
        // AddItem clears the search, creates the row through the view model and makes it current
        // and selected.
        __builder2.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddItem(stock)));
        __builder2.AddMarkupContent(10, AddIcon);
        __builder2.CloseElement();

        __builder2.OpenElement(11, "button");
        __builder2.AddAttribute(12, "type", "button");
        __builder2.AddAttribute(13, "class", "ns-tool");
        __builder2.AddAttribute(14, "title", stock ? "Delete stock" : "Delete part");
        __builder2.AddAttribute(15, "aria-label", stock ? "Delete stock" : "Delete part");
        // Delete acts on the view model's current item, so the button is disabled whenever there
        // is none.
        __builder2.AddAttribute(16, "disabled", Current(stock) is null);
        __builder2.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(stock)));
        __builder2.AddMarkupContent(18, DeleteIcon);
        __builder2.CloseElement();

        __builder2.OpenElement(19, "div");
        __builder2.AddAttribute(20, "class", "ns-search");
        __builder2.OpenComponent<MudTextField<string>>(21);
        __builder2.AddComponentParameter(22, "Placeholder", "Search");
        __builder2.AddComponentParameter(23, "Variant", Variant.Text);
        __builder2.AddComponentParameter(24, "Margin", Margin.Dense);
        __builder2.AddComponentParameter(25, "Immediate", true);
        __builder2.AddComponentParameter(26, "Adornment", Adornment.End);
        __builder2.AddComponentParameter(27, "AdornmentIcon", SearchIcon);
        __builder2.AddComponentParameter(28, "Value", _search);
        // An EventCallback created with this page as receiver re-renders the page after the
        // handler runs. The grid then re-applies Matches with the new _search.
        __builder2.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
        __builder2.CloseComponent();
        __builder2.CloseElement();

        __builder2.CloseElement();

        __builder2.OpenElement(30, "div");
        __builder2.AddAttribute(31, "class", "ns-grid");
        __builder2.OpenComponent<SylanexDataGrid<NestingItem>>(32);
        __builder2.AddComponentParameter(33, "Items", items);
        // Matches reads _search each time it is called, so the filter follows the field without
        // the grid being handed a new list.
        __builder2.AddComponentParameter(34, "QuickFilter", (Func<NestingItem, bool>)Matches);
        __builder2.AddComponentParameter(35, "CurrentItem", Current(stock));
        __builder2.AddComponentParameter(36, "CurrentItemChanged", EventCallback.Factory.Create<NestingItem>(this, i => SetCurrent(stock, i)));
        __builder2.AddComponentParameter(37, "SelectedItems", Selected(stock));
        __builder2.AddComponentParameter(38, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<NestingItem>>(this, s => SetSelected(stock, s)));
        // The row class is built from the current item, so exactly that row is highlighted.
        __builder2.AddComponentParameter(39, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc(Current(stock)));
        // Editing is gated here by the view model. Each data column below sets Editable to false
        // and supplies its own editor through GridCell instead.
        __builder2.AddComponentParameter(40, "CanEdit", VM.CanEdit);
        __builder2.AddComponentParameter(41, "Filterable", false);
        __builder2.AddAttribute(42, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenElement(0, "p");
            empty.AddAttribute(1, "class", "ns-empty");
            empty.AddContent(2, stock ? "No stock yet. Press + to add a length." : "No parts yet. Press + to add a part.");
            empty.CloseElement();
        }));
        __builder2.AddAttribute(43, "Columns", (RenderFragment)(columns =>
        {
            // The first column is a narrow selector that makes its row current when clicked.
            columns.OpenComponent<TemplateColumn<NestingItem>>(0);
            columns.AddComponentParameter(1, "Sortable", false);
            columns.AddComponentParameter(2, "Filterable", false);
            columns.AddComponentParameter(3, "Editable", false);
            columns.AddComponentParameter(4, "CellStyle", "ns-select-col");
            columns.AddComponentParameter(5, "HeaderStyle", "ns-select-col");
            columns.AddAttribute(6, "CellTemplate", (RenderFragment<CellContext<NestingItem>>)(context => select =>
            {
                select.OpenElement(0, "span");
                select.AddAttribute(1, "class", "ns-row-select");
                select.AddAttribute(2, "title", "Select row");
                select.AddAttribute(3, "aria-label", "Select row");
                select.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCurrent(stock, context.Item)));
                // Stopping propagation keeps this click from also reaching the grid's row click
                // handling, so the row is set current only through SetCurrent.
                select.AddEventStopPropagationAttribute(5, "onclick", true);
                select.AddMarkupContent(6, SelectIcon);
                select.CloseElement();
            }));
            columns.CloseComponent();

            // Mark is shown only on the parts grid; stock rows have no Mark column.
            if (!stock)
            {
                AddTemplateColumn<NestingItem>(columns, 7, "Mark", _col(),
                    context => GridCell(context.Item, "Mark",
                        cell => cell.AddContent(0, context.Item.mark),
                        TextEditor(context.Item.mark, v => SetMark(context.Item, v), null, "Mark")),
                    editable: false);
            }

            AddTemplateColumn<NestingItem>(columns, 8, "Quantity", _col(),
                context => GridCell(context.Item, "Quantity",
                    cell => cell.AddContent(0, context.Item.quan),
                    editor =>
                    {
                        editor.OpenComponent<SylanexNumberCell>(0);
                        // Quantity is edited as a decimal with format "0" and cast back to int,
                        // which truncates toward zero; for example, 2.7 becomes 2.
                        editor.AddComponentParameter(1, "Value", (decimal)context.Item.quan);
                        editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => SetQuan(context.Item, (int)v)));
                        editor.AddComponentParameter(3, "Format", "0");
                        editor.AddComponentParameter(4, "IntBacked", true);
                        editor.AddComponentParameter(5, "Validation", (Func<decimal, string>)SylanexGridFormat.WholeNumber);
                        editor.AddComponentParameter(6, "Label", "Quantity");
                        editor.CloseComponent();
                    }),
                editable: false);

            // Suggestions narrow down column by column: types are searched alone, sizes within the
            // row's type, and grades within its type and size. A null term is replaced by an empty
            // string before searching.
            AddTemplateColumn<NestingItem>(columns, 9, "Type", _col(5),
                context => GridCell(context.Item, "Type",
                    cell => cell.AddContent(0, context.Item.type),
                    AutocompleteEditor(context.Item.type, v => SetType(context.Item, v),
                        (term, token) => SearchTypes(term ?? string.Empty, token), "Type")),
                editable: false);

            AddTemplateColumn<NestingItem>(columns, 10, "Size", _col(8),
                context => GridCell(context.Item, "Size",
                    cell => cell.AddContent(0, context.Item.size),
                    AutocompleteEditor(context.Item.size, v => SetSize(context.Item, v),
                        (term, token) => SearchSizes(context.Item.type, term ?? string.Empty, token), "Size")),
                editable: false);

            AddTemplateColumn<NestingItem>(columns, 11, "Grade", _col(6),
                context => GridCell(context.Item, "Grade",
                    cell => cell.AddContent(0, context.Item.grade),
                    AutocompleteEditor(context.Item.grade, v => SetGrade(context.Item, v),
                        (term, token) => SearchGrades(context.Item.type, context.Item.size, term ?? string.Empty, token), "Grade")),
                editable: false);

            // Length is edited as formatted text. SetLength parses it back, and LengthError
            // supplies the message the cell shows for text that cannot be parsed.
            AddTemplateColumn<NestingItem>(columns, 12, "Length", _col(6),
                context => GridCell(context.Item, "Length",
                    cell => cell.AddContent(0, LengthText(context.Item.length)),
                    TextEditor(LengthText(context.Item.length), v => SetLength(context.Item, v), LengthError, "Length")),
                editable: false);
        }));
        __builder2.SetKey(stock ? "stock" : "parts");
        __builder2.CloseComponent();
        __builder2.CloseElement();

        __builder2.CloseElement();
    };

    /// <summary>
    /// The read-only display and the editor are bundled into one SylanexGridCell, which is
    /// identified by the row item and a field name, for example "Quantity".
    /// </summary>
    static RenderFragment GridCell(NestingItem item, string field, RenderFragment display, RenderFragment editor) => cell =>
    {
        cell.OpenComponent<SylanexGridCell<NestingItem>>(0);
        cell.AddComponentParameter(1, "Item", item);
        cell.AddComponentParameter(2, "Field", field);
        cell.AddAttribute(3, "ChildContent", display);
        cell.AddAttribute(4, "Editor", editor);
        cell.CloseComponent();
    };

    /// <summary>
    /// Validation is passed only when it is non-null, so a text cell without a validator keeps the
    /// component's default for that parameter.
    /// </summary>
    RenderFragment TextEditor(string value, Action<string> changed, Func<string, string> validation, string label) => editor =>
    {
        editor.OpenComponent<SylanexTextCell>(0);
        editor.AddComponentParameter(1, "Value", value);
        editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        if (validation is not null)
        {
            editor.AddComponentParameter(3, "Validation", validation);
        }
        editor.AddComponentParameter(4, "Label", label);
        editor.CloseComponent();
    };

    /// <summary>
    /// CreateValue returns the typed text unchanged, so a value missing from the suggestions is
    /// still accepted as entered. MaxItems caps the list at 25 suggestions.
    /// </summary>
    RenderFragment AutocompleteEditor(string value, Action<string> changed,
        Func<string, CancellationToken, Task<IEnumerable<string>>> search, string label) => editor =>
    {
        editor.OpenComponent<SylanexAutocompleteCell<string>>(0);
        editor.AddComponentParameter(1, "Value", value);
        editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        editor.AddComponentParameter(3, "SearchFunc", search);
        editor.AddComponentParameter(4, "CreateValue", (Func<string, string>)(text => text));
        editor.AddComponentParameter(5, "Label", label);
        editor.AddComponentParameter(6, "MaxItems", 25);
        editor.CloseComponent();
    };

    /// <summary>
    /// The caller supplies each menu item's sequence number so the four items stay distinct within
    /// the menu fragment. Parameters inside each item restart at 0.
    /// </summary>
    void AddMenuItem(RenderTreeBuilder menu, int sequence, string text, Func<Task> onClick)
    {
        menu.OpenComponent<MudMenuItem>(sequence);
        menu.AddComponentParameter(0, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        menu.AddAttribute(1, "ChildContent", (RenderFragment)(item => item.AddContent(0, text)));
        menu.CloseComponent();
    }

    /// <summary>
    /// Property columns bind a typed expression such as x =&gt; x.quan, with filtering off and the
    /// same style applied to the cell and the header.
    /// </summary>
    static void AddPropertyColumn<T, TProperty>(RenderTreeBuilder columns, int sequence,
        Expression<Func<T, TProperty>> property, string title, string style)
    {
        columns.OpenComponent<PropertyColumn<T, TProperty>>(sequence);
        columns.AddComponentParameter(0, "Property", property);
        columns.AddComponentParameter(1, "Title", title);
        columns.AddComponentParameter(2, "Filterable", false);
        columns.AddComponentParameter(3, "CellStyle", style);
        columns.AddComponentParameter(4, "HeaderStyle", style);
        columns.CloseComponent();
    }

    /// <summary>
    /// Editable is set only when a value is passed. A null value leaves the column's own default in
    /// place, while the item grids pass false explicitly.
    /// </summary>
    static void AddTemplateColumn<T>(RenderTreeBuilder columns, int sequence, string title, string style,
        RenderFragment<CellContext<T>> cell, bool? editable = null)
    {
        columns.OpenComponent<TemplateColumn<T>>(sequence);
        columns.AddComponentParameter(0, "Title", title);
        columns.AddComponentParameter(1, "Filterable", false);
        if (editable.HasValue)
        {
            columns.AddComponentParameter(2, "Editable", editable.Value);
        }
        columns.AddComponentParameter(3, "CellStyle", style);
        columns.AddComponentParameter(4, "HeaderStyle", style);
        columns.AddAttribute(5, "CellTemplate", cell);
        columns.CloseComponent();
    }

    /// <summary>
    /// A width of 1% with nowrap shrinks the column to its content.
    /// </summary>
    static string _col() => "width:1%;white-space:nowrap;";

    /// <summary>
    /// Invariant formatting keeps a dot as the decimal separator in every culture; for example, 8.5
    /// gives "min-width:8.5rem;" rather than "8,5rem".
    /// </summary>
    static string _col(double minRem) =>
        FormattableString.Invariant($"min-width:{minRem}rem;width:1%;white-space:nowrap;");

    void NewNest()
    {
        // The new nest comes from the view model, and the search is cleared so its item grids
        // start unfiltered.
        VM.NewNest();
        _search = null;
    }

    /// <summary>
    /// A null name is stored as an empty string. Edited runs even when there is no current nest,
    /// which still triggers a render.
    /// </summary>
    void SetName(string value)
    {
        if (VM?.CurrentNest is { } nest)
        {
            nest.Name = value ?? string.Empty;
        }
        Edited();
    }

    /// <summary>
    /// The current item lives on the view model, unlike the selection sets, which live on this
    /// page.
    /// </summary>
    NestingItem Current(bool stock) => stock ? VM?.CurrentStockItem : VM?.CurrentPartItem;

    HashSet<NestingItem> Selected(bool stock) => stock ? _stockSelected : _partSelected;

    void SetSelected(bool stock, HashSet<NestingItem> selected)
    {
        if (stock) _stockSelected = selected; else _partSelected = selected;
    }

    /// <summary>
    /// Making an item current also replaces the selection with just that item, or with an empty set
    /// when item is null, so the highlight and the selection never point at different rows.
    /// </summary>
    void SetCurrent(bool stock, NestingItem item)
    {
        if (VM is null) return;
        if (stock) VM.CurrentStockItem = item; else VM.CurrentPartItem = item;
        SetSelected(stock, item is null ? new HashSet<NestingItem>() : new HashSet<NestingItem> { item });
        RequestRender();
    }

    /// <summary>
    /// The search is cleared before adding so the new, mostly empty row is not filtered out of
    /// view.
    /// </summary>
    void AddItem(bool stock)
    {
        if (VM is null) return;
        _search = null;
        var item = stock ? VM.NewStockItem() : VM.NewPartItem();
        SetCurrent(stock, item);
    }

    /// <summary>
    /// The view model removes its own current item for that grid, and the page then empties the
    /// matching selection set.
    /// </summary>
    void DeleteItem(bool stock)
    {
        if (VM is null) return;
        if (stock) VM.DeleteStockItem(); else VM.DeletePartItem();
        SetSelected(stock, new HashSet<NestingItem>());
        RequestRender();
    }

    /// <summary>
    /// A blank search matches every row. Otherwise the trimmed term is compared case-insensitively
    /// as a substring against type, size, grade, mark and the formatted length; for example, " abc
    /// " matches a grade of "ABC-1". A zero length formats as empty, so it matches nothing.
    /// </summary>
    bool Matches(NestingItem item)
    {
        if (string.IsNullOrWhiteSpace(_search)) return true;
        var term = _search.Trim();
        return Contains(item.type, term)
               || Contains(item.size, term)
               || Contains(item.grade, term)
               || Contains(item.mark, term)
               || Contains(LengthText(item.length), term);
    }

    /// <summary>
    /// The grouping is cached to avoid recomputing it on every render. It is rebuilt only when the
    /// nest instance, its result count or VM.ResultsRevision differs from the last call. For
    /// example, with 3 results and revision 0, the first call rebuilds because the cache holds -1,
    /// and later renders get the same list until a run changes the count or the revision. A count
    /// of 0 yields a new empty list without touching GroupedResults.
    /// </summary>
    List<NestingResultGroup> Groups(Nest nest)
    {
        var count = nest.Results?.Count ?? 0;
        var revision = VM?.ResultsRevision ?? 0;
        if (!ReferenceEquals(nest, _groupsNest) || count != _groupsCount || revision != _groupsRevision)
        {
            _groups = count == 0 ? new List<NestingResultGroup>() : nest.GroupedResults;
            _groupsNest = nest;
            _groupsCount = count;
            _groupsRevision = revision;
        }
        return _groups;
    }

    /// <summary>
    /// Each setter writes straight into the NestingItem and then calls Edited, so the view model
    /// hears about every cell change.
    /// </summary>
    void SetQuan(NestingItem item, int value)
    {
        item.quan = value;
        Edited();
    }

    /// <summary>
    /// Null is stored as an empty string in each text setter.
    /// </summary>
    void SetMark(NestingItem item, string value)
    {
        item.mark = value ?? string.Empty;
        Edited();
    }

    void SetType(NestingItem item, string value)
    {
        item.type = value ?? string.Empty;
        Edited();
    }

    void SetSize(NestingItem item, string value)
    {
        item.size = value ?? string.Empty;
        Edited();
    }

    void SetGrade(NestingItem item, string value)
    {
        item.grade = value ?? string.Empty;
        Edited();
    }

    /// <summary>
    /// Blank text sets the length to 0, which LengthText shows as blank again. Text that parses is
    /// cast to int and stored. Text that fails to parse leaves the old length in place, although
    /// Edited still runs.
    /// </summary>
    void SetLength(NestingItem item, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            item.length = 0;
        }
        else if (Calteto.Tools.Length.TryParse(text, out var value))
        {
            item.length = (int)value;
        }
        Edited();
    }

    /// <summary>
    /// A null result means no error, so blank text and parseable text are both accepted; only
    /// non-blank, unparseable text produces the message.
    /// </summary>
    static string LengthError(string text)
    {
        return !string.IsNullOrWhiteSpace(text) && !Calteto.Tools.Length.TryParse(text, out _)
            ? "Enter a length such as 9' - 3 - 1/2\"."
            : null;
    }

    /// <summary>
    /// Every edit goes through here, so the view model is notified before the page renders the
    /// change.
    /// </summary>
    void Edited()
    {
        VM?.NotifyChanged();
        RequestRender();
    }

    /// <summary>
    /// With no view model, the search returns an empty suggestion list instead of reaching the
    /// catalog.
    /// </summary>
    Task<IEnumerable<string>> SearchTypes(string value, CancellationToken token) =>
        VM is null
            ? Task.FromResult(Enumerable.Empty<string>())
            : PurchaseOrderCatalog.FilterTypes(VM.SizeCache, value);

    Task<IEnumerable<string>> SearchSizes(string type, string value, CancellationToken token) =>
        VM is null
            ? Task.FromResult(Enumerable.Empty<string>())
            : PurchaseOrderCatalog.FilterSizes(VM.SizeCache, type, value);

    Task<IEnumerable<string>> SearchGrades(string type, string size, string value, CancellationToken token) =>
        VM is null
            ? Task.FromResult(Enumerable.Empty<string>())
            : PurchaseOrderCatalog.FilterGrades(VM.SizeCache, type, size, value);

    /// <summary>
    /// Zero and blank map to each other: LengthText shows 0 as empty, and SetLength turns empty
    /// back into 0.
    /// </summary>
    static string LengthText(int length) => length == 0 ? string.Empty : Calteto.Tools.Length.Format(length);

    /// <summary>
    /// A null field compares as no match instead of throwing.
    /// </summary>
    static bool Contains(string value, string term) =>
        value?.Contains(term, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Thin wrappers turn view-model calls into Task-returning handlers for the button and menu
    /// event callbacks.
    /// </summary>
    Task ShowMore() => VM.ShowMoreAsync();

    Task RunNest() => VM.RunNestAsync();

    Task PreviewNest() => VM.PrintAsync(NestingPrintKind.Preview);

    Task PrintNest() => VM.PrintAsync(NestingPrintKind.Print);

    Task PdfNest() => VM.PrintAsync(NestingPrintKind.Pdf);

    Task DesignNest() => VM.PrintAsync(NestingPrintKind.Design);

    /// <summary>
    /// Save commits the open cell first — otherwise a value typed just before
    /// Save is in the grid but not yet in the model, and silently never reaches
    /// the nest. A commit that fails validation holds the Save back; the grid
    /// already says why in its error cell.
    /// </summary>
    async Task Save()
    {
        // Any outcome other than Failed lets the save go ahead.
        if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
        await VM.SaveAsync();
    }

    /// <summary>
    /// Attach the page's commit to the VM and hand the VM to the session.
    /// Called from OnParametersSet and OnInitializedAsync.
    /// </summary>
    void AttachSession()
    {
        // Without a view model there is nothing to attach. A null Session is skipped, but the
        // commit is still attached to the view model.
        if (VM is null) return;
        VM.AttachEditCommit(CommitOpenCellAsync);
        Session?.Attach(VM);
    }

    /// <summary>
    /// Commit the grid's open edit on the renderer's dispatcher. Once the
    /// page is disposed there is nothing to commit, and Committed is reported.
    /// </summary>
    async Task<FocusedCommitOutcome> CommitOpenCellAsync()
    {
        // The default of Committed means that after disposal, callers such as a save are not
        // blocked by a page that can no longer commit.
        var outcome = FocusedCommitOutcome.Committed;
        if (!IsDisposed)
        {
            // InvokeAsync runs the commit on the renderer's dispatcher, because the view model may
            // call this from outside a render event. The outcome is assigned inside the lambda and
            // read once the await completes.
            await InvokeAsync(async () => outcome = await _openEdits.CommitAsync());
        }
        return outcome;
    }

    public override void Dispose()
    {
        // Detach before the page goes, so the VM never calls into a dead page.
        VM?.AttachEditCommit(null);
        base.Dispose();
    }

}
