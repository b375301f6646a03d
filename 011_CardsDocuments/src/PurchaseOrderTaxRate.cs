/*
 * Converts tax rates between stored fractions and percent points for display and entry.
 */
using System.Globalization;

namespace Cards.Documents;

public static class PurchaseOrderTaxRate
{
    public static decimal ToPercentPoints(decimal? fraction)
    {
        return (fraction ?? 0) * 100M;
    }

    public static decimal? FromPercentPoints(decimal? percentPoints)
    {
        if (percentPoints is null)
            return null;
        return percentPoints.Value / 100M;
    }

    public static decimal Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return 0M;
        var trimmed = text.Trim();
        // Text from the percent sign on is dropped, so "8.25%" and "8.25" both give 0.0825; blank
        // or unparsable text gives zero.
        var pct = trimmed.IndexOf('%');
        if (pct >= 0)
            trimmed = trimmed[..pct];
        if (!decimal.TryParse(trimmed, NumberStyles.Any, CultureInfo.CurrentCulture, out var n))
            return 0M;
        return n / 100M;
    }
}
