using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Calteto.Tools;

namespace Dorririo.UI.Components.Payroll;

/// <summary>Adds a time entry for one or more employees in a week.</summary>
public partial class QuickAddTimecardDialog
{
    /// <summary>When set, the dialog adds one entry for that person without loading or selecting from a list.</summary>
    [Parameter] public employee? Employee { get; set; }

    /// <summary>Titles the dialog as an adjustment instead of time.</summary>
    [Parameter] public bool Adjustment { get; set; }

    /// <summary>Initial week to work in.</summary>
    [Parameter] public DateTime WeekEnding { get; set; } = ExtensionFunctions.PreviousSaturday(DateTime.Today);

    /// <summary>Initial date within the week.</summary>
    [Parameter] public DateTime Date { get; set; } = DateTime.Today;

    /// <summary>Loads the employees for a week ending.</summary>
    [Parameter] public Func<DateTime, Task<IReadOnlyList<employee>>> LoadEmployees { get; set; } = null!;

    /// <summary>The job codes for the chosen people.</summary>
    [Parameter] public Func<IReadOnlyList<employee>, IReadOnlyList<jobcode>> CodesFor { get; set; } = null!;

    /// <summary>Departments used to group the employees.</summary>
    [Parameter] public IReadOnlyList<CompanyDepartment>? Departments { get; set; }

    /// <summary>Adds the entry for the chosen employees.</summary>
    [Parameter] public Func<QuickAddTimecardEntry, Task> Add { get; set; } = null!;

    /// <summary>The dialog itself, so its buttons can close it.</summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    IReadOnlyList<QuickAddEmployeeGroup> _groups = [];
    IReadOnlyList<jobcode> _codes = [];
    readonly HashSet<string> _selected = new(StringComparer.Ordinal);

    string? _filter;
    DateTime _weekEnding;
    DateTime? _date;
    TimeSpan? _timeIn;
    TimeSpan? _timeOut;
    double? _hours;
    string? _code;
    string? _job;
    bool _foreman;
    bool _noLunch;
    string? _message;
    bool _loading;
    bool _working;

    /// <summary>
    /// Null means the entry can be added. Apply, OK and the status line all read this.
    /// </summary>
    string? Problem => QuickAddTimecard.Problem(_selected.Count, _timeIn);

    protected override async Task OnInitializedAsync()
    {
        // Only the date part is kept so that stepping by seven days lands on whole days.
        _weekEnding = WeekEnding.Date;
        _date = Date.Date;
        await LoadAsync();
    }

    string Heading() => (Adjustment ? "Add adjustment" : "Add time") + $" for {Employee?.Name}";

    async Task LoadAsync()
    {
        // With a fixed employee, that person is always the only one selected, so the week arrows
        // and the loader are never used.
        if (Employee is { } employee)
        {
            _groups = QuickAddTimecard.Group([employee], Departments);
            _selected.Clear();
            _selected.Add(employee.Id);
            UpdateCodes();
            return;
        }
        if (LoadEmployees is null)
            return;

        _loading = true;
        // Renders the loading text before the await, because the load may take a while and the
        // list would otherwise show the old week.
        StateHasChanged();
        try
        {
            _groups = QuickAddTimecard.Group(await LoadEmployees(_weekEnding), Departments);
            var kept = _groups.SelectMany(g => g.Employees).Select(e => e.Id).ToHashSet(StringComparer.Ordinal);
            // Drops chosen IDs that are not in the new week's list, so a person missing from this
            // week is never posted; those still listed stay chosen across week changes.
            _selected.IntersectWith(kept);
            UpdateCodes();
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>Opens the dialog for one employee.</summary>
    public static Task<IDialogReference> ShowForEmployeeAsync(IDialogService dialogs,
        DateTime weekEnding, employee employee, bool adjustment, Func<IReadOnlyList<employee>, IReadOnlyList<jobcode>> codesFor,
        Func<QuickAddTimecardEntry, Task> add) =>
        dialogs.ShowAsync<QuickAddTimecardDialog>(adjustment ? "Add adjustment" : "Add time", new DialogParameters<QuickAddTimecardDialog>
        {
            { d => d.WeekEnding, weekEnding },
            { d => d.Employee, employee },
            { d => d.Adjustment, adjustment },
            { d => d.CodesFor, codesFor },
            { d => d.Add, add }
        }, Options() with { MaxWidth = MaxWidth.Large });

    /// <summary>Moves one week back and reloads.</summary>
    Task PrevWeek()
    {
        _weekEnding = _weekEnding.AddDays(-7);
        return LoadAsync();
    }

    /// <summary>Moves one week forward and reloads.</summary>
    Task NextWeek()
    {
        _weekEnding = _weekEnding.AddDays(7);
        return LoadAsync();
    }

    /// <summary>
    /// Departments with a blank name are listed under OTHER.
    /// </summary>
    static string Heading(QuickAddEmployeeGroup g) => string.IsNullOrWhiteSpace(g.Department) ? "OTHER" : g.Department!.ToUpperInvariant();

    IEnumerable<employee> Visible(QuickAddEmployeeGroup g) => string.IsNullOrWhiteSpace(_filter)
        ? g.Employees
        : g.Employees.Where(e => (e.Name ?? "").Contains(_filter!.Trim(), StringComparison.OrdinalIgnoreCase));

    bool? GroupState(QuickAddEmployeeGroup g)
    {
        var n = g.Employees.Count(e => _selected.Contains(e.Id));
        // Null means partly selected and shows as the indeterminate state. An empty department
        // reads as false.
        return n == 0 ? false : n == g.Employees.Count ? true : null;
    }

    /// <summary>Selects the whole department, or clears it when it is already whole.</summary>
    void ToggleGroup(QuickAddEmployeeGroup g, bool? check)
    {
        // A partly filled department counts as not whole, so one click fills it. The checkbox
        // value is ignored because the tri-state box does not say which way to go.
        if (GroupState(g) == true)
            foreach (var e in g.Employees)
                _selected.Remove(e.Id);
        else
            foreach (var e in g.Employees)
                _selected.Add(e.Id);
        Changed();
    }

    void Toggle(employee e, bool on)
    {
        if (on)
            _selected.Add(e.Id);
        else
            _selected.Remove(e.Id);
        Changed();
    }

    /// <summary>Deselects everyone, so one more person can be chosen without hunting down every box.</summary>
    void ClearSelection()
    {
        _selected.Clear();
        Changed();
    }

    void Changed()
    {
        _message = null;
        UpdateCodes();
    }

    /// <summary>
    /// Follows the group order and leaves out IDs that are not in the loaded groups.
    /// </summary>
    IReadOnlyList<employee> SelectedEmployees => _groups.SelectMany(g => g.Employees).Where(e => _selected.Contains(e.Id)).ToList();

    /// <summary>Loads the job codes for who is chosen and drops a chosen code that is no longer offered.</summary>
    void UpdateCodes()
    {
        _codes = CodesFor?.Invoke(SelectedEmployees) ?? [];
        // Keeps a chosen pay code only while the codes for the current people still offer it.
        // Emptying the selection empties the codes and so clears the code.
        if (_code is not null && _codes.All(c => c.Code != _code))
            _code = null;
    }

    /// <summary>Adds the entry and counts it. False when the entry is incomplete.</summary>
    async Task<bool> AddAsync()
    {
        // Checks again here because the buttons may be pressed before a rerender disables them.
        // Problem only looks at the count and the start time.
        if (Problem is not null || Add is null || _timeIn is null)
            return false;
        _working = true;
        try
        {
            var people = SelectedEmployees;
            // Sends hours only when no end time is given, so a leftover hours value never rides
            // along with From/To. A missing date falls back to today.
            await Add(new QuickAddTimecardEntry(people, (_date ?? DateTime.Today).Date, _timeIn.Value, _timeOut,
                _timeOut is null ? _hours : null, _code, _job, _foreman, _noLunch));
            foreach (var g in _groups)
                g.Added.UnionWith(g.Employees.Where(people.Contains).Select(e => e.Id));
            // The message is cleared by the next selection change, so it always refers to the last
            // Apply.
            _message = $"Added time for {people.Count} {(people.Count == 1 ? "employee" : "employees")}.";
            return true;
        }
        finally
        {
            _working = false;
        }
    }

    Task ApplyAsync() => AddAsync();

    async Task OkAsync()
    {
        // OK closes only after a successful add. Apply adds the same way but leaves the dialog
        // open for the next group of people.
        if (await AddAsync())
            MudDialog.Close(DialogResult.Ok(true));
    }

    void Cancel() => MudDialog.Cancel();

    /// <summary>Dialog options shared by every caller, so the flow gets one width and one way to close.</summary>
    public static DialogOptions Options() => new()
    {
        CloseOnEscapeKey = true,
        CloseButton = true,
        MaxWidth = MaxWidth.ExtraLarge,
        FullWidth = true
    };

    /// <summary>Opens the dialog for many employees.</summary>
    /// <param name="loadEmployees">Loads that week's employees.</param>
    /// <param name="codesFor">The job codes for the chosen people.</param>
    /// <param name="add">Adds those entries.</param>
    /// <param name="departments">Departments used to group the list. Employees without one go under OTHER.</param>
    public static Task<IDialogReference> ShowAsync(IDialogService dialogs,
        DateTime weekEnding, Func<DateTime, Task<IReadOnlyList<employee>>> loadEmployees,
        Func<IReadOnlyList<employee>, IReadOnlyList<jobcode>> codesFor, Func<QuickAddTimecardEntry, Task> add,
        IReadOnlyList<CompanyDepartment>? departments = null) =>
        dialogs.ShowAsync<QuickAddTimecardDialog>("Add time for several employees", new DialogParameters<QuickAddTimecardDialog>
        {
            { d => d.WeekEnding, weekEnding },
            { d => d.LoadEmployees, loadEmployees },
            { d => d.CodesFor, codesFor },
            { d => d.Add, add },
            { d => d.Departments, departments }
        }, Options());
}
