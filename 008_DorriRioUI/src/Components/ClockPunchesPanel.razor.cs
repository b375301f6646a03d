/*
 * Code-behind for a Blazor panel that shows one week of clock punches in a grid grouped by
 * ClockPunchFormatting.GroupKey, next to a department and employee list and a week-ending picker.
 * The parent owns the data: it passes in the week, departments, selected employee and operations,
 * and it receives changes back through callbacks for week changes, employee selection, voiding,
 * saving, reloading and edited punches. Each inline setter hands the change to ClockPunchEdits and
 * raises PunchEdited only when that helper reports a change. The week ending is kept in a local
 * field, so the picker and the stamp checks share one date-only value.
 */
namespace Dorririo.UI.Components;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components.Grid;

public partial class ClockPunchesPanel : ComponentBase
{
    /// <summary>
    /// Assigned once the grid renders; DeleteSelected and CommitPendingEditAsync still guard it
    /// with ?. and fall back to a completed task.
    /// </summary>
    private SylanexDataGrid<ClockOperation> _grid = null!;

    [Parameter]
    public DateTime? WeekEnding { get; set; }

    [Parameter]
    public EventCallback<DateTime?> WeekEndingChanged { get; set; }

    [Parameter]
    public EventCallback PreviousWeek { get; set; }

    [Parameter]
    public EventCallback NextWeek { get; set; }

    [Parameter]
    public IReadOnlyList<ClockPunchDepartmentItem>? Departments { get; set; }

    [Parameter]
    public string? SelectedEmployeeId { get; set; }

    [Parameter]
    public EventCallback<string> EmployeeSelected { get; set; }

    [Parameter]
    public IReadOnlyList<ClockOperation>? Operations { get; set; }

    [Parameter]
    public ClockOperation? CurrentOperation { get; set; }

    [Parameter]
    public EventCallback<ClockOperation> CurrentOperationChanged { get; set; }

    [Parameter]
    public bool IsBusy { get; set; }

    [Parameter]
    public bool CanEdit { get; set; } = true;

    [Parameter]
    public bool ActionsEnabled { get; set; } = true;

    [Parameter]
    public EventCallback AddPunch { get; set; }

    [Parameter]
    public EventCallback<IReadOnlyList<ClockOperation>> VoidPunch { get; set; }

    [Parameter]
    public EventCallback SavePunches { get; set; }

    [Parameter]
    public EventCallback ReloadPunches { get; set; }

    [Parameter]
    public EventCallback<ClockOperation> PunchEdited { get; set; }

    [Parameter]
    public Func<ClockOperation, IReadOnlyList<jobcode>>? CodesFor { get; set; }

    private readonly ClockAction[] _actions = Enum.GetValues<ClockAction>();

    private readonly Func<ClockOperation, object> _groupBy = ClockPunchFormatting.GroupKey;

    /// <summary>
    /// Department names are compared case-insensitively, so "Shop" and "SHOP" toggle the same
    /// group.
    /// </summary>
    private readonly HashSet<string> _collapsed = new(StringComparer.OrdinalIgnoreCase);

    private DateTime? _weekEnding;

    private readonly Dictionary<string, object?> _gridAttributes = new() { ["id"] = "ClockOperation.Grid" };

    private HashSet<ClockOperation> _selected = new();

    /// <summary>
    /// Bumped only when a picked date is rejected; the week itself stays as it was.
    /// </summary>
    private int _pickerReset;

    private DateTime? WeekStart => _weekEnding is null
        ? null
        : ClockPunchWeek.WeekStart(_weekEnding.Value);

    protected override void OnParametersSet()
    {
        // Every parameter set replaces any week chosen locally with the parent's value, keeping
        // only the date part.
        _weekEnding = WeekEnding?.Date;
    }

    private Task OnWeekEndingPicked(DateTime? date)
    {
        // A null result means the picked or typed value gave no usable week.
        var fromPicker = ClockPunchWeek.WeekEnding(date);
        if (fromPicker is null)
        {
            // Invalid typed date, or cleared field. Keep the current week.
            _pickerReset++;
            return Task.CompletedTask;
        }

        // Stored before notifying, so WeekStart and SetStamp use the new week before the parent
        // passes it back.
        _weekEnding = fromPicker;
        return WeekEndingChanged.InvokeAsync(fromPicker);
    }

    private IReadOnlyList<ClockOperation> Rows => Operations ?? Array.Empty<ClockOperation>();

    /// <summary>
    /// Voiding needs either a multi-row selection or a focused current row.
    /// </summary>
    private bool HasVoidTargets => _selected.Count > 0 || CurrentOperation is not null;

    private Task DeleteSelected() => _grid?.DeleteSelectedAsync() ?? Task.CompletedTask;

    /// <summary>Commits the focused inline cell before the page saves.</summary>
    public Task CommitPendingEditAsync() => _grid?.CommitEditAsync() ?? Task.CompletedTask;

    private Task VoidRows(IReadOnlyList<ClockOperation> rows)
    {
        // An empty list skips the callback, so the parent never receives an empty void request.
        return rows.Count == 0 ? Task.CompletedTask : VoidPunch.InvokeAsync(rows);
    }

    private static string EmployeeClass(bool selected)
        => selected
            ? "clock-punches-employee sc-datagrid-row-selected"
            : "clock-punches-employee";

    private static string FormatTime(DateTime stamp) =>
        stamp.ToString("h:mm tt", CultureInfo.CurrentCulture);

    private static string CellText(string value) => string.IsNullOrEmpty(value) ? "\u00A0" : value;

    private void ToggleDepartment(string name)
    {
        // Add returns false when the name is already present, so one call toggles it: the first
        // click collapses, the second expands.
        if (!_collapsed.Add(name))
            _collapsed.Remove(name);
    }

    private IReadOnlyList<jobcode> Codes(ClockOperation op) =>
        CodesFor?.Invoke(op) ?? Array.Empty<jobcode>();

    private Task Edited(ClockOperation op, bool changed)
    {
        // The ClockPunchEdits helpers return whether they changed the operation, so an edit that
        // changes nothing raises no event.
        return changed ? PunchEdited.InvokeAsync(op) : Task.CompletedTask;
    }

    private Task SetStamp(ClockOperation op, DateTime? stamp)
    {
        // Cleared (or invalid) value, or no week loaded: nothing to commit.
        if (stamp is null || _weekEnding is null)
            return Task.CompletedTask;

        // Realtime punches are never re-stamped from the grid.
        if (op.Realtime)
            return Task.CompletedTask;

        var weekEnding = _weekEnding.Value;

        // A stamp outside the loaded week is dropped without a message, leaving the punch
        // unchanged.
        if (!ClockPunchWeek.IsInWeek(stamp.Value, weekEnding))
            return Task.CompletedTask;

        // Day then time of day: together they replace the whole instant.
        var dateChanged = ClockPunchEdits.SetDate(op, stamp, weekEnding);
        // Both results are stored before being combined, so SetTime runs even when SetDate already
        // reported a change; writing `||` inline would skip it.
        var timeChanged = ClockPunchEdits.SetTime(op, stamp.Value.TimeOfDay);

        return Edited(op, dateChanged || timeChanged);
    }

    private Task SetCode(ClockOperation op, string? code) => Edited(op, ClockPunchEdits.SetCode(op, code));

    private Task SetJob(ClockOperation op, string? job) => Edited(op, ClockPunchEdits.SetJob(op, job));

    private Task SetNote(ClockOperation op, string? note) => Edited(op, ClockPunchEdits.SetNote(op, note));

    private Task SetAction(ClockOperation op, ClockAction action) => Edited(op, ClockPunchEdits.SetAction(op, action));

    private Task SetTnM(ClockOperation op, bool value)
    {
        // When the panel is read-only, T&M toggles return before the edit helper is called.
        if (!CanEdit) return Task.CompletedTask;
        var changed = ClockPunchEdits.SetTnM(op, value);
        return changed ? PunchEdited.InvokeAsync(op) : Task.CompletedTask;
    }
}
