/*
 * Asks a MudBlazor data grid to commit one item's edits through its non-public
 * CommitItemChangesAsync, found by reflection. A null grid or a missing method gives a completed
 * task.
 */
using MudBlazor;

namespace Calteto.Blazor;

internal static class MudDataGridCellCommit
{
    public static Task CommitAsync<T>(this MudDataGrid<T>? grid, T item)
    {
        if (grid is null)
        {
            return Task.CompletedTask;
        }

        // Closes the private helper over T and invokes it statically with the grid and the item.
        return (Task)typeof(MudDataGridCellCommit)
            .GetMethod(nameof(CommitCoreAsync), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!
            .MakeGenericMethod(typeof(T))
            .Invoke(null, [grid, item])!;
    }

    private static Task CommitCoreAsync<T>(MudDataGrid<T> grid, T item)
    {
        // Matches only an overload whose single parameter type is exactly T.
        var method = typeof(MudDataGrid<T>).GetMethod("CommitItemChangesAsync", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, [typeof(T)], null);
        if (method is not null)
        {
            return (Task)method.Invoke(grid, [item])!;
        }

        return Task.CompletedTask;
    }
}
