namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Implemented by <see cref="SylanexEditGrid{TItem}"/> (generics hide the concrete type, so owners
/// that host an opaque grid reference — a collection wrapper — look up this seam instead).
/// </summary>
public interface ISylanexEditGrid
{
    /// <summary>False for read-only grids that will never open an edit.</summary>
    bool CanEdit { get; }

    /// <summary>True when a cell editor is open for a value — the one in-flight edit on this grid.</summary>
    bool HasOpenEdit { get; }

    /// <summary>Commits the open edit, if any. No-op for read-only grids.</summary>
    Task CommitEditAsync();

    /// <summary>
    /// Commits the open edit and waits for the editor to close — used by owners about to <i>save</i>.
    /// Returns true once the grid is settled; false if the commit failed.
    /// </summary>
    Task<bool> ResolveForSaveAsync();
}
