namespace Dorririo.UI.Components.Grid;

/// <summary>
/// The tables' open edits, so a save can resolve and commit every one of them
/// before it proceeds.
/// </summary>
public sealed class SylanexOpenEdits
{
    /// <summary>
    /// Each grid appears at most once; Add ignores duplicates.
    /// </summary>
    private readonly List<ISylanexEditGrid> _grids = [];

    public bool HasOpenEdit => _grids.Any(g => g.HasOpenEdit);

    internal void Add(ISylanexEditGrid grid)
    {
        if (!_grids.Contains(grid))
        {
            _grids.Add(grid);
        }
    }

    internal void Remove(ISylanexEditGrid grid) => _grids.Remove(grid);

    /// <summary>
    /// Resolve every open edit ahead of a save. False as soon as one grid
    /// cannot resolve.
    /// </summary>
    public async Task<bool> ResolveForSaveAsync()
    {
        // Iterates a snapshot so a grid adding or removing itself during an awaited resolve does
        // not break the loop.
        foreach (var grid in _grids.ToArray())
        {
            // Grids without an open edit are skipped; the first grid that cannot resolve stops the
            // rest.
            if (grid.HasOpenEdit && !await grid.ResolveForSaveAsync())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Resolve, then commit every open edit. Returns
    /// <see cref="FocusedCommitOutcome.Failed"/> when resolving fails or an edit
    /// is still open after its commit.
    /// </summary>
    public async Task<FocusedCommitOutcome> CommitAsync()
    {
        if (!await ResolveForSaveAsync())
        {
            return FocusedCommitOutcome.Failed;
        }

        foreach (var grid in _grids.ToArray())
        {
            if (grid.HasOpenEdit)
            {
                await grid.CommitEditAsync();
                // A commit that leaves the edit open, such as one failing validation, counts as a
                // failure and stops the rest.
                if (grid.HasOpenEdit)
                {
                    return FocusedCommitOutcome.Failed;
                }
            }
        }

        return FocusedCommitOutcome.Committed;
    }
}
