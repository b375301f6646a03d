using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Tools;

namespace Dorririo.UI.Components;

/// <summary>
/// Payroll-week rules behind the Clock Punch portal, kept free of UI types so
/// they are unit-testable.
/// </summary>
public static class ClockPunchWeek
{
    /// <summary>
    /// The Saturday at the end of the payroll week that contains the picked day.
    /// A Saturday picks itself; Sunday through Friday roll to the following Saturday.
    /// </summary>
    public static DateTime? WeekEnding(DateTime? picked) => picked is null
        ? null
        : picked.Value.Date.NextSaturday();

    /// <summary>Sunday that opens the payroll week ending on the given Saturday.</summary>
    public static DateTime WeekStart(DateTime weekEndingSaturday) =>
        weekEndingSaturday.Date.AddDays(-6);

    /// <summary>True when the date belongs to the payroll week ending on the Saturday (Sun-Sat).</summary>
    public static bool IsInWeek(DateTime date, DateTime weekEndingSaturday)
    {
        var day = date.Date;
        var end = weekEndingSaturday.Date;
        // Both ends are inclusive: for a week ending Saturday the 9th, Sunday the 3rd through
        // Saturday the 9th qualify.
        return day >= WeekStart(end) && day <= end;
    }
}

public sealed record ClockPunchEmployeeItem(string Id, string Name);

public sealed record ClockPunchDepartmentItem(string Name, IReadOnlyList<ClockPunchEmployeeItem> Employees);

public sealed class ClockPunchCodeCache
{
    private readonly Dictionary<string, IReadOnlyList<jobcode>> _codes = new(StringComparer.Ordinal);

    /// <summary>
    /// Loads an employee's full valid jobcode catalog once per session. Failed or
    /// empty lookups are transient and deliberately not cached; a refetch on the next
    /// editor open gets another chance rather than pinning a dropdown closed.
    /// </summary>
    public IReadOnlyList<jobcode> Get(string employeeId, Func<IEnumerable<jobcode>> load)
    {
        // A null employee id shares the empty-string cache slot.
        var key = employeeId ?? string.Empty;
        if (_codes.TryGetValue(key, out var cached)) return cached;
        IReadOnlyList<jobcode> loaded;
        // A null result from the loader is treated as an empty catalog.
        try { loaded = load()?.ToList() ?? new List<jobcode>(); }
        catch (Exception) { return Array.Empty<jobcode>(); }
        // Only a non-empty result is cached; an empty one is retried on the next call.
        if (loaded.Count > 0) _codes[key] = loaded;
        return loaded;
    }

    public void Clear() => _codes.Clear();
}

public static class ClockPunchEdits
{
    /// <summary>Sets the time-of-day portion of a punch's timestamp, keeping its date.</summary>
    public static bool SetTime(ClockOperation op, TimeSpan? time)
    {
        // Realtime punches keep their recorded time. Each setter returns true only when it
        // actually changed the value, so callers can tell a real edit from a no-op.
        if (op.Realtime || time is null) return false;
        // The time is added to midnight of the existing date, so a span of 24 hours or more would
        // push the stamp onto a later day.
        var stamp = op.TimeStamp.Date.Add(time.Value);
        if (stamp == op.TimeStamp) return false;
        op.TimeStamp = stamp;
        return true;
    }

    /// <summary>
    /// Sets the calendar date of a punch, keeping its time-of-day. A punch may only
    /// move within its payroll week (Sun-Sat); an out-of-week date leaves the stamp
    /// unchanged.
    /// </summary>
    public static bool SetDate(ClockOperation op, DateTime? date, DateTime weekEndingSaturday)
    {
        if (op.Realtime || date is null) return false;
        // A date outside the week is rejected rather than clamped into it.
        if (!ClockPunchWeek.IsInWeek(date.Value, weekEndingSaturday)) return false;
        var stamp = date.Value.Date.Add(op.TimeStamp.TimeOfDay);
        if (stamp == op.TimeStamp) return false;
        op.TimeStamp = stamp;
        return true;
    }

    public static bool SetCode(ClockOperation op, string? code)
    {
        var next = code ?? string.Empty;
        // Null and empty count as the same value, so switching between them is not reported as an
        // edit.
        if (string.Equals(op.Code ?? string.Empty, next, StringComparison.Ordinal)) return false;
        op.Code = next;
        return true;
    }

    public static bool SetJob(ClockOperation op, string? job)
    {
        var next = job ?? string.Empty;
        if (string.Equals(op.Job ?? string.Empty, next, StringComparison.Ordinal)) return false;
        op.Job = next;
        return true;
    }

    public static bool SetNote(ClockOperation op, string? note)
    {
        var next = note ?? string.Empty;
        if (string.Equals(op.Note ?? string.Empty, next, StringComparison.Ordinal)) return false;
        op.Note = next;
        return true;
    }

    public static bool SetAction(ClockOperation op, ClockAction action)
    {
        // A realtime punch's action cannot be changed.
        if (op.Realtime || op.Action == action) return false;
        op.Action = action;
        return true;
    }

    public static bool SetTnM(ClockOperation op, bool value)
    {
        if (op.TnM == value) return false;
        op.TnM = value;
        return true;
    }

    public static void MarkEdited(ClockOperation op, string? editor) =>
        op.EditedBy = editor ?? string.Empty;

    /// <summary>
    /// Logical delete: voids the punch and records who retired it. The timestamp is
    /// preserved.
    /// </summary>
    public static bool TryVoid(ClockOperation op, string? deletedBy)
    {
        // Returns false for a punch that is already void, so the first recorded deleter is kept.
        if (op.Void) return false;
        op.DeletedBy = deletedBy;
        op.Void = true;
        return true;
    }
}

/// <summary>
/// Separator-band labels ("Date: 08/06/2025 - Wednesday") and jobcode-description
/// fallback shared by the editable grid and the read-only group preview.
/// </summary>
public static class ClockPunchFormatting
{
    public static string DateHeader(int dateStamp)
    {
        // Stamps below 10000 are not turned into a date, and the bare "Date:" label is returned
        // instead.
        if (dateStamp < 10000) return "Date:";
        var date = dateStamp.ToDate();
        // The invariant culture fixes the month/day order and the English day name whatever the
        // user's locale is.
        return string.Create(CultureInfo.InvariantCulture, $"Date: {date:MM/dd/yyyy} - {date:dddd}");
    }

    /// <summary>
    /// Grouping key for a punch: its date stamp, so every punch of a day falls in
    /// one group.
    /// </summary>
    public static object GroupKey(ClockOperation op) => op.DateStamp;

    /// <summary>
    /// Resolves a group key to its separator-band label. The key may arrive as the
    /// int stamp, widened to a long, or as a string; only a string is already a label.
    /// </summary>
    public static string DateHeaderText(object? key) => key switch
    {
        int stamp => DateHeader(stamp),
        long stamp => DateHeader((int)stamp),
        string label => label,
        _ => key?.ToString() ?? string.Empty,
    };

    /// <summary>
    /// Description beside a punch's jobcode. When no description can be found the
    /// raw code is shown, since it beats an empty cell.
    /// </summary>
    public static string CodeLabel(string code, IEnumerable<jobcode>? codes)
    {
        if (string.IsNullOrWhiteSpace(code)) return string.Empty;
        // Codes are matched case-insensitively, so "ab1" finds the entry "AB1".
        var match = codes?.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
        var label = match?.DescriptionString;
        return string.IsNullOrWhiteSpace(label) ? code : label;
    }
}

/// <summary>
/// Commits a focused edit, when there is one, before running the next step, so
/// nothing navigates over a half-written edit.
/// </summary>
public static class ClockPunchSaveGate
{
    public static async Task CommitThen(Func<Task>? commitFocusedEdit, Func<Task> next)
    {
        // With no focused edit this goes straight to the next step.
        if (commitFocusedEdit is not null)
            await commitFocusedEdit();
        await next();
    }
}

/// <summary>
/// Keyboard navigation between the editable cells of a grid, row by row, wrapping
/// at both ends.
/// </summary>
public static class DataGridEditNavigation
{
    public readonly record struct Cell(int Row, int Column);

    public static Cell? Move(IReadOnlyList<IReadOnlyList<bool>> editable, int row, int column, bool backward)
    {
        if (editable.Count == 0) return null;

        var cells = new List<Cell>();
        for (var r = 0; r < editable.Count; r++)
        {
            var columns = editable[r];
            for (var c = 0; c < columns.Count; c++)
            {
                if (columns[c]) cells.Add(new Cell(r, c));
            }
        }
        if (cells.Count == 0) return null;

        var current = cells.FindIndex(cell => cell.Row == row && cell.Column == column);
        // From a cell that is not editable or not in the grid, moving forward lands on the first
        // editable cell and moving backward on the last.
        if (current < 0) return backward ? cells[^1] : cells[0];

        var next = current + (backward ? -1 : 1);
        // Wrapping around: moving backward from the first editable cell gives the last one, and
        // moving forward from the last gives the first.
        if (next < 0) next = cells.Count - 1;
        else if (next >= cells.Count) next = 0;
        return cells[next];
    }

    /// <summary>Cancelling an edit restores the value the cell had when editing started.</summary>
    public static string CancelledValue(string valueWhenEditingStarted) => valueWhenEditingStarted;

    public static bool CommitsCurrentCell(string key) =>
        string.Equals(key, "Enter", StringComparison.Ordinal);
}

/// <summary>
/// The commit callbacks of editors that currently hold an uncommitted value.
/// Plain task callbacks are adapted so they always report a successful commit.
/// </summary>
public sealed class FocusedEditorRegistry
{
    private readonly List<Func<Task<FocusedCommitOutcome>>> _commits = new();
    /// <summary>
    /// Remembers the wrapper made for each plain delegate, because Unregister needs that same
    /// wrapper instance to remove it.
    /// </summary>
    private readonly Dictionary<Func<Task>, Func<Task<FocusedCommitOutcome>>> _fromTask = new();
    private bool _skipForClose;

    public bool HasCommit => _commits.Count > 0;

    public bool SaveRefused { get; private set; }

    public void Register(Func<Task<FocusedCommitOutcome>> commit)
    {
        ArgumentNullException.ThrowIfNull(commit);
        // Registering any editor ends a close-time skip, even when the delegate was already in the
        // list.
        _skipForClose = false;
        // Duplicates are matched by delegate equality, so registering the same commit twice keeps
        // one entry.
        if (_commits.Contains(commit)) return;
        _commits.Add(commit);
    }

    public void Register(Func<Task> commit)
    {
        ArgumentNullException.ThrowIfNull(commit);
        if (_fromTask.ContainsKey(commit)) return;
        var adapted = Adapt(commit);
        _fromTask.Add(commit, adapted);
        Register(adapted);
    }

    public void Unregister(Func<Task<FocusedCommitOutcome>>? commit)
    {
        if (commit is null) return;
        _commits.Remove(commit);
    }

    public void Unregister(Func<Task>? commit)
    {
        if (commit is null || !_fromTask.Remove(commit, out var adapted)) return;
        Unregister(adapted);
    }

    /// <summary>Makes commits succeed without running until the close attempt ends.</summary>
    public void SkipCommitsForClose() => _skipForClose = true;

    public void EndCloseAttempt() => _skipForClose = false;

    public void MarkSaveRefused(bool refused) => SaveRefused = refused;

    public Task<FocusedCommitOutcome> CommitAsync()
    {
        // While skipped, or with nothing registered, the result is Committed without running any
        // commit.
        if (_skipForClose || _commits.Count == 0)
            return Task.FromResult(FocusedCommitOutcome.Committed);
        return CommitCore();
    }

    private async Task<FocusedCommitOutcome> CommitCore()
    {
        // The list is copied first because a commit may register or unregister editors while it
        // runs.
        foreach (var commit in _commits.ToArray())
        {
            try
            {
                // Stops at the first failure, so later commits do not run, and an exception counts
                // as a failure.
                if (await commit() == FocusedCommitOutcome.Failed)
                    return FocusedCommitOutcome.Failed;
            }
            catch (Exception)
            {
                return FocusedCommitOutcome.Failed;
            }
        }
        return FocusedCommitOutcome.Committed;
    }

    private static Func<Task<FocusedCommitOutcome>> Adapt(Func<Task> commit) => async () =>
    {
        await commit();
        return FocusedCommitOutcome.Committed;
    };
}

/// <summary>
/// Pure lifecycle mechanics for wrapping a focused widget's commit into
/// FocusedEditorRegistry: retract the exact delegate that was added, and re-add
/// only a changed delegate. Kept free of Blazor types so the invariant is
/// testable without rendering a component.
/// </summary>
public static class FocusedEditorRegistration
{
    public static void Replace(
        FocusedEditorRegistry registry,
        ref Func<Task>? current,
        Func<Task>? next)
    {
        ArgumentNullException.ThrowIfNull(registry);
        // Passing the same delegate again does nothing, which avoids a needless unregister and
        // register.
        if (ReferenceEquals(current, next)) return;

        if (current is not null)
            registry.Unregister(current);

        current = next;
        if (next is not null)
            registry.Register(next);
    }
}

/// <summary>
/// Pure mechanics behind the focused-editor save/close contract, split out so
/// the registry can be tested without rendering the component.
/// </summary>
public static class FocusedEditorBoundary
{
    /// <summary>
    /// The registry of the tab, or else of the hosted form, that has an uncommitted
    /// value to commit; null when neither has one.
    /// </summary>
    public static FocusedEditorRegistry? Registered(object? tab, object? hostedClassic)
    {
        // The tab is checked first; the hosted form is consulted only when the tab has nothing
        // pending.
        if (tab is IFocusedEditorHost withTab && withTab.FocusedEditors.HasCommit)
            return withTab.FocusedEditors;
        if (hostedClassic is IFocusedEditorHost withClassic && withClassic.FocusedEditors.HasCommit)
            return withClassic.FocusedEditors;
        return null;
    }

    /// <summary>
    /// Commit pending editor state, then run the caller's save. Returns false
    /// without saving when a commit refuses or throws; the registry then reports
    /// SaveRefused.
    /// </summary>
    public static async Task<bool> CommitThenSaveAsync(
        FocusedEditorRegistry editors,
        Func<Task> nativeSave)
    {
        ArgumentNullException.ThrowIfNull(editors);
        ArgumentNullException.ThrowIfNull(nativeSave);
        if (await editors.CommitAsync() != FocusedCommitOutcome.Committed)
        {
            // The refusal is stored on the registry, which is how SaveForCloseAsync learns of it.
            editors.MarkSaveRefused(true);
            return false;
        }

        editors.MarkSaveRefused(false);
        await nativeSave();
        return true;
    }

    /// <summary>
    /// Saves before a close; succeeds only when the save succeeded and no commit
    /// refused during it.
    /// </summary>
    public static async Task<bool> SaveForCloseAsync(
        FocusedEditorRegistry editors,
        Func<Task<bool>> trySave)
    {
        ArgumentNullException.ThrowIfNull(editors);
        ArgumentNullException.ThrowIfNull(trySave);
        // The flag is reset first, so a refusal left over from an earlier save cannot block this
        // close.
        editors.MarkSaveRefused(false);
        return await trySave() && !editors.SaveRefused;
    }

    /// <summary>
    /// The host's close-request handler. Discarding closes at once; otherwise a
    /// refused commit asks whether to retry, discard or cancel, and remaining
    /// changes are saved before closing.
    /// </summary>
    public static async Task<bool> AllowCloseAsync(
        FocusedEditorRegistry editors,
        bool discardChanges,
        Func<bool> hasChanges,
        Func<Task<bool>> requestSave,
        Func<Task<FocusedCommitCloseChoice>>? ask = null)
    {
        ArgumentNullException.ThrowIfNull(editors);
        ArgumentNullException.ThrowIfNull(hasChanges);
        ArgumentNullException.ThrowIfNull(requestSave);

        try
        {
            if (discardChanges)
                return true;

            // With no ask callback, a refused commit cancels the close.
            var result = await FocusedCommitClose.ResolveAsync(editors.CommitAsync, ask ?? Cancel);
            if (result == FocusedCommitCloseResult.DiscardAndClose)
                editors.SkipCommitsForClose();
            else if (result == FocusedCommitCloseResult.Canceled)
                return false;

            if (!hasChanges())
                return true;

            return await requestSave();
        }
        finally
        {
            // Runs on every path, including an exception, so the skip never outlives this close
            // attempt.
            editors.EndCloseAttempt();
        }
    }

    private static Task<FocusedCommitCloseChoice> Cancel() =>
        Task.FromResult(FocusedCommitCloseChoice.Cancel);
}

/// <summary>
/// Pure retry/discard loop for a refused focused-widget commit.
/// </summary>
public static class FocusedCommitClose
{
    public static async Task<FocusedCommitCloseResult> ResolveAsync(
        Func<Task<FocusedCommitOutcome>> commit,
        Func<Task<FocusedCommitCloseChoice>> ask)
    {
        ArgumentNullException.ThrowIfNull(commit);
        ArgumentNullException.ThrowIfNull(ask);
        while (true)
        {
            // Retry runs the commit again and asks again, for as long as the user keeps choosing
            // Retry.
            if (await commit() == FocusedCommitOutcome.Committed)
                return FocusedCommitCloseResult.Committed;

            var choice = await ask();
            if (choice == FocusedCommitCloseChoice.Retry)
                continue;

            return choice == FocusedCommitCloseChoice.DiscardAndClose
                ? FocusedCommitCloseResult.DiscardAndClose
                : FocusedCommitCloseResult.Canceled;
        }
    }
}
