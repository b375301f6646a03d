/*
 * Builds the label strings shown for purchase orders and their line items, returning empty or bare
 * text for null input.
 */
namespace Cards.Documents;

public static class PurchaseOrderDisplay
{
    public static string ListLabel(purchaseorder? po)
    {
        if (po == null) return string.Empty;

        var prospect = po.prospect?.Name;
        return string.IsNullOrWhiteSpace(prospect)
            ? po.number.ToString()
            : $"{po.number} {prospect}";
    }

    public static string HeaderNumber(purchaseorder? po) =>
        po != null ? $"PO# {po.number}" : "PO#";

    /// <summary>
    /// Three lines of type, size and grade, heat number, then PO number, each ending in a newline.
    /// </summary>
    public static string LineInfo(poitem? item) =>
        item == null
            ? string.Empty
            : $"{item.type} {item.size} {item.grade}{Environment.NewLine}" +
              $"HT# {item.heatnumber}{Environment.NewLine}" +
              $"PO# {item.number}{Environment.NewLine}";
}
