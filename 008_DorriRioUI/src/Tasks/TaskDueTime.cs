using Cards.Documents;

namespace Dorririo.UI.Tasks;

/// Due date-only storage, optional time, and local "now" for overdue presentation.
/// An explicit clock lets tests verify transitions without changing the host clock.
public static class TaskDueTime
{
    public static bool HasTime(DateTime? due, bool dueTimeSet) => due.HasValue && dueTimeSet;

    public static bool IsOverdue(DateTime? due, bool dueTimeSet) => IsOverdue(due, dueTimeSet, DateTime.Now);

    public static bool IsOverdue(DateTime? due, bool dueTimeSet, DateTime now) =>
        TaskDueClock.IsOverdueWall(due, dueTimeSet, now, TaskDueClock.Viewer);

    /// Due-table commit: local clock + time flag on the viewer wall-clock seam.
    public static void Apply(ITaskItem item, DateTime? due, bool? dueTimeSet)
    {
        if (item is DocumentVM<TaskItem> vm)
        {
            TaskDueClock.WriteViewer(vm.doc, due, dueTimeSet);
            return;
        }

        if (item is TaskItem task)
        {
            TaskDueClock.WriteViewer(task, due, dueTimeSet);
            return;
        }

        // Clearing the date also clears the time flag.
        if (due == null)
        {
            item.DateDue = null;
            item.DueTimeSet = false;
            return;
        }

        // An explicit time edit wins.
        bool timeSet = dueTimeSet ?? TaskDue.KeepOrMarkTime(item.DateDue, item.DueTimeSet, due.Value);
        item.DateDue = due;
        item.DueTimeSet = timeSet;
    }

    public readonly record struct DueCommit(DateTime? Due, bool? DueTimeSet);
}
