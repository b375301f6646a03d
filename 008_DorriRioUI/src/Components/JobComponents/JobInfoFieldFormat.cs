using System.ComponentModel;
using System.Globalization;
using Cards.Documents;

namespace Dorririo.UI.Components.JobComponents;

/// <summary>
/// Pure formatting and parsing helpers for the editable Job Info section. Kept as a static
/// utility (no Blazor or DI dependency) so the contract can be unit tested in isolation.
/// </summary>
public static class JobInfoFieldFormat
{
    /// <summary>
    /// Formats a decimal as a currency string using the current culture. Empty when zero.
    /// </summary>
    public static string FormatCurrency(decimal value)
        => value == 0m ? string.Empty : value.ToString("C", CultureInfo.CurrentCulture);

    /// <summary>
    /// Parses a currency-formatted string back to a decimal. Falls back to zero on failure.
    /// </summary>
    public static decimal ParseCurrency(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0m;
        }

        // NumberStyles.Any accepts the currency symbol, group separators and parentheses that "C"
        // formatting produces. Unparseable text returns zero, the same as empty input.
        return decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out var parsed)
            ? parsed
            : 0m;
    }

    /// <summary>
    /// Formats a percentage-style decimal (0.10 = 10%) with the pattern "0.0####%" in the current culture.
    /// </summary>
    public static string FormatPercent(decimal value)
        => string.Format(CultureInfo.CurrentCulture, "{0:0.0####%}", value);

    /// <summary>
    /// Parses a percent string (with or without the % sign) to the 0.10 = 10% fraction form.
    /// </summary>
    public static decimal ParsePercent(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0m;
        }

        var trimmed = text.Trim();
        var idx = trimmed.IndexOf('%');
        if (idx >= 0)
        {
            // Everything from the first % onward is dropped, so "12.5%" parses as 12.5 and returns
            // 0.125.
            trimmed = trimmed[..idx];
        }

        return decimal.TryParse(trimmed, NumberStyles.Any, CultureInfo.CurrentCulture, out var parsed)
            ? parsed / 100m
            : 0m;
    }

    /// <summary>
    /// Formats a <see cref="JobStatus"/> flag value as its descriptions joined with commas. Returns an empty string when null.
    /// </summary>
    public static string FormatStatus(JobStatus? status)
    {
        if (!status.HasValue)
        {
            return string.Empty;
        }

        var value = status.Value;
        var parts = new List<string>();
        foreach (JobStatus flag in Enum.GetValues<JobStatus>())
        {
            // Zero-valued members must be skipped because HasFlag with zero is always true, so
            // they would appear in every list.
            if (Convert.ToInt32(flag) == 0)
            {
                continue;
            }

            if (value.HasFlag(flag))
            {
                parts.Add(Description(flag));
            }
        }

        // Falls back to the enum's own text when no nonzero member matches, such as a zero value
        // or bits that no single member covers.
        return parts.Count > 0 ? string.Join(", ", parts) : value.ToString();
    }

    /// <summary>
    /// Formats a date for the Job Info History row inputs.
    /// </summary>
    public static string FormatHistoryDate(DateTime date)
        => date.ToString("M/d/yyyy h:mm tt", CultureInfo.InvariantCulture);

    /// <summary>
    /// Parses a date string back to a DateTime. Returns false on failure.
    /// </summary>
    public static bool TryParseHistoryDate(string? text, out DateTime date)
        => DateTime.TryParseExact(text, "M/d/yyyy h:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date)
           || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date);

    private static string Description(JobStatus flag)
    {
        // The lookup uses the member name, so a value with no name of its own finds no member and
        // falls back to its ToString text.
        var info = typeof(JobStatus).GetMember(flag.ToString()).FirstOrDefault();
        var attr = info?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
        // An empty or missing Description falls back to the member name, so the list never holds a
        // blank entry.
        return !string.IsNullOrEmpty(attr?.Description) ? attr.Description : flag.ToString();
    }
}
