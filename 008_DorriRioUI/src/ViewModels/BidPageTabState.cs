using Cards.Documents;

namespace Dorririo.UI.ViewModels;

/// <summary>Page-scoped Bid tab persistence (expanded rows).</summary>
public class BidPageTabState
{
    /// <summary>
    /// Holds ids of expanded rows; a set keeps each id once.
    /// </summary>
    public HashSet<string> BidExpandedNodeIds { get; } = new();

    public void Reset()
    {
        BidExpandedNodeIds.Clear();
    }
}
