using System.Collections.Generic;
using Cards.Documents;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Per-tab UI state for a Job page. Owned by the page per instance.
/// </summary>
public class JobPageTabState
{
    public bool IsPricePopoverOpen { get; set; }
    public string? SelectedPriceId { get; set; }

    // Estimating tab — hierarchical SOV expansion. Stored as a set of
    // section-node Ids the user has expanded.
    public HashSet<string> SovExpandedNodeIds { get; } = new();

    // Billings tab — the sub-tab the user last opened.
    public int BillingsActiveSubTabIndex { get; set; }

    // Submittal Log.
    public HashSet<string> SelectedSubmittalIds { get; } = new();
    public SubmittalFilter SubmittalFilter { get; set; }
    public string SubmittalArea { get; set; } = string.Empty;

    /// <summary>
    /// Drops only this page's per-tab state, leaving every other page's
    /// alone.
    /// </summary>
    public void Reset()
    {
        IsPricePopoverOpen = false;
        SelectedPriceId = null;
        // The sets are get-only and cleared in place, so any view holding them keeps the same
        // instance.
        SovExpandedNodeIds.Clear();
        SelectedSubmittalIds.Clear();
        BillingsActiveSubTabIndex = 0;
        // SubmittalFilter has no initializer, so after construction it holds the enum's default
        // until Reset runs.
        SubmittalFilter = SubmittalFilter.All;
        SubmittalArea = string.Empty;
    }
}
