/*
 * Sums prices and price differences over change orders, with a null sequence counting as zero. It
 * also builds attachment labels and currency text for display.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cards.Documents;

namespace Dorririo.UI.Jobs;

/// <summary>Totals for job contracts.</summary>
public static class JobContractsTotals
{
    public static decimal Amount(IEnumerable<IJobChangeOrder>? contracts)
        => contracts is null ? 0m : contracts.Sum(c => c.Price);

    public static decimal Difference(IEnumerable<IJobChangeOrder>? contracts)
        => contracts is null ? 0m : contracts.Sum(c => c.JobPricesDifference);

    /// <summary>
    /// A contract whose Attachments is null counts as zero attachments.
    /// </summary>
    public static int AttachmentCount(IJobChangeOrder contract)
        => contract.Attachments?.Count ?? 0;

    /// <summary>
    /// Example: 0 gives the add prompt, 1 the singular label, and 5 gives "5 attachments".
    /// </summary>
    public static string AttachLabel(int count)
        => count switch
        {
            0 => "Add attachment",
            1 => "1 attachment",
            _ => $"{count} attachments",
        };
}

/// <summary>Formatting helpers for job contract amounts.</summary>
public static class JobContractsFormat
{
    /// <summary>
    /// Formats with the current culture's currency symbol and two decimals.
    /// </summary>
    public static string Summary(decimal value) => value.ToString("C2", CultureInfo.CurrentCulture);
}
