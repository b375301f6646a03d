namespace Cards.Documents;

/// <summary>
///     Search match for an order screen filter.
///     <list type="bullet">
///         <item>A numeric term matches the order number exactly — 1 is not 10.</item>
///         <item>Anything else is a case-insensitive substring of one of the
///               order's <see cref="orderbase.SearchWords" /> words.</item>
///     </list>
/// </summary>
public static class OrderFilter
{
    public static bool Matches(IOrderBase? order, string? filter)
    {
        if (order == null) return false;
        if (string.IsNullOrWhiteSpace(filter)) return true;

        var term = filter.Trim();

        // Any term that parses as a long is treated only as an order number, never as a word
        // search.
        if (long.TryParse(term, out var number)) return order.number == number;

        // Orders that are not orderbase instances never match a non-numeric term.
        return order is orderbase backed && backed.SearchWords is { } words &&
               words.Any(w => w != null && w.Contains(term, StringComparison.OrdinalIgnoreCase));
    }
}
