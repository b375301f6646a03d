namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Static helper with no state; the declared list is never changed, a reordered copy is returned.
/// </summary>
public static class GridColumnOrder
{
    /// <summary>
    /// Reorders the declared columns to follow a previously saved arrangement. A declared
    /// column whose key is absent from <paramref name="keys"/> sorts behind every keyed
    /// column (LINQ's OrderBy is stable), so such columns keep their declared order.
    /// </summary>
    public static IReadOnlyList<T> Apply<T>(
        IReadOnlyList<T> declared,
        IReadOnlyList<string?> keys,
        Func<T, string?> key)
    {
        // Ordinal comparison: saved keys must match exactly, including case. Duplicate keys keep
        // their first rank, so "b,a,b" ranks b=0, a=1.
        var ranks = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var k in keys ?? [])
            if (!string.IsNullOrWhiteSpace(k)) ranks.TryAdd(k, ranks.Count);
        // OrderBy is a stable sort and keyless columns all share MaxValue, so an
        // unrecognised key keeps declared order rather than jumping ahead of known ones.
        return declared
            .OrderBy(column => key(column) is { } k && ranks.TryGetValue(k, out var rank) ? rank : int.MaxValue)
            .ToArray();
    }
}
