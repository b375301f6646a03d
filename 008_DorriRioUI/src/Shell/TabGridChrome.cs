/*
 * Carries a grid's layout (sorts, filters, grouping, column order and widths, selection and scroll
 * position) between a plain object and a TabGridState. Write stores it either in the state's own
 * fields or in a per-grid slot chosen by id, keeping sorts and filters as JSON text. Read builds a
 * fresh object whose collections are copies of the stored ones, and turns missing or unreadable
 * JSON into empty lists. Static helpers merge a saved column order into the declared columns and
 * pack group keys into single tokens.
 */
using System.Text.Json;

namespace Dorririo.UI.Shell;

/// <summary>
/// Grid layout chrome saved on the tab that owns the grid, as JSON text and a
/// few simple lists.
/// </summary>
public sealed class TabGridChrome
{
    public List<TabGridSort> Sorts { get; init; } = [];
    public List<TabGridFilter> Filters { get; init; } = [];
    public List<string> GroupKeys { get; init; } = [];
    public List<string> ExpandedGroupKeys { get; init; } = [];
    public Dictionary<string, string> ColumnWidths { get; init; } =
        new(StringComparer.Ordinal);
    public List<string> ColumnOrder { get; init; } = [];
    public List<string> SelectedKeys { get; init; } = [];
    public double ScrollTop { get; init; }

    public void Write(TabGridState state)
    {
        // An empty list is stored as null rather than as "[]", and Read turns null back into an
        // empty list.
        state.SortDefinition = Sorts.Count == 0
            ? null
            : JsonSerializer.Serialize(Sorts, TabGridJsonContext.Default.ListTabGridSort);
        state.FilterDefinition = Filters.Count == 0
            ? null
            : JsonSerializer.Serialize(Filters, TabGridJsonContext.Default.ListTabGridFilter);
        state.ReplaceGroups(GroupKeys, ExpandedGroupKeys);
        state.ReplaceColumns(ColumnOrder, ColumnWidths);
        state.ReplaceSelection(SelectedKeys);
        state.ScrollTop = ScrollTop;
    }

    /// <summary>Writes a specific grid's chrome into its slot (multi-grid tabs).</summary>
    public void Write(TabGridState state, string gridId)
    {
        // The slot from state.Slot receives the same fields that the single-grid overload writes
        // to the state itself.
        var slot = state.Slot(gridId);
        slot.SortDefinition = Sorts.Count == 0
            ? null
            : JsonSerializer.Serialize(Sorts, TabGridJsonContext.Default.ListTabGridSort);
        slot.FilterDefinition = Filters.Count == 0
            ? null
            : JsonSerializer.Serialize(Filters, TabGridJsonContext.Default.ListTabGridFilter);
        slot.ReplaceGroups(GroupKeys, ExpandedGroupKeys);
        slot.ReplaceColumns(ColumnOrder, ColumnWidths);
        slot.ReplaceSelection(SelectedKeys);
        slot.ScrollTop = ScrollTop;
    }

    public static TabGridChrome Read(TabGridState state) => new()
    {
        Sorts = ReadList(state.SortDefinition, TabGridJsonContext.Default.ListTabGridSort) ?? [],
        Filters = ReadList(state.FilterDefinition, TabGridJsonContext.Default.ListTabGridFilter) ?? [],
        GroupKeys = [.. state.GroupKeys],
        ExpandedGroupKeys = [.. state.ExpandedGroupKeys],
        ColumnWidths = new Dictionary<string, string>(state.ColumnWidths, StringComparer.Ordinal),
        ColumnOrder = [.. state.ColumnOrder],
        SelectedKeys = [.. state.SelectedKeys],
        ScrollTop = state.ScrollTop,
    };

    public static TabGridChrome Read(TabGridState state, string gridId)
    {
        // An empty id or a grid with no saved slot yields default chrome; unlike Write, reading
        // never goes through Slot.
        if (string.IsNullOrEmpty(gridId) || !state.Grids.TryGetValue(gridId, out var slot))
            return new TabGridChrome();
        return new TabGridChrome
        {
            Sorts = ReadList(slot.SortDefinition, TabGridJsonContext.Default.ListTabGridSort) ?? [],
            Filters = ReadList(slot.FilterDefinition, TabGridJsonContext.Default.ListTabGridFilter) ?? [],
            GroupKeys = [.. slot.GroupKeys],
            ExpandedGroupKeys = [.. slot.ExpandedGroupKeys],
            ColumnWidths = new Dictionary<string, string>(slot.ColumnWidths, StringComparer.Ordinal),
            ColumnOrder = [.. slot.ColumnOrder],
            SelectedKeys = [.. slot.SelectedKeys],
            ScrollTop = slot.ScrollTop,
        };
    }

    /// <summary>
    /// Applies saved column order to the movable keys in the declared template.
    /// Other columns keep their declared positions and keys.
    /// </summary>
    public static IReadOnlyList<string> MergeColumnOrder(
        IReadOnlyList<string> declared,
        IReadOnlyList<string> saved)
    {
        // With nothing declared or nothing saved, a copy of the declared order is returned.
        if (declared.Count == 0 || saved.Count == 0)
            return declared.ToArray();

        // A declared key is movable only if it is non-empty and appears in saved; later repeats of
        // a key stay in their declared slots.
        var movableSlots = MovableColumnSlots(declared, saved);
        var movable = new List<string>();
        var movableSet = new HashSet<string>(StringComparer.Ordinal);
        for (var i = 0; i < declared.Count; i++)
        {
            if (!movableSlots[i]) continue;
            var key = declared[i] ?? "";
            if (movableSet.Add(key)) movable.Add(key);
        }

        // Saved keys keep their saved order, skipping empty, undeclared and repeated ones. Every
        // movable key appears in saved, so order holds exactly one entry per movable slot and
        // order[used++] never runs past its end.
        var order = new List<string>();
        foreach (var key in saved)
        {
            if (key.Length == 0 || !movableSet.Contains(key) || order.Contains(key))
                continue;
            order.Add(key);
        }

        var used = 0;
        var merged = new string[declared.Count];
        for (var i = 0; i < declared.Count; i++)
        {
            // For declared [A, B, C, D] and saved [C, X, A], slots 0 and 2 are movable and order
            // is [C, A], so the result is [C, B, A, D]; X is dropped and B and D stay put.
            merged[i] = movableSlots[i] ? order[used++] : declared[i] ?? "";
        }

        return merged;
    }

    public static bool[] MovableColumnSlots(
        IReadOnlyList<string> declared,
        IReadOnlyList<string> saved)
    {
        var movableSlots = new bool[declared.Count];
        if (declared.Count == 0 || saved.Count == 0) return movableSlots;

        // Empty saved keys are ignored, so an empty declared key is never movable.
        var savedSet = new HashSet<string>(
            saved.Where(key => key.Length > 0),
            StringComparer.Ordinal);
        var movableSet = new HashSet<string>(StringComparer.Ordinal);
        for (var i = 0; i < declared.Count; i++)
        {
            var key = declared[i] ?? "";
            if (key.Length > 0 && savedSet.Contains(key) && movableSet.Add(key))
                movableSlots[i] = true;
        }

        return movableSlots;
    }

    /// <summary>
    /// Joins column and key with the \x1F character into one token that TrySplitGroupToken takes
    /// apart.
    /// </summary>
    public static string GroupToken(string column, string key) =>
        column + "\x1F" + key;

    public static bool TrySplitGroupToken(string token, out string column, out string key)
    {
        // Splits at the first \x1F and fails unless both sides are non-empty, so "Status\x1FOpen"
        // gives Status and Open while "\x1FOpen" fails; any later \x1F stays in key.
        var separator = token.IndexOf('\x1F');
        if (separator <= 0 || separator >= token.Length - 1)
        {
            column = "";
            key = "";
            return false;
        }
        column = token[..separator];
        key = token[(separator + 1)..];
        return true;
    }

    private static List<T>? ReadList<T>(
        string? json, System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<T>> type)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        var head = json.TrimStart();
        // Text whose first non-blank character is not [ or { is rejected without parsing;
        // malformed JSON is caught and also treated as absent.
        if (head.Length == 0 || (head[0] != '[' && head[0] != '{')) return null;
        try
        {
            return JsonSerializer.Deserialize(json, type);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
