using Cards.Services;

namespace Cards.Documents;

/// <summary>
///     The drop-down feed for the purchase-order type, size and grade pickers:
///     non-blank choices containing the term, in size order, capped.
/// </summary>
public static class PurchaseOrderCatalog
{
    /// <summary>
    /// The same cap is used by every picker feed.
    /// </summary>
    public const int MaxChoices = 25;

    public static Task<IEnumerable<string>> FilterTypes(IMTypeMSizeCache cache, string? term)
    {
        ArgumentNullException.ThrowIfNull(cache);
        return FilterAsync(cache.GetMTypeAliases(), term);
    }

    /// <summary>
    ///     The type choices without the ancillary cost types.
    /// </summary>
    public static async Task<IEnumerable<string>> FilterMaterialTypes(IMTypeMSizeCache cache, string? term)
    {
        ArgumentNullException.ThrowIfNull(cache);
        // Awaits first because the ancillary-cost filter applies before the term and cap.
        return Filter((await cache.GetMTypeAliases()).Where(t => !PurchaseOrderTypeSizeRule.IsAncillaryCost(t)), term);
    }

    public static Task<IEnumerable<string>> FilterSizes(IMTypeMSizeCache cache, string? type, string? term)
    {
        ArgumentNullException.ThrowIfNull(cache);
        // No type selected gives an empty list rather than every size.
        return string.IsNullOrWhiteSpace(type)
            ? Task.FromResult(Enumerable.Empty<string>())
            : FilterAsync(cache.GetMSizeAliases(type), term);
    }

    public static Task<IEnumerable<string>> FilterGrades(
        IMTypeMSizeCache cache, string? type, string? size, string? term)
    {
        ArgumentNullException.ThrowIfNull(cache);
        return string.IsNullOrWhiteSpace(type)
            ? Task.FromResult(Enumerable.Empty<string>())
            : FilterAsync(cache.GetGrades(type, size ?? string.Empty), term);
    }

    /// <summary>
    ///     Cap applies to filtered AND unfiltered views — an open drop-down with
    ///     no term is the same picker, not a dump of the whole catalog.
    /// </summary>
    public static IEnumerable<string> Filter(
        IEnumerable<string> source, string? term)
    {
        // Blank entries are dropped before filtering so they never use up a slot.
        var choices = source.Where(s => !string.IsNullOrWhiteSpace(s));

        var trimmed = term?.Trim() ?? string.Empty;
        if (trimmed.Length > 0)
        {
            choices = choices.Where(s => s.Contains(trimmed, StringComparison.OrdinalIgnoreCase));
        }

        // Sorting happens before the cap, so the first 25 in size order are kept, not the first 25
        // from the source.
        return choices
            .OrderBy(s => s, MaterialSizeComparer.Instance)
            .Take(MaxChoices);
    }

    private static async Task<IEnumerable<string>> FilterAsync(
        Task<IEnumerable<string>> source, string? term) =>
        Filter(await source, term);
}
