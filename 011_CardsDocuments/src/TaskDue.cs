using System;
using System.Reactive.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Whether an item counts as done: a task item, or a document view model whose document
/// is a task item, that is marked <c>Completed</c>. Anything else is not completed.
/// </summary>
public static class TaskCompletedGate
{
    public static bool IsCompleted(object item)
    {
        // A task item is checked first, so an object that is both a task and a view model uses its
        // own flag.
        if (item is ITaskItem done) return done.Completed;
        if (item is IDocumentVM vm && vm.Document is ITaskItem doneDoc) return doneDoc.Completed;
        return false;
    }
}

/// <summary>
/// The due-timestamp rule: a task's <c>DateDue</c>, its has-time flag
/// (<c>DueTimeSetState</c>) and the value the flag was set for (<c>DueTimeSetFor</c>)
/// are always written together through this class.
/// </summary>
public static class TaskDue
{
    /// <summary>
    /// Stamps <paramref name="due"/>; without an explicit flag, the flag comes from whether
    /// a time was given in <paramref name="text"/>.
    /// </summary>
    public static void Set(TaskItem task, DateTime due, string text, bool? dueTimeSet)
    {
        // An explicit flag wins; otherwise the text decides, so "2024-05-01 00:00" counts as timed
        // even though its time of day is midnight.
        Stamp(task, due, dueTimeSet ?? TimeWasGiven(text, due));
    }

    /// <summary>No date, no flag.</summary>
    public static void Clear(TaskItem task)
    {
        task.DateDue = null;
        task.DueTimeSetState = null;
        task.DueTimeSetFor = null;
    }

    /// <summary>
    /// Writes a due value, or clears the task when it is null. Without an explicit flag the
    /// flag is kept or marked per <see cref="KeepOrMarkTime"/>.
    /// </summary>
    public static void Write(TaskItem task, DateTime? due, bool? dueTimeSet)
    {
        if (due == null) { Clear(task); return; }
        // With no flag given, the flag depends on the task's current due value, so it must be read
        // before Stamp overwrites it.
        Stamp(task, due, dueTimeSet ?? KeepOrMarkTime(task.DateDue, task.DueTimeSet, due.Value));
    }

    /// <summary>
    /// DueTimeSetFor records the value the flag belongs to; Resolve ignores the flag once DateDue
    /// changes without going through here.
    /// </summary>
    public static void Stamp(TaskItem task, DateTime? due, bool flag)
    {
        task.DateDue = due;
        task.DueTimeSetState = flag;
        task.DueTimeSetFor = due;
    }

    /// <summary>
    /// The read half of the rule: a set flag wins while it still matches the value it was set
    /// for; otherwise the value's own time-of-day decides.
    /// </summary>
    public static bool Resolve(bool? dueTimeSet, DateTime? dueTimeSetFor, DateTime? dateDue)
    {
        // A stale flag, one set for another value, falls back to the time-of-day test, so midnight
        // then reads as date-only.
        if (dueTimeSet != null && dueTimeSetFor == dateDue) return dueTimeSet.Value;
        return dateDue != null && dateDue.Value.TimeOfDay != TimeSpan.Zero;
    }

    /// <summary>
    /// Keeps the flag, or marks it as has-time when the new value's time of day differs from
    /// the current one (or, with no current value, when the new value is not at midnight).
    /// </summary>
    public static bool KeepOrMarkTime(DateTime? current, bool currentFlag, DateTime next)
        => current != null
            ? current.Value.TimeOfDay != next.TimeOfDay || currentFlag
            : next.TimeOfDay != TimeSpan.Zero || currentFlag;

    /// <summary>
    /// Was a time given? True when the parsed value has a time-of-day component, or when the
    /// text contains a ':' or a 'T'/'t' between digits; an explicit midnight in the text therefore counts.
    /// </summary>
    public static bool TimeWasGiven(string text, DateTime parsed)
    {
        if (parsed.TimeOfDay != TimeSpan.Zero) return true; // a time-of-day component IS a time
        if (string.IsNullOrWhiteSpace(text)) return false;  // no text: fall back to the value, which has none
        var stamp = text.Trim();
        for (int i = 0; i < stamp.Length; i++)
        {
            char c = stamp[i];
            // A 'T' counts only as a date-time separator between digits, not inside a month or
            // weekday name such as "Tue" or "Oct".
            if (c == ':') return true;
            if ((c == 'T' || c == 't') && i > 0 && i + 1 < stamp.Length
                && char.IsDigit(stamp[i - 1]) && char.IsDigit(stamp[i + 1])) return true;
        }
        return false;
    }

    /// <summary>
    /// Overdue in the viewer zone. A date-only deadline is late once its whole day has passed;
    /// a deadline with a time is late once its instant has passed.
    /// </summary>
    public static bool IsOverdue(DateTime? dateDue, bool dueTimeSet, DateTime now)
        => IsOverdue(dateDue, dueTimeSet, now, TaskDueClock.Viewer);

    /// <summary>
    /// As <see cref="IsOverdue(DateTime?, bool, DateTime)"/>, with the viewer zone given.
    /// </summary>
    public static bool IsOverdue(DateTime? dateDue, bool dueTimeSet, DateTime now, TimeZoneInfo viewer)
        => TaskDueClock.IsOverdueStored(dateDue, dueTimeSet, now, viewer);
}
