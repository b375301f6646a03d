using Cards.Documents;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Live reconcile sink for <c>$mytasks</c> glue events.
/// </summary>
public interface IMyTasksLiveTarget
{
    /// <summary>
    /// Lets the sink tell an update to a listed row from one it does not show.
    /// </summary>
    bool HasRow(string id);
    /// <summary>
    /// Inserts the task if absent, or replaces the existing row.
    /// </summary>
    void UpsertLive(TaskItem task);
    void RemoveLive(string id);
}
