using System;
using Cards.Documents;

namespace Dorririo.UI.Components;

/// <summary>
/// Applies purchase-order line text edits by column name, so every text column
/// routes through one name → setter table.
/// </summary>
public static class PoLineColumn
{
    /// <summary>Applies a column edit to the line in place. Unknown columns are a bug, not a no-op.</summary>
    public static void Apply(poitem item, string column, string? value)
    {
        // Null values are written as empty strings, so a cleared cell never leaves a null text
        // field on the line.
        ArgumentNullException.ThrowIfNull(item);
        switch (column)
        {
            case "size":
                item.size = value ?? string.Empty;
                break;
            case "grade":
                item.grade = value ?? string.Empty;
                break;
            case "description":
                item.description = value ?? string.Empty;
                break;
            default:
                // Throwing rather than ignoring means a mistyped column name fails loudly instead
                // of silently dropping an edit; names are case-sensitive.
                throw new ArgumentOutOfRangeException(
                    nameof(column), column, "Size, grade, and description are the purchase-order text columns.");
        }
    }
}
