/*
 * Groups a bid's parts into price rows that share type, size, grade, cost designation, price and
 * galvanize flag, and writes edited rows back to their parts. OnParametersSet regroups only when a
 * pipe-joined key built from each part's fields changes, so edits and selection survive re-renders
 * that leave the parts alone. Post writes back the selected rows, or every row if none is
 * selected, then regroups, re-keys and raises Posted.
 */
using Cards.Documents;

using Microsoft.AspNetCore.Components;

using MudBlazor;

using Dorririo.UI.Components.Grid;

using System.Linq;

namespace Dorririo.UI.Components.BidComponents;

public partial class BidMaterialPrices : ComponentBase
{
    [Parameter] public IEnumerable<bidPart>? Parts { get; set; }
    [Parameter] public bool FilterOnSelection { get; set; }
    [Parameter] public EventCallback<bool> FilterOnSelectionChanged { get; set; }
    [Parameter] public EventCallback Posted { get; set; }

    private List<BidMaterialPriceRow> _rows = [];
    private HashSet<BidMaterialPriceRow> _selected = [];
    private string _sourceKey = "";

    protected override void OnParametersSet()
    {
        // Id and every grouping field are in the key, so a changed field, added or removed part,
        // or new order forces a regroup.
        string key = string.Join("|", (Parts ?? []).Select(p => $"{p?.Id}:{p?.type}:{p?.size}:{p?.grade}:{p?.costdesig}:{p?.costper}:{p?.galvanize}"));
        if (key == _sourceKey) return;
        _sourceKey = key;
        _rows = [.. Group(Parts ?? [])];
    }


    /// <summary>
    /// Null, ancillary and blank-type or blank-size parts are dropped; e.g. two remaining parts
    /// with equal type, size, grade, designation, price and galvanize become one row holding both
    /// parts.
    /// </summary>
    public static IReadOnlyList<BidMaterialPriceRow> Group(IEnumerable<bidPart> parts) =>
            [.. parts
                .Where(p => p is not null && !p.IsAncillary && !string.IsNullOrWhiteSpace(p.type) && !string.IsNullOrWhiteSpace(p.size))
                .GroupBy(p => (
                    Type: p.type!,
                    Size: p.size!,
                    Grade: p.grade!,
                    Per: p.costdesig,
                    Price: p.costper,
                    Galvanize: p.galvanize))
                .Select(g => new BidMaterialPriceRow
                {
                    Type = g.Key.Type ?? "",
                    Size = g.Key.Size ?? "",
                    Grade = g.Key.Grade ?? "",
                    Per = g.Key.Per,
                    Price = g.Key.Price,
                    Galvanize = g.Key.Galvanize,
                    Parts = [.. g]
                })
                .OrderBy(r => r.Type, StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.Size, StringComparer.OrdinalIgnoreCase)];

    private void ClearSelection() => _selected = [];

    private void Reload()
    {
        // Unlike OnParametersSet, this regroups unconditionally, discards the selection and leaves
        // _sourceKey unchanged.
        _rows = [.. Group(Parts ?? [])]; _selected = [];
    }

    private async Task Post()
    {
        // An empty selection means every row is written back.
        var toPost = _selected.Count > 0 ? _selected : (IEnumerable<BidMaterialPriceRow>)_rows;
        foreach (var r in toPost) r.WriteBack();
        // Rebuild the rows from the written-back parts and refresh the key
        // so we don't spuriously rebuild the rows we just applied.
        _sourceKey = "";
        _rows = [.. Group(Parts ?? [])];
        _sourceKey = string.Join("|", (Parts ?? []).Select(p => $"{p?.Id}:{p?.type}:{p?.size}:{p?.grade}:{p?.costdesig}:{p?.costper}:{p?.galvanize}"));
        _selected = [];
        await Posted.InvokeAsync();
    }
}
