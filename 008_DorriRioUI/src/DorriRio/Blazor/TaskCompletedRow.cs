/*
 * Holds one constant class-name string, "tasks-completed", for completed-task rows.
 */
namespace DorriRio.Blazor;

public static class TaskCompletedRow
{
    public const string ClassName = "tasks-completed";
}
