namespace Cards.Documents;

/// <summary>Shared rules for PO item type vs size (authoring and server).</summary>
public static class PurchaseOrderTypeSizeRule
{
    public const string Message =
        "Type requires a valid Size for that Type unless it is an Ancillary cost. Only Size can be entered without Type and Grade.";

    /// <summary>
    /// The trimmed type is compared to AncillaryFields.Names, ignoring case.
    /// </summary>
    public static bool IsAncillaryCost(string? type)
    {
        if (string.IsNullOrWhiteSpace(type))
            return false;
        var trimmed = type.Trim();
        foreach (var name in AncillaryFields.Names)
        {
            if (string.Equals(name, trimmed, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// A blank type never requires a size, which lets Size be entered alone. Ancillary types are
    /// also exempt.
    /// </summary>
    public static bool RequiresValidSize(string? type)
    {
        return !string.IsNullOrWhiteSpace(type) && !IsAncillaryCost(type);
    }

    /// <summary>
    /// Returns an empty list when type/size are valid; otherwise same messages on Type and Size (for service errors).
    /// </summary>
    public static IReadOnlyList<(string, string)> Errors(string? type, bool sizeMatchesType)
    {
        // On failure, both the "type" and "size" keys get the same message so each field shows it.
        if (!RequiresValidSize(type) || sizeMatchesType)
            return Array.Empty<(string, string)>();
        return [("type", Message), ("size", Message)];
    }
}
