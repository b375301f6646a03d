namespace Dorririo.ViewModels.Jobs;

/// <summary>
/// Presentation-only helpers for <c>job.billingDescription</c> rendering (collapsed vs expanded).
/// Does not mutate document state.
/// </summary>
public static class BillingDescriptionDisplay
{
    private const string DuePayablePrefix = "Due & Payable";

    /// <summary>
    /// Returns the line shown in the collapsed job listing. Prefers a line beginning with
    /// <c>Due &amp; Payable</c>; otherwise uses the last non-noise line; empty when nothing usable.
    /// </summary>
    public static string CollapsedLine(string? description)
    {
        string? lastMeaningful = null;
        foreach (var line in MeaningfulLines(description))
        {
            // The first Due & Payable line wins even when later lines follow, case ignored;
            // otherwise the last kept line is used.
            if (line.StartsWith(DuePayablePrefix, StringComparison.OrdinalIgnoreCase))
                return line;
            lastMeaningful = line;
        }

        return lastMeaningful ?? string.Empty;
    }

    /// <summary>
    /// True when expanding the description would reveal text not already shown in the collapsed line
    /// (or when the stored text differs from that line).
    /// </summary>
    public static bool CanExpand(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
            return false;

        var collapsed = CollapsedLine(description);
        if (collapsed.Length == 0)
            return false;

        // Compared with the trimmed whole text, so a single-line description with only surrounding
        // whitespace does not count as expandable.
        return !string.Equals(collapsed, description.Trim(), StringComparison.Ordinal);
    }

    private static IEnumerable<string> MeaningfulLines(string? description)
    {
        if (string.IsNullOrEmpty(description))
            yield break;

        // All three line-ending styles split, so mixed endings never leave a stray carriage return
        // inside a line.
        foreach (var raw in description.Split(["\r\n", "\n", "\r"], StringSplitOptions.None))
        {
            var line = raw.Trim();
            // Lines made only of dots, such as "..." or ".", count as noise; the line itself keeps
            // any dots it has.
            if (line.Trim('.').Length == 0)
                continue;

            yield return line;
        }
    }
}
