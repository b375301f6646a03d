using System.Globalization;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Formatting and validation conventions the grid fields share.
/// </summary>
public static class SylanexGridFormat
{
    /// <summary>Fixed-decimal format for currency, from <see cref="CultureInfo.CurrentCulture"/>.</summary>
    public const string MoneyFormat = "C2";

    /// <summary>Fixed-decimal format for footer totals.</summary>
    public const string FooterFormat = "N2";

    /// <summary>
    /// Output follows the current culture, so the currency symbol and separators change with the
    /// user's culture.
    /// </summary>
    public static string Money(decimal value) => value.ToString(MoneyFormat, CultureInfo.CurrentCulture);

    public static string Footer(decimal value) => value.ToString(FooterFormat, CultureInfo.CurrentCulture);

    /// <summary>The whole-number editor's range diagnostic.</summary>
    public const string WholeNumberRange = "Enter a whole number from -2,147,483,648 to 2,147,483,647.";

    /// <summary>
    /// A diagnostic for a whole-number cell's value, or null when it is fine:
    /// the value must have no fraction and fit in an <c>int</c>.
    /// </summary>
    public static string? WholeNumber(decimal value)
    {
        // Any fraction fails, for example 3.5 or -0.25; 4.00 passes since truncation leaves it
        // equal.
        if (value != decimal.Truncate(value))
        {
            return "Enter a whole number.";
        }

        // Range is checked after the fraction, so 2147483648.5 reports the fraction message, not
        // the range.
        return value is < int.MinValue or > int.MaxValue ? WholeNumberRange : null;
    }
}
