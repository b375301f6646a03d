/*
 * Builds the text shown for a job billing: the trimmed Description, or the trimmed
 * DescriptionSummary when Description is blank. Summary keeps the first nonblank line that
 * contains a due-and-payable phrase, in any letter case, and otherwise the last line. CanExpand is
 * true only when that summary differs from the full text.
 */
using Cards.Documents;
using System;
using System.Linq;

namespace Dorririo.UI.ViewModels;

public static class BillingDescription
{
    private static readonly string[] DueAndPayable = { "due & payable", "due &amp; payable", "due and payable" };

    public static string Full(jobBilling billing)
    {
        ArgumentNullException.ThrowIfNull(billing);

        if (!string.IsNullOrWhiteSpace(billing.Description))
            return billing.Description.Trim();

        return (billing.DescriptionSummary ?? string.Empty).Trim();
    }

    public static string Summary(jobBilling billing) => Summary(Full(billing));

    public static string Summary(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;

        var lines = text
            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim())
            .Where(line => line.Length > 0)
            .ToList();

        if (lines.Count == 0) return string.Empty;

        // For example, the lines Labor, Total due and payable, Thanks give "Total due and
        // payable"; without the middle line they give "Thanks".
        return lines.FirstOrDefault(line => DueAndPayable.Any(marker =>
                 line.Contains(marker, StringComparison.OrdinalIgnoreCase)))
             ?? lines[^1];
    }

    public static bool CanExpand(jobBilling billing)
    {
        var full = Full(billing);
        return !string.Equals(full, Summary(full), StringComparison.Ordinal);
    }
}
