/*
 * Holds saved view state for a tab's grids: sort, filter, scroll position, grouping, column layout
 * and selection. TabGridState keeps one set of these at tab level plus a map of TabGridSlot
 * entries keyed by DomId, which Slot creates on first request. The Replace methods clear a
 * collection and refill it, treating null input as empty. TabGridSort and TabGridFilter are plain
 * records of a sort field with its direction and position, and of a column filter condition.
 */
namespace Dorririo.UI.Shell;

public sealed record TabGridSort(string Field, bool Descending, int Index);

public sealed record TabGridFilter(string Column, string Operator, string Value);

public sealed class TabGridState
{
    public string Title { get; set; }

    // State for one grid, by the `DomId` it was given.
    public Dictionary<string, TabGridSlot> Grids { get; } = new(StringComparer.Ordinal);

    // Resolve one grid's state by the DomId it was given, creating it on first use.
    public TabGridSlot Slot(string domId)
    {
        // A null or empty id throws, so every stored slot has a non-empty key.
        if (string.IsNullOrEmpty(domId))
            throw new ArgumentException("A grid needs a DomId.", nameof(domId));
        // Keys compare ordinally, so "Grid1" and "grid1" get separate slots.
        if (!Grids.TryGetValue(domId, out var slot))
            Grids[domId] = slot = new TabGridSlot();
        return slot;
    }

    public string SortDefinition { get; set; }

    public string FilterDefinition { get; set; }

    public double ScrollTop { get; set; }

    public int InnerTabIndex { get; set; }
    /// <summary>
    /// Group keys keep order and duplicates in a list, while expanded keys go into a set, so
    /// expanded ["a","a","b"] leaves two entries.
    /// </summary>
    public void ReplaceGroups(IEnumerable<string> keys, IEnumerable<string> expanded)
    {
        GroupKeys.Clear();
        if (keys != null) GroupKeys.AddRange(keys);
        ExpandedGroupKeys.Clear();
        if (expanded != null)
            foreach (var key in expanded) ExpandedGroupKeys.Add(key);
    }

    public void ReplaceColumns(IEnumerable<string> order, IReadOnlyDictionary<string, string> widths)
    {
        ColumnOrder.Clear();
        if (order != null) ColumnOrder.AddRange(order);
        ColumnWidths.Clear();
        // With null widths the column order is still refilled and the widths stay empty.
        if (widths == null) return;
        foreach (var pair in widths)
            ColumnWidths[pair.Key] = pair.Value;
    }

    public void ReplaceSelection(IEnumerable<string> keys)
    {
        SelectedKeys.Clear();
        if (keys == null) return;
        // Duplicates collapse in the set, e.g. ["7","7","9"] leaves two selected keys.
        foreach (var key in keys) SelectedKeys.Add(key);
    }

    /// <summary>
    /// These collections are get-only, so the Replace methods change their contents in place and
    /// any held reference sees the new values.
    /// </summary>
    public List<string> GroupKeys { get; } = new();
    public HashSet<string> ExpandedGroupKeys { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, string> ColumnWidths { get; } = new(StringComparer.Ordinal);
    public List<string> ColumnOrder { get; } = new();
    public HashSet<string> SelectedKeys { get; } = new(StringComparer.Ordinal);
}

/// <summary>
/// Per-grid counterpart of TabGridState's own fields, without Title and InnerTabIndex; the Replace
/// methods behave the same way here.
/// </summary>
public sealed class TabGridSlot
{
    public string SortDefinition { get; set; }

    public string FilterDefinition { get; set; }

    public double ScrollTop { get; set; }
    public void ReplaceGroups(IEnumerable<string> keys, IEnumerable<string> expanded)
    {
        GroupKeys.Clear();
        if (keys != null) GroupKeys.AddRange(keys);
        ExpandedGroupKeys.Clear();
        if (expanded != null)
            foreach (var key in expanded) ExpandedGroupKeys.Add(key);
    }

    public void ReplaceColumns(IEnumerable<string> order, IReadOnlyDictionary<string, string> widths)
    {
        ColumnOrder.Clear();
        if (order != null) ColumnOrder.AddRange(order);
        ColumnWidths.Clear();
        if (widths == null) return;
        foreach (var pair in widths)
            ColumnWidths[pair.Key] = pair.Value;
    }

    public void ReplaceSelection(IEnumerable<string> keys)
    {
        SelectedKeys.Clear();
        if (keys == null) return;
        foreach (var key in keys) SelectedKeys.Add(key);
    }

    public List<string> GroupKeys { get; } = new();
    public HashSet<string> ExpandedGroupKeys { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, string> ColumnWidths { get; } = new(StringComparer.Ordinal);
    public List<string> ColumnOrder { get; } = new();
    public HashSet<string> SelectedKeys { get; } = new(StringComparer.Ordinal);
}
