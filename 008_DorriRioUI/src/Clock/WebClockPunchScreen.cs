/*
 * Runs a clock-punch editing screen: a week ending is chosen, that week's employees load and are
 * grouped into ordered departments, then the selected employee's punches for the week load, and
 * PropertyChanged tells a view what to refresh. Loads start without being awaited and guard
 * against races: each employee load takes a sequence number, and after every await it checks that
 * the week and the number are still current, while punch loads check the employee and the week.
 * Adding, voiding and marking punches change objects held in the locator's repository, and
 * SaveAsync persists that repository. Dispose unhooks the busy-service handler.
 */
using System.ComponentModel;
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.Clock;

public sealed class WebClockPunchScreen : IClockPunchScreen
{
    private readonly ClockOperationService _clock;
    private readonly TimeCardService _time;
    private readonly TemplateService _templates;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    /// <summary>
    /// Starts at NextSaturday of today, and the WeekEnding setter also passes values through
    /// NextSaturday, so stored weeks are normalized the same way.
    /// </summary>
    private DateTime? _week = DateTime.Now.NextSaturday();
    private string? _selectedId;
    private ClockOperation? _current;
    private List<employee> _employees = [];
    private List<ClockOperation> _operations = [];
    /// <summary>
    /// Default departments serve as the sort order until the company's own departments load, and
    /// again if loading them fails.
    /// </summary>
    private IReadOnlyList<CompanyDepartment> _departmentOrder = CompanyDepartment.CreateDefaults();
    private IReadOnlyList<ClockPunchDepartmentItem> _departments = [];
    /// <summary>
    /// Raised by each employee load; a load whose number no longer matches has been superseded and
    /// discards its results.
    /// </summary>
    private int _employeeLoad;

    public WebClockPunchScreen(
        ClockOperationService clock,
        TimeCardService time,
        TemplateService templates,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _clock = clock;
        _time = time;
        _templates = templates;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _busy.OnChange += OnBusy;

        // The first load starts without being awaited, so EmployeesLoaded stays false until it
        // finishes.
        _ = LoadEmployeesAsync();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public DateTime? WeekEnding
    {
        get => _week;
        set
        {
            // Normalizing before comparing means two dates that normalize the same way cause no
            // reload; null stores null, and the load then returns at once.
            var next = value?.NextSaturday();
            if (_week == next) return;

            _week = next;
            Notify(nameof(WeekEnding));
            _ = LoadEmployeesAsync();
        }
    }

    public IReadOnlyList<ClockPunchDepartmentItem> Departments => _departments;
    public string? SelectedEmployeeId => _selectedId;
    public IReadOnlyList<ClockOperation> Operations => _operations;
    public ClockOperation? Current
    {
        get => _current;
        set
        {
            // Compares by reference, so a different object with equal contents still replaces the
            // current punch and raises a notification.
            if (ReferenceEquals(_current, value)) return;
            _current = value;
            Notify(nameof(Current));
        }
    }

    public bool CanEdit
    {
        get
        {
            var user = _locator.Current.CurrentUser();
            // Editing requires a signed-in user with edit rights on "ClockPunches" and self
            // authorization for the selected employee; with no selection an empty id is checked.
            if (user is null || !CardsAuthorization.IsEditAuthorized(user, "ClockPunches")) return false;
            return CardsAuthorization.IsSelfAuthorized(user, "ClockPunches", _selectedId ?? string.Empty);
        }
    }

    public bool IsBusy => _busy.IsBusy;
    public bool EmployeesLoaded { get; private set; }
    public Func<Task>? CommitFocusedEdit { get; set; }

    /// <summary>
    /// Both go through the WeekEnding setter, so normalization and the employee reload happen
    /// there.
    /// </summary>
    public void PreviousWeek() => WeekEnding = WeekEnding.PreviousSaturday();
    public void NextWeek() => WeekEnding = WeekEnding.NextWeek();

    public void SelectEmployee(string id)
    {
        if (string.Equals(_selectedId, id, StringComparison.Ordinal)) return;
        _selectedId = id;
        // The current punch and the punch list belong to the previous employee, so they are cleared
        // before the new employee's punches load.
        _current = null;
        _operations = [];
        Notify(nameof(SelectedEmployeeId));
        Notify(nameof(CanEdit));
        _ = LoadOperationsAsync();
    }

    public void AddPunch()
    {
        // Does nothing unless the selected id matches a loaded employee and a week is set.
        if (SelectedEmployee() is not { } employee || _week is not { } week) return;
        var user = _locator.Current.CurrentUser();
        var operation = new ClockOperation
        {
            TimeStamp = _current?.TimeStamp ?? DateTime.Now,
            EmployeeId = employee.Id,
            Manual = true,
            WeekEndingDate = week.ToLong(),
            UserId = user?.Id ?? string.Empty,
            EditedBy = user?.DisplayName ?? string.Empty
        };
        // The id is assigned before the punch goes into the repository, and CreatedBy copies the
        // editor name just set.
        operation.SetNewId();
        operation.CreatedBy = operation.EditedBy;

        // The punch is only stored as new in the repository; it is persisted when SaveAsync runs.
        _locator.Repository().StoreNew(operation);
        _operations.Add(operation);
        _current = operation;
        Notify(nameof(Operations));
        Notify(nameof(Current));
    }

    public void VoidPunches(IReadOnlyList<ClockOperation> operations)
    {
        var user = _locator.Current.CurrentUser();
        // Voiding needs a signed-in user; an empty list changes nothing.
        if (user is null || operations.Count == 0) return;

        var changed = false;
        foreach (var operation in operations)
        {
            if (operation is null) continue;
            // TryVoid reports whether the punch changed; null entries are skipped, and views are
            // notified only if at least one punch changed.
            if (ClockPunchEdits.TryVoid(operation, user.Email ?? string.Empty)) changed = true;
        }
        if (!changed) return;

        // The current punch is dropped if it was among those just voided.
        if (_current is not null && operations.Any(item => ReferenceEquals(item, _current))) _current = null;
        Notify(nameof(Operations));
        Notify(nameof(Current));
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // Failures are logged and shown in a snackbar, not rethrown to the caller.
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Clock punches save failed: {ex.Message}");
                _snackbar.Add("Could not save clock punches.", Severity.Error);
            }
        });
    }

    public void Reload() => _ = LoadEmployeesAsync();

    public void MarkEdited(ClockOperation operation)
    {
        ClockPunchEdits.MarkEdited(operation, _locator.Current.CurrentUser()?.DisplayName);
        Notify(nameof(Operations));
    }

    public IReadOnlyList<jobcode> CodesFor(ClockOperation operation)
    {
        // Codes come only from employees already loaded for this week; a punch for an unknown
        // employee gets an empty list.
        var employee = _employees.FirstOrDefault(item => string.Equals(item.Id, operation.EmployeeId, StringComparison.Ordinal));
        if (employee is null) return [];

        try
        {
            return employee.AllCodes(_locator).ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Clock punch codes failed: {ex.Message}");
            // If AllCodes throws, the employee's own Jobcodes list, or an empty list, is used
            // instead.
            return employee.Jobcodes?.ToList() ?? [];
        }
    }

    public void Dispose() => _busy.OnChange -= OnBusy;

    private async Task LoadEmployeesAsync()
    {
        if (_week is not { } requestedWeek) return;
        // The week and this number are captured so each step after an await can tell whether a
        // newer load has started.
        var load = ++_employeeLoad;

        await _busy.While(async () =>
        {
            try
            {
                var templates = await _templates.All();
                if (!IsCurrentEmployeeLoad(requestedWeek, load)) return;

                _locator.Repository().StoreItems(templates);
                try
                {
                    var company = await _locator.GetCompany();
                    if (!IsCurrentEmployeeLoad(requestedWeek, load)) return;
                    // A company that loads gets its default departments ensured before its
                    // department order is copied.
                    company.EnsureDefaultDepartments();
                    _departmentOrder = company.Departments.ToList();
                }
                catch (Exception ex)
                {
                    // A stale load stays silent; a current one falls back to default department
                    // order and still goes on to load employees.
                    if (!IsCurrentEmployeeLoad(requestedWeek, load)) return;
                    Console.WriteLine($"Clock punch departments failed: {ex.Message}");
                    _departmentOrder = CompanyDepartment.CreateDefaults();
                }

                var employees = await _time.DepartmentEmployeesByWeekEnding(requestedWeek.ToLong(), true);
                if (!IsCurrentEmployeeLoad(requestedWeek, load)) return;

                _employees = employees.ToList();
                _locator.Repository().StoreItems(_employees);
                EmployeesLoaded = true;
                RebuildDepartments();
                // The selection, punches and current punch are cleared when no newly loaded
                // employee has the selected id.
                if (_employees.All(employee => !string.Equals(employee.Id, _selectedId, StringComparison.Ordinal)))
                {
                    _selectedId = null;
                    _operations = [];
                    _current = null;
                }
            }
            catch (Exception ex)
            {
                // On failure the previous employee list stays in place, but EmployeesLoaded turns
                // false.
                if (!IsCurrentEmployeeLoad(requestedWeek, load)) return;
                EmployeesLoaded = false;
                Console.WriteLine($"Clock punches load failed: {ex.Message}");
                _snackbar.Add("Could not load clock punches.", Severity.Error);
            }
        });

        // Only the latest load notifies the view and then reloads punches for a selection that
        // survived.
        if (!IsCurrentEmployeeLoad(requestedWeek, load)) return;
        Notify(nameof(EmployeesLoaded));
        Notify(nameof(Departments));
        Notify(nameof(CanEdit));
        Notify(nameof(SelectedEmployeeId));
        Notify(nameof(Operations));
        Notify(nameof(Current));
        if (_selectedId != null) await LoadOperationsAsync();
    }

    private bool IsCurrentEmployeeLoad(DateTime? week, int load)
        => _week == week && _employeeLoad == load;

    private async Task LoadOperationsAsync()
    {
        // With no week or no selected employee the punch list is cleared rather than loaded.
        if (_week is not { } requestedWeek || string.IsNullOrEmpty(_selectedId))
        {
            _operations = [];
            _current = null;
            Notify(nameof(Operations));
            return;
        }
        // Captured so that a selection changed during the await is detected by IsCurrent and the
        // stale result is ignored.
        var employeeId = _selectedId;

        await _busy.While(async () =>
        {
            try
            {
                var operations = await _clock.OperationsByWeekEndingAndEmployee(requestedWeek.ToLong(), employeeId);
                if (!IsCurrent(employeeId, requestedWeek)) return;
                // The list holds what StoreItems returns for the fetched punches, and the current
                // punch is kept only if that same object is in it.
                _operations = _locator.Repository().StoreItems(operations).ToList();
                if (_operations.All(op => !ReferenceEquals(op, _current))) _current = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Clock punches load failed: {ex.Message}");
                _snackbar.Add("Could not load clock punches.", Severity.Error);
            }
        });

        if (!IsCurrent(employeeId, requestedWeek)) return;
        Notify(nameof(Operations));
        Notify(nameof(Current));
        Notify(nameof(CanEdit));
    }

    private bool IsCurrent(string employeeId, DateTime? week)
        => string.Equals(employeeId, _selectedId, StringComparison.Ordinal) && _week == week;

    private void RebuildDepartments()
    {
        // Employees are grouped by department, with null as an empty name, and sorted
        // case-insensitively by last name and then by name.
        var groups = _employees
            .GroupBy(employee => employee.Department ?? string.Empty)
            .Select(group => new ClockPunchDepartmentItem(
                group.Key,
                group
                    .OrderBy(employee => employee.LastName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(employee => employee.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .Select(employee => new ClockPunchEmployeeItem(employee.Id ?? string.Empty, employee.Name ?? string.Empty))
                    .ToList()))
            .ToList();
        // Groups are then ordered by the loaded department order; for example, employees without a
        // department form a group named "".
        _departments = CompanyDepartment.OrderGroups(groups, group => group.Name, _departmentOrder);
    }

    private employee? SelectedEmployee()
        => _employees.FirstOrDefault(employee => string.Equals(employee.Id, _selectedId, StringComparison.Ordinal));

    private void OnBusy() => Notify(nameof(IsBusy));

    private void Notify(string? name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
