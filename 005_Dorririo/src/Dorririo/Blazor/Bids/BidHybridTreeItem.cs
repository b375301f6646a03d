using System.Collections.Generic;
using System.Linq;
using Cards.Documents;
using MudBlazor;
using Calteto.Repository;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// One node of the bid page's takeoff tree: a bid, price, group or part with its rows below it in
/// their sort order.
/// </summary>
public class BidHybridTreeItem : TreeItemData<IDocumentVM>
{
    public BidHybridTreeItem(IDocumentVM value)
    {
        Value = value;
        Text = Label(value);
        var rows = (value as IBidItemVM)?.children?
            .OrderBy(r => (r as ISortNumber)?.sortNumber ?? 0)
            .Select(r => (ITreeItemData<IDocumentVM>)new BidHybridTreeItem(r))
            .ToList();
        Children = rows is { Count: > 0 } ? rows : null;
        Expandable = Children is not null;
    }

    /// <summary>The bid by number and name, a price by name, a group by mark, a part by quantity, type and size.</summary>
    public static string Label(IDocumentVM value) => value switch
    {
        IBid b => $"{b.number} {b.name}".Trim(),
        IBidPrice p => p.Name ?? string.Empty,
        IBidGroup g => g.mark ?? string.Empty,
        IBidPart p => $"{p.quan} {p.type} {p.size}".Trim(),
        _ => value?.ToString() ?? string.Empty,
    };
}
