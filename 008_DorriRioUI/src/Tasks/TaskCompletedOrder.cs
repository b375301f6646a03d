namespace Dorririo.UI.Tasks;

/// <summary>
/// Sorts open tasks ahead of completed ones, keeping the existing order within each group.
/// </summary>
public static class TaskCompletedOrder
{
    /// <summary>
    /// Completed rows and rows whose completion is unknown (null) rank after open ones.
    /// </summary>
    public static int Rank(ITaskRow row) => row.Completed != false ? 1 : 0;

    /// <summary>
    /// OrderBy is a stable sort, so rows keep their order within each rank.
    /// </summary>
    public static IReadOnlyList<ITaskRow> Apply(IEnumerable<ITaskRow> rows) =>
        rows.OrderBy(Rank).ToList();
}
