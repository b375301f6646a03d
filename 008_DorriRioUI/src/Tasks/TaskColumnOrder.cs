namespace Dorririo.UI.Tasks;

/// <summary>
/// Column-field orderings. Original is empty and leaves the list's startup column order in place.
/// </summary>
public static class TaskColumnOrder
{
    /// <summary>
    /// Empty means no reordering is applied.
    /// </summary>
    public static IReadOnlyList<string> Original { get; } = Array.Empty<string>();

    /// <summary>
    /// Field keys for the Planner column order, from first column to last.
    /// </summary>
    public static IReadOnlyList<string> Planner { get; } = Array.AsReadOnly(new[]
    {
        "task-actions", "task-completed", "task-description", "task-private",
        "task-assigned", "task-completed-on", "task-due", "task-bucket", "task-priority"
    });

    /// <summary>
    /// Any mode other than Planner uses the original order.
    /// </summary>
    public static IReadOnlyList<string> Keys(TaskColumnOrderMode mode) =>
        mode == TaskColumnOrderMode.Planner ? Planner : Original;
}
