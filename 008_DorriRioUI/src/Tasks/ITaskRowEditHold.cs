using System;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Hosts that let a grid commit <i>another</i> row's pending edit (online/compound
/// task pages) extend the commit — new rows included — to every row flagged
/// <see cref="ITaskRow.Hold"/>: DevExpress's processed-event pass seals edited rows
/// and fires one save for all, which would alter a Steps-only row as a side effect.
///
/// The triggering row already holds itself across its <c>ItemsProcessedAsync</c>
/// pass; this seam covers the others — hold every held+clean row before the
/// commit, restore after.
/// </summary>
public interface ITaskRowEditHold
{
    /// <summary>
    /// Marks <paramref name="row"/> held. <paramref name="inGrid"/> distinguishes
    /// grid rows (hold-snapshot restore intent) from new task pages (the row is
    /// being saved right after). Dispose restores the prior hold state, unless
    /// the row was saved while held (hold consumed — the row is clean and its
    /// backing checked into its own frame).
    /// </summary>
    IDisposable HoldRow(ITaskRow row, bool inGrid);
}
