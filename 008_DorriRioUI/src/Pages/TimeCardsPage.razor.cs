/*
 * Renders the payroll time cards screen by building its render tree by hand. A TimeCardsView grid
 * receives VM and _openEdits as two fixed cascading values, and a toolbar of menus and buttons as
 * a render fragment. Before calling into VM, most toolbar actions first commit any open grid cell,
 * either through the captured _view reference or through _openEdits. Loading starts once, in
 * OnInitializedAsync, after the session and edit-commit callback are attached. Dispose detaches
 * that callback. Job codes are looked up per row through CodesFor, cached per employee, and the
 * cache is cleared on Refresh.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Clock;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Components.Payroll;
using Dorririo.UI.Components.PayrollComponents;
using Dorririo.UI.Shell;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

/// <summary>
/// The page needs an authorized user and answers at /payroll/timecards.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/payroll/timecards")]
public class TimeCardsPage : InjectedViewModelComponentBase<TimeCardViewModel>
{
    /// <summary>
    /// Each icon constant is raw SVG markup that ToolButton writes straight into a button with
    /// AddMarkupContent. Because the fill is currentColor, the icon takes the button's text color.
    /// </summary>
    const string NewIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" /></svg>";

    const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";

    const string EditIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.286 -1.286 34.728 34.728\"><path fill=\"currentColor\" d=\"M1.867051,22.668933L9.3319602,30.132003 0,31.998993z M18.662943,5.8707967L26.128829,13.335851 11.199011,28.266969 3.7330038,20.800907z M25.196997,0C25.605364,-6.895516E-08,26.013352,0.15525171,26.324872,0.46575543L31.532841,5.6748109C32.155762,6.297802,32.155762,7.3078194,31.532841,7.9318176L27.994782,11.470847 20.53085,4.0047846 24.066832,0.46575543C24.379879,0.15525171,24.788628,-6.895516E-08,25.196997,0z\" /></svg>";

    const string RecalcIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.572624,14.878349 L16.572624,17.88599 C17.458042,17.698502 17.900749,17.237589 17.900749,16.503256 17.900749,15.888708 17.458042,15.347073 16.572624,14.878349 z M1.6819987,14.044979 L9.8970003,17.370966 6.3769975,19.284967 C8.2400036,22.789972 11.896001,25.193962 16.141994,25.193962 20.631998,25.193962 24.487993,22.521967 26.233004,18.687983 L29.466995,18.687983 C27.558001,24.216972 22.313997,28.208 16.141994,28.208 10.761998,28.208 6.0890031,25.17498 3.7130041,20.731012 L0,22.747004 z M15.611688,9.5973997 C15.221062,9.6755209 14.911166,9.8421783 14.682,10.097371 14.452833,10.352566 14.33825,10.662444 14.33825,11.027006 14.33825,11.412401 14.432,11.727488 14.6195,11.972264 14.807,12.217043 15.137729,12.464424 15.611688,12.71441 z M15.611688,6.7459998 L16.572624,6.7459998 16.572624,8.1209221 C17.666374,8.1521702 18.421583,8.2979956 18.838249,8.5583963 L18.838249,10.230176 C18.270542,9.8135338 17.515333,9.5895882 16.572624,9.5583401 L16.572624,13.159697 C17.718458,13.690917 18.502312,14.206512 18.924187,14.706484 19.346062,15.206455 19.556999,15.771527 19.556999,16.401699 19.556999,17.16728 19.293978,17.807869 18.767937,18.323465 18.241896,18.839062 17.510124,19.167168 16.572624,19.307785 L16.572624,21.003 15.611688,21.003 15.611688,19.370281 C14.455438,19.370281 13.515333,19.146334 12.791374,18.698444 L12.791374,16.956356 C13.109083,17.232382 13.540072,17.46414 14.084344,17.651628 14.628614,17.839117 15.137729,17.932863 15.611688,17.932863 L15.611688,14.456498 C14.382521,13.888823 13.586947,13.365415 13.224969,12.886275 12.862989,12.407136 12.682,11.839459 12.682,11.183248 12.682,10.40725 12.958041,9.7367153 13.510125,9.1716433 14.062208,8.6065722 14.762729,8.2667475 15.611688,8.1521702 z M16.141994,0 C21.460993,1.3985937E-07 26.084002,2.9670098 28.485001,7.3259869 L32,5.3049912 30.530991,14.044979 22.236994,10.916013 25.860003,8.8339815 C23.983004,5.3789964 20.351999,3.0140069 16.141994,3.0140066 11.653997,3.0140069 7.7980022,5.6860032 6.0520005,9.5189791 L2.8190002,9.5189791 C4.728003,3.9899893 9.9719973,1.3985937E-07 16.141994,0 z\" /></svg>";

    const string ToolsIcon = "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\"><path fill=\"currentColor\" d=\"M7.275,0 L12.45,1.2 8.325,4.8 12.825,9.825 15.45,7.2 15.375,7.05 C15.225,6.675 15.15,6.225 15.15,5.775 15.15,3.375 17.1,1.425 19.5,1.425 19.95,1.425 20.325,1.5 20.7,1.575 L18,2.925 18.45,6.675 22.125,7.275 23.55,4.575 C23.925,4.875 24,5.25 24,5.7 24,8.1 22.05,10.05 19.65,10.05 18.975,10.05 18.3,9.9 17.775,9.6 L17.7,9.525 15,12.2249 21.3,19.2749 22.95,21.0749 C23.55,21.7499 23.55,22.7999 22.8,23.4749 22.125,24.0749 21.075,24.0749 20.4,23.3249 L19.875,22.7249 19.725,22.5749 18.225,20.9249 C18.15,20.8499 18.15,20.8499 18.15,20.7749 L12.525,14.5499 9.225,17.7749 9.3,17.9249 C9.45,18.3749 9.6,18.8999 9.6,19.4249 9.6,21.8249 7.65,23.7749 5.25,23.7749 4.8,23.7749 4.425,23.6999 4.05,23.6249 L6.75,22.2749 6.3,18.5249 2.475,17.9999 1.05,20.6999 C0.9,20.3249 0.9,19.8749 0.9,19.4249 0.9,17.025 2.85,15.075 5.25,15.075 5.85,15.075 6.45,15.2249 6.975,15.45 L7.05,15.525 10.425,12.2249 5.925,7.125 3,9.675 0,6.45 z\" /></svg>";

    const string SaveIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M5.3999969,24.699982L5.3999969,27.899994 26.199997,27.899994 26.199997,24.699982z M8.2999927,0L12.299995,0 12.299995,8.1000061 8.2999927,8.1000061z M0,0L5.2999908,0 5.2999908,9.7999878 26.199997,9.7999878 26.199997,0 31.700001,0 31.700001,32 0,32z\" /></svg>";

    const string ReloadIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"rotate(108 16 16)\" d=\"M15.994003,0C24.819954,-9.1655238E-08 32,7.1629951 32,15.967989 32,24.772006 24.819954,31.935002 15.994003,31.935002 7.3439871,31.935002 0.27899144,25.053988 0,16.492007L4.0790063,15.647005C4.0760156,15.755007 4.062008,15.859987 4.062008,15.967989 4.062008,22.530001 9.4149996,27.871005 15.994003,27.871005 22.573007,27.871005 27.925968,22.530001 27.925968,15.967989 27.925968,9.4039924 22.573007,4.0639956 15.994003,4.0639956 12.93999,4.0639956 10.163992,5.2300117 8.051994,7.1199958L11.938007,10.346009 0.70901443,12.959993 1.2480154,1.4729919 4.8850051,4.4920046C7.7659837,1.7149964,11.680989,-9.1655238E-08,15.994003,0z\" /></svg>";

    const string GoToIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"rotate(90 16 16)\" d=\"M16,0L24,7.1000061 32,14.200012 22.200012,14.200012 22.200012,32 9.8000488,32 9.8000488,14.100006 0,14.100006 8,7z\" /></svg>";

    /// <summary>
    /// Styles the lunch row that RenderTools draws inside the Tools menu. BuildRenderTree emits it
    /// as raw markup after the view on every render. It uses MudBlazor palette variables, so it
    /// follows the current theme.
    /// </summary>
    const string LunchStyle = "<style>\r\n    .timecards-lunch { display: flex; justify-content: space-between; gap: 1rem; padding: 4px 12px; font-size: .875rem; color: var(--mud-palette-text-secondary); }\r\n    .timecards-lunch-value { font-variant-numeric: tabular-nums; color: var(--mud-palette-text-primary); }\r\n</style>";

    /// <summary>
    /// Keyed by employee id through Get(key, factory), so the factory runs only for keys not
    /// already held. Refresh empties it.
    /// </summary>
    readonly ClockPunchCodeCache _codes = new();
    /// <summary>
    /// Shared with the grid through a fixed cascading value. Save and ForceSave commit through it
    /// directly, and CommitOpenCellAsync exposes the same commit to VM.
    /// </summary>
    readonly SylanexOpenEdits _openEdits = new();

    /// <summary>
    /// Assigned by the reference capture in RenderView, so it stays null until the view has
    /// rendered once. That is why every use first checks for null.
    /// </summary>
    private TimeCardsView? _view;

    /// <summary>
    /// the shared selection holder. The page only attaches the live view-model to it.
    /// </summary>
    [Parameter] public ITimeCardsSession? Session { get; set; }

    /// <summary>
    /// the job codes for a card's employee, resolved once per employee rather than per row. The
    /// cache clears whenever the grid reloads.
    /// </summary>
    IReadOnlyList<Cards.Documents.jobcode> CodesFor(timecard card) =>
        _codes.Get(card.EmployeeId, () => VM.CodesFor(card));

    protected override void OnParametersSet()
    {
        // Runs the base behaviour first, then re-attaches, so a Session parameter supplied or
        // replaced after initialization also receives VM.
        base.OnParametersSet();
        AttachSession();
    }

    /// <summary>
    /// Blazor runs OnInitializedAsync before the first OnParametersSet, and waits for the returned
    /// task first. Attaching here means the session and the commit callback are wired before
    /// LoadAsync starts, not only after it finishes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        AttachSession();
        await VM.LoadAsync();
    }

    void AttachSession()
    {
        // With no view-model yet, nothing is attached; a later OnParametersSet tries again.
        if (VM is null) return;
        VM.AttachEditCommit(CommitOpenCellAsync);
        Session?.Attach(VM);
    }

    /// <summary>
    /// The callback VM uses to flush the grid's open cell before it acts.
    /// </summary>
    async Task<FocusedCommitOutcome> CommitOpenCellAsync()
    {
        // Defaults to Committed, so a disposed page reports success without touching the edits.
        var outcome = FocusedCommitOutcome.Committed;
        if (!IsDisposed)
            await InvokeAsync(async () => outcome = await _openEdits.CommitAsync());
        return outcome;
    }

    public override void Dispose()
    {
        // Passing null unhooks the callback, so VM stops calling into a page that is gone.
        // CommitOpenCellAsync also checks IsDisposed for calls already under way.
        VM?.AttachEditCommit(null);
        base.Dispose();
    }

    async Task Save()
    {
        // A Failed commit stops the save here, so VM.SaveAsync never runs while the open cell
        // holds a value that did not commit. Every other outcome goes on to save.
        if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed)
            return;

        await VM.SaveAsync();
    }

    Task Refresh()
    {
        // Cleared before the reload so that rows drawn afterwards resolve their job codes again
        // through VM.CodesFor. Unlike the other actions, this path does not commit the open cell.
        _codes.Clear();
        return VM.ReloadAsync();
    }

    [Inject] public required IDialogService DialogService { get; set; }

    async Task QuickAdd()
    {
        // Commits the open cell before the dialog opens, so typed values reach VM before any cards
        // are added.
        if (_view is not null) await _view.CommitEditAsync();
        // With no week ending set, the dialog starts on today's date. The employee list, codes and
        // departments come from VM.
        await QuickAddTimecardDialog.ShowAsync(
            DialogService,
            VM.WeekEndingDate ?? DateTime.Today,
            VM.QuickAddEmployeesAsync,
            VM.QuickAddCodes,
            p => VM.AddQuickTimecardsAsync(p),
            VM.QuickAddDepartments);
    }

    [Inject] public required NavigationManager Nav { get; set; }

    /// <summary>
    /// Drives the disabled state of the New, Delete, Recalculate and Tools controls and of PASTE.
    /// It is read again on every render.
    /// </summary>
    bool CanChange => VM.CanEditSelectedEmployee && !VM.IsBusy;

    /// <summary>
    /// Adds the lunch TimeSpan to today's midnight and prints only the clock part. For example,
    /// 00:30 gives "12:30 AM" and 12:30 gives "12:30 PM". With no lunch time it prints an empty
    /// string. The AM/PM text follows the current culture.
    /// </summary>
    string LunchText => VM.LunchTime is { } lunch ? DateTime.Today.Add(lunch).ToString("h:mm tt") : "";

    /// <summary>
    /// Wraps the synchronous VM commands used by the toolbar. It commits the open cell first, then
    /// runs the command once the commit has finished.
    /// </summary>
    async Task Run(Action command)
    {
        if (_view is not null) await _view.CommitEditAsync();
        command();
    }

    async Task AddTime(bool adjustment)
    {
        // Returns before committing or opening a dialog when no employee is selected. This matches
        // the disabled state of ADD and ADD ADJUSTMENT.
        if (VM.SelectedEmployee is not { } employee) return;
        if (_view is not null) await _view.CommitEditAsync();

        // The same adjustment flag goes both to the dialog and to VM.AddTimeAsync, so the entry is
        // added the way the dialog presented it.
        await QuickAddTimecardDialog.ShowForEmployeeAsync(
            DialogService,
            VM.WeekEndingDate ?? DateTime.Today,
            employee,
            adjustment,
            VM.QuickAddCodes,
            entry => VM.AddTimeAsync(entry, adjustment));
    }

    Task Add() => AddTime(false);
    Task AddAdjustment() => AddTime(true);

    /// <summary>
    /// The message box returns a bool?, and a null result counts as no, so nothing is removed.
    /// </summary>
    async Task<bool> ConfirmDelete() =>
        (await DialogService.ShowMessageBoxAsync("Delete", "Are you sure you want to delete the selected items?", "Delete", cancelText: "Cancel")) ?? false;

    async Task RemoveCards(IReadOnlyList<timecard> cards)
    {
        // An empty list returns at once, so the user never sees a confirmation with nothing to
        // delete. This matters for Delete Duplicates, whose menu item is never disabled.
        if (cards.Count == 0) return;
        if (_view is not null) await _view.CommitEditAsync();
        // Order matters: commit the cell, then ask, then remove only if the user confirms.
        if (await ConfirmDelete()) VM.RemoveTimeCards(cards);
    }

    /// <summary>
    /// REMOVE works on the selection, REMOVE ALL on every current card, and Delete Duplicates on
    /// whatever VM.DuplicateTimeCards() returns each time it is clicked.
    /// </summary>
    Task Remove() => RemoveCards(VM.SelectedTimeCards);
    Task RemoveAll() => RemoveCards(VM.CurrentTimeCards);
    Task DeleteDuplicates() => RemoveCards(VM.DuplicateTimeCards());

    async Task ForceSave()
    {
        // Uses the same commit gate as Save. Only the final call differs: ForceSaveAsync instead
        // of SaveAsync.
        if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed)
            return;

        await VM.ForceSaveAsync();
    }

    async Task Split(bool slide)
    {
        // Needs a current card; otherwise nothing happens, which matches the disabled menu items.
        if (VM.CurrentCard is not { } card) return;
        if (_view is not null) await _view.CommitEditAsync();
        // The slide flag only chooses the dialog title here. Both choices end in the same
        // VM.SplitShift call.
        var answer = await TimeCardToolDialog.AskAsync(DialogService, slide ? "Slide Timeout" : "Split Shift",
            "Enter the time to split the shift and the minutes between.",
            card.TimeIn == default ? DateTime.Today : card.TimeIn);
        // A null answer means the dialog was cancelled, and the card is left as it is.
        if (answer is not null) VM.SplitShift(answer.Date, answer.Minutes);
    }

    async Task MoveToWeek()
    {
        if (VM.SelectedTimeCards.Count == 0) return;
        if (_view is not null) await _view.CommitEditAsync();
        // Asks only for a date: the time field and minutes input are turned off.
        var answer = await TimeCardToolDialog.AskAsync(DialogService, "Move To Week", "What Week Ending Date do you want to move this time to?",
            VM.WeekEndingDate ?? DateTime.Today, timeField: false, minutes: false);
        if (answer is not null) await VM.MoveSelectedToWeekAsync(answer.Date);
    }

    async Task GoToClockPunch()
    {
        if (VM.CurrentCard is not { } card) return;

        // open the clock punches in their own tab so the time cards tab keeps its place; fall back to a
        // full navigation when there is no tab host. The desktop has none: its navigation opens Edit Punches
        // in a tab with a screen of its own, so the employee and week go with the address for it to set there.
        IClockPunchScreen? screen;
        // GetService returns null when ShellTabService is not registered, and that sends the code
        // to the navigation branch.
        if (Services.GetService(typeof(ShellTabService)) is ShellTabService tabs)
        {
            await tabs.OpenRouteAsync("payroll/clock-punches");
            // Takes the last open tab whose view-model implements IClockPunchScreen. If none does,
            // screen stays null and nothing is pushed into it.
            screen = tabs.Tabs.Select(tab => tab.ViewModel).OfType<IClockPunchScreen>().LastOrDefault();
        }
        else
        {
            screen = Services.GetService(typeof(WebClockPunchScreen)) as IClockPunchScreen;
            // The employee id is URI-escaped. The week is the card's TimeIn written as yyyy-MM-dd,
            // so the address works even without a resolved screen.
            Nav.NavigateTo($"/payroll/clock-punches?employee={Uri.EscapeDataString(card.EmployeeId)}&week={card.TimeIn:yyyy-MM-dd}");
        }

        if (screen is not null)
        {
            // Uses the date of the card's TimeIn, not the page's week ending, and sets it before
            // the employee is selected.
            screen.WeekEnding = card.TimeIn.Date;
            screen.SelectEmployee(card.EmployeeId);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals, as Blazor's diffing needs. Each nested fragment
        // starts its own numbering at 0.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Time Cards")));
        builder.CloseComponent();

        // IsFixed tells Blazor the value never changes, so descendants skip change notifications
        // for it. They still re-render through this page's own renders.
        builder.OpenComponent<CascadingValue<TimeCardViewModel>>(2);
        builder.AddComponentParameter(3, "Value", VM);
        builder.AddComponentParameter(4, "IsFixed", true);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(edits =>
        {
            edits.OpenComponent<CascadingValue<SylanexOpenEdits>>(0);
            edits.AddComponentParameter(1, "Value", _openEdits);
            edits.AddComponentParameter(2, "IsFixed", true);
            edits.AddAttribute(3, "ChildContent", (RenderFragment)RenderView);
            edits.CloseComponent();
        }));
        builder.CloseComponent();

        // Raw style markup is added after the cascading tree on every render.
        builder.AddMarkupContent(6, LunchStyle);
    }

    /// <summary>
    /// Feeds VM state into the grid and sends its callbacks back into VM. Each EventCallback is
    /// created with this page as receiver, so the page re-renders once the handler completes.
    /// </summary>
    void RenderView(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TimeCardsView>(0);
        builder.AddComponentParameter(1, "WeekEnding", VM.WeekEndingDate);
        builder.AddComponentParameter(2, "WeekEndingChanged", EventCallback.Factory.Create<DateTime?>(this, VM.SetWeekEndingAsync));
        builder.AddComponentParameter(3, "PreviousWeek", EventCallback.Factory.Create(this, () => VM.MoveWeekAsync(-1)));
        builder.AddComponentParameter(4, "NextWeek", EventCallback.Factory.Create(this, () => VM.MoveWeekAsync(1)));
        builder.AddComponentParameter(5, "Departments", VM.Departments);
        builder.AddComponentParameter(6, "SelectedEmployeeId", VM.SelectedEmployee?.Id);
        builder.AddComponentParameter(7, "EmployeeSelected", EventCallback.Factory.Create<string>(this, VM.SelectEmployee));
        builder.AddComponentParameter(8, "TimeCards", VM.CurrentTimeCards);
        builder.AddComponentParameter(9, "CurrentTimeCardChanged", EventCallback.Factory.Create<timecard>(this, card => VM.SelectedTimeCard = card));
        // Copies the grid's collection into a new list before storing it on VM.
        builder.AddComponentParameter(10, "SelectedTimeCardsChanged", EventCallback.Factory.Create<IReadOnlyCollection<timecard>>(this, cards => VM.SelectedTimeCards = cards.ToList()));
        builder.AddComponentParameter(11, "IsBusy", VM.IsBusy);
        builder.AddComponentParameter(12, "CanEdit", VM.CanEditSelectedEmployee);
        // Passed as a delegate, so the grid asks once per row while _codes calls VM.CodesFor only
        // once per employee.
        builder.AddComponentParameter(13, "CodesFor", (Func<timecard, IReadOnlyList<Cards.Documents.jobcode>>)CodesFor);
        builder.AddComponentParameter(14, "TimeCardEdited", EventCallback.Factory.Create<timecard>(this, VM.MarkEdited));
        builder.AddAttribute(15, "Toolbar", (RenderFragment)RenderToolbar);
        // Keeps the grid instance so the toolbar actions can call CommitEditAsync on it.
        builder.AddComponentReferenceCapture(16, view => _view = (TimeCardsView)view);
        builder.CloseComponent();
    }

    void RenderToolbar(RenderTreeBuilder builder)
    {
        // The New menu as a whole is disabled by CanChange. Its employee-bound items are disabled
        // when no employee is selected; ADD MULTI is not, because its dialog picks employees
        // itself.
        ToolMenu(builder, 0, "timecards-menu-new", !CanChange, "po-tool po-tool-primary", "New", NewIcon, items =>
        {
            MenuItem(items, 0, "ADD", Add, VM.SelectedEmployee is null);
            MenuItem(items, 1, "ADD MULTI", QuickAdd, cssClass: "timecards-quick-add");
            MenuItem(items, 2, "ADD ADJUSTMENT", AddAdjustment, VM.SelectedEmployee is null);
            MenuItem(items, 3, "ADD SALARY", () => Run(VM.PostSalary), VM.SelectedEmployee is null);
            MenuItem(items, 4, "ADD FULL WEEK", () => Run(VM.PostFullWeek), VM.SelectedEmployee is null);
        });

        // REMOVE needs a selection and REMOVE ALL needs at least one current card.
        ToolMenu(builder, 1, "timecards-menu-delete", !CanChange, "po-tool", "Delete", DeleteIcon, items =>
        {
            MenuItem(items, 0, "REMOVE", Remove, VM.SelectedTimeCards.Count == 0);
            MenuItem(items, 1, "REMOVE ALL", RemoveAll, VM.CurrentTimeCards.Count == 0);
        });

        // The Edit menu itself is never disabled, so COPY still works when editing is not allowed.
        // PASTE needs edit rights, a selected employee and copied cards.
        ToolMenu(builder, 2, "timecards-menu-edit", false, "po-tool", "Edit", EditIcon, items =>
        {
            MenuItem(items, 0, "COPY", () => Run(VM.CopyTimeCards), VM.SelectedTimeCards.Count == 0);
            MenuItem(items, 1, "PASTE", () => Run(VM.PasteTimeCards), !CanChange || VM.SelectedEmployee is null || !VM.HasCopiedTimeCards);
        });

        // Recalculate is disabled by the same CanChange check as the menus.
        ToolButton(builder, 3, "po-tool timecards-recalc", "Recalculate", !CanChange, _ => Run(VM.AdjustCurrentTimeCards), RecalcIcon);

        // CanChange disables the whole Tools menu; RenderTools only adds per-item conditions.
        ToolMenu(builder, 4, "timecards-menu-tools", !CanChange, "po-tool", "Tools", ToolsIcon, RenderTools);

        // Save is gated by VM.CanSave rather than CanChange, and it carries the data-sylanex-save
        // marker.
        ToolButton(builder, 5, "po-tool po-tool-primary timecards-save", "Save", !VM.CanSave, _ => Save(), SaveIcon, marksSave: true);
        // Reload and Go to are never disabled.
        ToolButton(builder, 6, "po-tool timecards-reload", "Reload", false, _ => Refresh(), ReloadIcon);

        ToolMenu(builder, 7, "timecards-menu-goto", false, "po-tool", "Go to", GoToIcon, items =>
            MenuItem(items, 0, "CLOCK PUNCH", GoToClockPunch, VM.CurrentCard is null));

        builder.OpenComponent<MudSpacer>(8);
        builder.CloseComponent();

        // Shows a small indeterminate spinner at the end of the toolbar while VM is busy.
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(9);
            builder.AddComponentParameter(10, "Indeterminate", true);
            builder.AddComponentParameter(11, "Size", Size.Small);
            builder.AddComponentParameter(12, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    void RenderTools(RenderTreeBuilder items)
    {
        // Force Save carries the save marker too, and has no disabled condition of its own.
        MenuItem(items, 0, "Force Save", ForceSave, marksSave: true);
        MenuItem(items, 1, "CLOCK IN", () => Run(VM.ClockIn), VM.CurrentCard is null);
        // CLOCK OUT is disabled when there is no current card, or when the card already has a
        // TimeOut.
        MenuItem(items, 2, "CLOCK OUT", () => Run(VM.ClockOut), VM.CurrentCard?.TimeOut != null || VM.CurrentCard is null);
        MenuItem(items, 3, "SPLIT SHIFT", () => Split(false), VM.CurrentCard is null);
        MenuItem(items, 4, "SLIDE TIMEOUT", () => Split(true), VM.CurrentCard is null);

        // Each FORCE entry passes an (OT, DT) flag pair: OT is (true, false), DT is (false, true)
        // and NONE clears both.
        SubMenu(items, 5, "FORCE", "timecards-menu-force", VM.SelectedTimeCards.Count == 0, force =>
        {
            MenuItem(force, 0, "OT", () => Run(() => VM.Force(true, false)));
            MenuItem(force, 1, "DT", () => Run(() => VM.Force(false, true)));
            MenuItem(force, 2, "NONE", () => Run(() => VM.Force(false, false)));
        });

        // The lunch row is a plain note div inside the menu, not a clickable item. It shows
        // LunchText, styled by LunchStyle.
        items.OpenElement(6, "div");
        items.AddAttribute(7, "class", "timecards-lunch");
        items.AddAttribute(8, "role", "note");
        items.AddMarkupContent(9, "<span>LUNCH TIME</span>");
        items.OpenElement(10, "span");
        items.AddAttribute(11, "class", "timecards-lunch-value");
        items.AddContent(12, LunchText);
        items.CloseElement();
        items.CloseElement();

        MenuItem(items, 13, "MOVE TO WEEK..", MoveToWeek, VM.SelectedTimeCards.Count == 0);
        MenuItem(items, 14, "FIX TIMEOUT", () => Run(VM.FixTimeOut));
        MenuItem(items, 15, "UPDATE RATES", () => Run(VM.UpdateRates));
        MenuItem(items, 16, "Delete Duplicates", DeleteDuplicates);

        SubMenu(items, 17, "IMPORT", "timecards-menu-import", false, imports =>
        {
            // Import items call VM's async methods directly, without Run, so the open cell is not
            // committed first. The per-employee entries take their labels from VM.
            MenuItem(imports, 0, VM.ImportEmpTimeTicketsName, VM.ImportTimeTicketsAsync, VM.SelectedEmployee is null);
            MenuItem(imports, 1, "Import All Time Tickets", VM.ImportAllTimeTicketsAsync);
            MenuItem(imports, 2, VM.ImportEmpClockOperationsName, VM.ImportClockOperationsAsync, VM.SelectedEmployee is null);
            MenuItem(imports, 3, "Import All Clock Operations", VM.ImportAllClockOperationsAsync);
        });

        // The premium is a decimal fraction: 0.06m stands for 6% and 0.25m for 25%.
        MenuItem(items, 18, "ADD 6%", () => Run(() => VM.AddPercentPremium(0.06m)), VM.SelectedTimeCards.Count == 0);
        MenuItem(items, 19, "ADD 25%", () => Run(() => VM.AddPercentPremium(0.25m)), VM.SelectedTimeCards.Count == 0);
        MenuItem(items, 20, "DAY++", () => Run(VM.AddDay), VM.CurrentCard is null);
        MenuItem(items, 21, "FILL VACATION", () => Run(VM.FillVacation));
        MenuItem(items, 22, "Update Employee Info", () => Run(VM.UpdateEmpInfo));
    }

    /// <summary>
    /// Draws a MudMenu whose activator is a ToolButton. The disabled flag goes to both the menu and
    /// the button.
    /// </summary>
    void ToolMenu(RenderTreeBuilder builder, int sequence, string menuClass, bool disabled, string buttonClass, string title, string icon, RenderFragment items)
    {
        // The region gives each call its own sequence space, so the inner numbers 0 to 7 can
        // repeat across calls without confusing the diff.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Class", "po-menu timecards-menu " + menuClass);
        builder.AddComponentParameter(3, "AnchorOrigin", (Origin?)Origin.BottomLeft);
        builder.AddComponentParameter(4, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(5, "Disabled", disabled);
        // The activator button toggles the menu through the MenuContext it receives.
        builder.AddAttribute(6, "ActivatorContent", (RenderFragment<MenuContext>)(context => button =>
            ToolButton(button, 0, buttonClass, title, disabled, context.ToggleAsync, icon)));
        builder.AddAttribute(7, "ChildContent", items);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    void SubMenu(RenderTreeBuilder builder, int sequence, string label, string cssClass, bool disabled, RenderFragment items)
    {
        // Same region scheme as ToolMenu, but labelled with text and no icon button.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "Class", cssClass);
        builder.AddComponentParameter(4, "Disabled", disabled);
        builder.AddAttribute(5, "ChildContent", items);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    void MenuItem(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick, bool disabled = false, string? cssClass = null, bool marksSave = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenuItem>(0);
        // This Create overload takes a Func<Task> and ignores the mouse arguments. With this page
        // as receiver, the page re-renders after each click.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(2, "Disabled", disabled);
        // Class is only set when given, so the menu item otherwise keeps its default class.
        if (cssClass is not null) builder.AddComponentParameter(3, "Class", cssClass);
        // The data-sylanex-save marker tags both save actions in the markup, so other code can pick
        // them out. The value has to stay "true".
        if (marksSave) builder.AddComponentParameter(4, "data-sylanex-save", "true");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A plain button element rather than a MudBlazor component. The title is also used as
    /// aria-label, so the icon-only button has an accessible name.
    /// </summary>
    void ToolButton(RenderTreeBuilder builder, int sequence, string cssClass, string title, bool disabled, Func<MouseEventArgs, Task> onClick, string icon, bool marksSave = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "aria-label", title);
        if (marksSave) builder.AddAttribute(5, "data-sylanex-save", "true");
        // Blazor leaves a boolean attribute out of the markup when it is false, so enabled buttons
        // have no disabled attribute.
        builder.AddAttribute(6, "disabled", disabled);
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddMarkupContent(8, icon);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
