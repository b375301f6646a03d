/*
 * Task page reachable at three routes, whose render tree is built by hand: a toolbar of commands,
 * an optional search panel, either a grid or a board of tasks, and a busy overlay. On
 * initialization and on each parameter update, ApplyRoute asks TaskPageViewModel.ForRoute for the
 * view model that fits the current URL and swaps it into VM. Whenever VM changes, the page
 * unregisters from the previous view model, registers with the new one and observes its
 * Parameters. Toolbar handlers either forward to VM or call into child components whose references
 * are captured during rendering. Dispose unregisters the page from whatever view model it is still
 * attached to.
 */
using Cards.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Tasks;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace DorriRio.Blazor;

/// <summary>
/// The three routes differ in URL only; ApplyRoute passes the current relative path to ForRoute,
/// which picks the view model.
/// </summary>
[Authorize]
[Route("/tasks")]
[Route("/tasks/my")]
[Route("/tasks/followup")]
public class TasksPage : ViewModelComponentBase<ITaskWorkbench>
{
    /// <summary>
    /// Set only by the reference capture when the grid renders; null until then, and nothing here
    /// clears it when the board replaces the grid.
    /// </summary>
    TaskRowsGrid? _rows;
    /// <summary>
    /// Set by the reference capture when the search panel renders; stays as last assigned after the
    /// panel is closed, which is why Find also checks _paramsOpen.
    /// </summary>
    TaskSearchBox? _search;
    /// <summary>
    /// The view model this page last called AttachView on, kept apart from VM so DetachScreen can
    /// still reach the old instance after VM has been replaced.
    /// </summary>
    ITaskWorkbench? _attached;
    /// <summary>
    /// The search panel starts open, so the first Find goes through the search box.
    /// </summary>
    bool _paramsOpen = true;
    bool _kanban;

    /// <summary>
    /// Filled by the column order picker's ValueChanged and handed to the grid as Order; holds the
    /// enum's default until the picker reports a value.
    /// </summary>
    TaskColumnOrderMode _columnOrder;

    /// <summary>
    /// _hostVm is the view model supplied from outside the page; _resolvedVm remembers the page
    /// view model created when there was no host, so it is not mistaken later for a new host.
    /// </summary>
    ITaskWorkbench? _hostVm;
    ITaskWorkbench? _resolvedVm;

    [Inject] IJSRuntime JS { get; set; } = default!;
    [Inject] NavigationManager Navigation { get; set; } = default!;
    [Inject] IServiceProvider Services { get; set; } = default!;

    IDocument? ParentDocument => VM?.ParentDocument;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as (a selected task that is still in Tasks)
    /// or (a WebTaskWorkbench that reports a selection); a selection removed from Tasks still
    /// allows deletion in the web workbench case.
    /// </summary>
    bool CanDelete => VM?.SelectedTask is not null
        && VM.Tasks.Contains(VM.SelectedTask)
        || VM is WebTaskWorkbench { HasSelection: true };

    /// <summary>
    /// VM is captured as the host before ApplyRoute can overwrite it with the route's view model.
    /// </summary>
    protected override void OnInitialized()
    {
        _hostVm = VM;
        ApplyRoute();
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        // A VM that differs from the one this page resolved itself came from outside, so it
        // becomes the new host; without the ReferenceEquals check the page's own resolved view
        // model would be taken as the host on the next update.
        if (VM is not null && !ReferenceEquals(VM, _resolvedVm))
            _hostVm = VM;

        ApplyRoute();
        base.OnParametersSet();
    }

    void ApplyRoute()
    {
        // The path is relative to the base URI, e.g. "tasks/my" for /tasks/my, so the choice does
        // not depend on where the app is hosted.
        var page = TaskPageViewModel.ForRoute(
            _hostVm, VM, Services, Navigation.ToBaseRelativePath(Navigation.Uri));
        // Only a view model created without a host is recorded; with a host, _resolvedVm keeps its
        // earlier value.
        if (_hostVm is null)
            _resolvedVm = page;
        // VM is assigned only when a different instance comes back, so an unchanged result leaves
        // it untouched.
        if (!ReferenceEquals(VM, page))
            VM = page;
    }

    /// <summary>
    /// Detaching first keeps the page registered with at most one view model at a time; the new one
    /// is then attached and remembered in _attached.
    /// </summary>
    protected override void OnViewModelChanged()
    {
        DetachScreen();
        if (VM is { } vm)
        {
            vm.AttachView(this);
            _attached = vm;
        }

        if (VM is not null)
            ObservePath(() => VM.Parameters);
    }

    /// <summary>
    /// The page unregisters from its view model before the base class disposes, so the view model
    /// no longer holds this page.
    /// </summary>
    public override void Dispose()
    {
        DetachScreen();
        base.Dispose();
    }

    /// <summary>
    /// Repeated calls are harmless: after the first one _attached is null and the method returns at
    /// once.
    /// </summary>
    void DetachScreen()
    {
        if (_attached is null)
            return;

        _attached.DetachView(this);
        _attached = null;
    }

    void ToggleParameters() => _paramsOpen = !_paramsOpen;

    void ShowGrid() => _kanban = false;
    void ShowKanban() => _kanban = true;

    /// <summary>
    /// With the panel open, the search box runs its own Find instead of the page calling
    /// VM.FindTasks; with the panel closed, or before the box has rendered, the view model searches
    /// directly.
    /// </summary>
    void Find()
    {
        if (_paramsOpen && _search is not null)
        {
            _search.Find();
            return;
        }

        VM?.FindTasks();
    }

    void Clear() => VM?.ClearParameters();

    void New() => VM?.NewTask();

    /// <summary>
    /// Does nothing unless the view model shows a Save command at all.
    /// </summary>
    async Task Save()
    {
        if (VM is not { ShowSave: true })
            return;

        // The JavaScript step is awaited before VM.Save starts, so it has finished before saving
        // begins.
        await FocusedInputCommit.BeforeSave(JS);
        await VM.Save();
    }

    void Delete() => VM?.DeleteTask();

    /// <summary>
    /// With no grid captured yet this completes at once instead of returning null.
    /// </summary>
    Task Edit() => _rows?.BeginEditAsync() ?? Task.CompletedTask;

    /// <summary>
    /// Each list command returns a completed task when there is no view model, so the menu's
    /// callbacks always have something to await.
    /// </summary>
    Task PreviewList() => VM is null ? Task.CompletedTask : VM.PreviewListAsync();
    Task PrintList() => VM is null ? Task.CompletedTask : VM.PrintListAsync();
    Task PdfList() => VM is null ? Task.CompletedTask : VM.PdfListAsync();
    Task DesignList() => VM is null ? Task.CompletedTask : VM.DesignListAsync();

    /// <summary>
    /// Inline SVG markup rendered as MarkupString; the collapsed icon is the expanded triangle
    /// rotated 180 degrees about its centre (16,16).
    /// </summary>
    const string ExpandedIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16,0L32,19.745 0,19.745z\" /></svg>";
    const string CollapsedIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"rotate(180 16 16)\" d=\"M16,0L32,19.745 0,19.745z\" /></svg>";
    const string FindIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-2.888 -2.888 36.23 36.23\"><path fill=\"currentColor\" d=\"M12.003748,4.5049986C10.494726,4.5309996 8.9806971,4.987008 7.7016882,5.9000024 4.5866403,8.1250076 4.0476317,12.220008 6.5006675,15.049994 8.9517054,17.875006 13.465759,18.364996 16.581798,16.140005 19.698844,13.915 20.235855,9.8199996 17.783826,6.9899983 16.404809,5.3980035 14.373776,4.5479979 12.305754,4.5049986 12.205747,4.5029997 12.104748,4.5029997 12.003748,4.5049986z M12.127743,2.0721107E-06C15.724792,-0.0019966637 19.286836,1.4420032 21.684881,4.2050108 25.103918,8.1500015 25.075918,13.549994 22.002878,17.435003L31.444,28.325001 26.299932,32.000002 16.892806,21.15C11.969737,23.054996 6.0676631,21.830006 2.5996136,17.834997 -1.5464387,13.049994 -0.63543081,6.1250085 4.6346449,2.3600098 6.8586745,0.77200525 9.5027079,0.0010016877 12.127743,2.0721107E-06z\" /></svg>";
    const string ClearIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.1999998,0L16,8.7999997 24.799999,0 32,7.1999998 23.2,16 32,24.799999 24.799999,32 16,23.2 7.1999998,32 0,24.799999 8.7999997,16 0,7.1999998z\" /></svg>";
    const string NewIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" /></svg>";
    const string SaveIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M5.3999969,24.699982L5.3999969,27.899994 26.199997,27.899994 26.199997,24.699982z M8.2999927,0L12.299995,0 12.299995,8.1000061 8.2999927,8.1000061z M0,0L5.2999908,0 5.2999908,9.7999878 26.199997,9.7999878 26.199997,0 31.700001,0 31.700001,32 0,32z\" /></svg>";
    const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";
    const string PrintIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M10,24L20,24 20,26 10,26z M10,20L22,20 22,22 10,22z M8,18L8,30 24,30 24,18z M28,10.400009C27.100006,10.400009 26.400024,11.100006 26.400024,12 26.400024,12.900009 27.100006,13.600006 28,13.600006 28.900024,13.600006 29.600006,12.900009 29.600006,12 29.600006,11.100006 28.900024,10.400009 28,10.400009z M2,8L30,8C31.100006,8,32,8.9000092,32,10L32,22C32,23.100006,31.100006,24,30,24L26,24 26,30C26,31.100006,25.100006,32,24,32L8,32C6.9000244,32,6,31.100006,6,30L6,24 2,24C0.90002441,24,0,23.100006,0,22L0,10C0,8.9000092,0.90002441,8,2,8z M8,0L24,0C25.100006,0,26,0.90000916,26,2L26,6 24,6 24,2 8,2 8,6 6,6 6,2C6,0.90000916,6.9000244,0,8,0z\" /></svg>";

    /// <summary>
    /// Sequence numbers are fixed literals per call site that Blazor uses to diff renders; they
    /// must stay constant and ascending in source order, gaps such as 15 or 24 are harmless, and
    /// reusing or renumbering them would break how frames are matched between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a view model only a short message is rendered and none of the handlers below are
        // wired up.
        if (VM is null)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Class", "pa-4");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(3, "Task Manager is not available.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tasks-page");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tasks-toolbar sc-menu-bar sc-manager-bar");

        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "class", "po-tool");
        builder.AddAttribute(11, "title", "Search Parameters");
        builder.AddAttribute(12, "aria-label", "Search Parameters");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleParameters));
        // The icon follows _paramsOpen, so it flips on the next render after ToggleParameters.
        builder.AddContent(14, (MarkupString)(_paramsOpen ? ExpandedIcon : CollapsedIcon));
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "po-tool");
        builder.AddAttribute(19, "title", "Find");
        builder.AddAttribute(20, "aria-label", "Find");
        // The two-argument overload adds a bool attribute set to true, so the button carries
        // data-sc-find with no meaningful value.
        builder.AddAttribute(21, "data-sc-find");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Find));
        builder.AddContent(23, (MarkupString)FindIcon);
        builder.CloseElement();

        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "po-tool");
        builder.AddAttribute(28, "title", "Clear Search Parameters");
        builder.AddAttribute(29, "aria-label", "Clear Search Parameters");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
        builder.AddContent(31, (MarkupString)ClearIcon);
        builder.CloseElement();

        builder.OpenElement(33, "button");
        builder.AddAttribute(34, "type", "button");
        builder.AddAttribute(35, "class", "po-tool po-tool-primary");
        builder.AddAttribute(36, "title", "New Task");
        builder.AddAttribute(37, "aria-label", "New Task");
        // New is blocked while the view model reports it is busy.
        builder.AddAttribute(38, "disabled", VM.IsBusy);
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, New));
        builder.AddContent(40, (MarkupString)NewIcon);
        builder.CloseElement();

        // Save is rendered only when the view model shows it, and even then it stays disabled
        // until CanSave is true.
        if (VM.ShowSave)
        {
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "po-tool po-tool-primary");
            builder.AddAttribute(44, "title", "Save");
            builder.AddAttribute(45, "aria-label", "Save");
            builder.AddAttribute(46, "disabled", !VM.CanSave);
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddContent(48, (MarkupString)SaveIcon);
            builder.CloseElement();
        }

        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "type", "button");
        builder.AddAttribute(51, "class", "po-tool");
        builder.AddAttribute(52, "title", "Delete Selected Task");
        builder.AddAttribute(53, "aria-label", "Delete Selected Task");
        builder.AddAttribute(54, "disabled", !CanDelete);
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
        builder.AddContent(56, (MarkupString)DeleteIcon);
        builder.CloseElement();

        // The toolbar picker is the only column order control, since the grid is told not to show
        // its own menu; its choice reaches the grid through _columnOrder.
        builder.OpenComponent<TaskColumnOrderPicker>(58);
        builder.AddComponentParameter(59, "UserKey", VM.ColumnOrderUserKey);
        builder.AddComponentParameter(60, "ValueChanged",
            EventCallback.Factory.Create<TaskColumnOrderMode>(this, mode => _columnOrder = mode));
        builder.CloseComponent();

        // The print menu appears only when the view model enables desktop commands; its activator
        // button opens and closes the menu through the context's ToggleAsync.
        if (VM.DesktopCommands)
        {
            builder.OpenComponent<MudMenu>(61);
            builder.AddComponentParameter(62, "Dense", true);
            builder.AddComponentParameter(63, "Class", "po-menu");
            builder.AddComponentParameter(64, "AnchorOrigin", (Origin?)Origin.BottomLeft);
            builder.AddComponentParameter(65, "TransformOrigin", Origin.TopLeft);
            builder.AddAttribute(66, "ActivatorContent", (RenderFragment<MenuContext>)(context => b =>
            {
                b.OpenElement(67, "button");
                b.AddAttribute(68, "type", "button");
                b.AddAttribute(69, "class", "po-tool");
                b.AddAttribute(70, "title", "Print");
                b.AddAttribute(71, "aria-label", "Print");
                b.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync));
                b.AddContent(73, (MarkupString)PrintIcon);
                b.CloseElement();
            }));
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudMenuItem>(75);
                b.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviewList));
                b.AddAttribute(77, "ChildContent", (RenderFragment)(c => c.AddContent(78, "Preview")));
                b.CloseComponent();

                b.OpenComponent<MudMenuItem>(80);
                b.AddComponentParameter(81, "title", "Print");
                b.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintList));
                b.AddAttribute(83, "ChildContent", (RenderFragment)(c => c.AddContent(84, "Print")));
                b.CloseComponent();

                b.OpenComponent<MudMenuItem>(86);
                b.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PdfList));
                b.AddAttribute(88, "ChildContent", (RenderFragment)(c => c.AddContent(89, "Save to Pdf")));
                b.CloseComponent();

                b.OpenComponent<MudMenuItem>(91);
                b.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DesignList));
                b.AddAttribute(93, "ChildContent", (RenderFragment)(c => c.AddContent(94, "Design")));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "tasks-toolbar-views");

        // Immediate makes the field report every keystroke, and each value is written straight to
        // VM.QuickSearch.
        builder.OpenComponent<MudTextField<string>>(97);
        builder.AddComponentParameter(98, "Immediate", true);
        builder.AddComponentParameter(99, "Label", "Quick Search");
        builder.AddComponentParameter(100, "Placeholder", "Filter loaded tasks");
        builder.AddComponentParameter(101, "Margin", Margin.Dense);
        builder.AddComponentParameter(102, "Class", "tasks-quick-search");
        builder.AddComponentParameter(103, "Value", VM.QuickSearch);
        builder.AddComponentParameter(104, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => VM.QuickSearch = value));
        builder.CloseComponent();

        builder.OpenElement(106, "span");
        builder.AddAttribute(107, "class", "tasks-view-toggle");

        builder.OpenElement(108, "button");
        builder.AddAttribute(109, "type", "button");
        builder.AddAttribute(110, "title", "Grid");
        builder.AddAttribute(111, "aria-pressed", !_kanban);
        // A null class value makes Blazor omit the attribute, so only the active view button
        // carries tasks-view-on.
        builder.AddAttribute(112, "class", !_kanban ? "tasks-view-on" : null);
        builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowGrid));
        builder.AddContent(114, "Grid");
        builder.CloseElement();

        builder.OpenElement(116, "button");
        builder.AddAttribute(117, "type", "button");
        builder.AddAttribute(118, "title", "Board");
        builder.AddAttribute(119, "aria-pressed", _kanban);
        builder.AddAttribute(120, "class", _kanban ? "tasks-view-on" : null);
        builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowKanban));
        builder.AddContent(122, "Board");
        builder.CloseElement();

        // These three closes end the view toggle span, the views div and the toolbar div, in that
        // order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The search box exists only while the panel is open, and rendering it is what assigns
        // _search.
        if (_paramsOpen)
        {
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "tasks-params-wrap tasks-sb-host sc-select-on-focus");
            builder.OpenComponent<TaskSearchBox>(125);
            builder.AddComponentParameter(126, "VM", VM);
            builder.AddComponentReferenceCapture(127, value => _search = (TaskSearchBox)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Exactly one of board and grid is rendered; leaving the grid unrendered does not reset
        // _rows.
        if (_kanban)
        {
            builder.OpenComponent<TaskKanban>(128);
            builder.AddComponentParameter(129, "VM", VM);
            builder.CloseComponent();
        }
        else
        {
            // The grid alone receives the parent document and the column order chosen in the
            // toolbar.
            builder.OpenComponent<TaskRowsGrid>(130);
            builder.AddComponentParameter(131, "VM", VM);
            builder.AddComponentParameter(132, "Fill", true);
            builder.AddComponentParameter(133, "Paginate", true);
            builder.AddComponentParameter(134, "ParentDocument", ParentDocument);
            builder.AddComponentParameter(135, "Order", (TaskColumnOrderMode?)_columnOrder);
            builder.AddComponentParameter(136, "ShowColumnOrderMenu", false);
            builder.AddComponentReferenceCapture(137, value => _rows = (TaskRowsGrid)value);
            builder.CloseComponent();
        }

        // The busy overlay comes last inside the page div, after the toolbar, search panel and
        // task view.
        if (VM.IsBusy)
        {
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "tasks-busy");
            builder.OpenComponent<MudProgressCircular>(140);
            builder.AddComponentParameter(141, "Indeterminate", true);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
