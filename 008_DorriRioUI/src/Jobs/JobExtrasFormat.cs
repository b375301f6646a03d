/*
 * Formats job extra values for display: money through the grid formatter, fractions as one-decimal
 * percentages, and dates as month/day/year.
 */
using System;
using System.Globalization;
using Dorririo.UI.Components.Grid;

namespace Dorririo.UI.Jobs;

public static class JobExtrasFormat
{
    public static string Money( decimal value ) => SylanexGridFormat.Money( value );
    public static string Footer( decimal value ) => SylanexGridFormat.Footer( value );
    public static string Percent( decimal fraction )
    {
        // Example: 0.125 becomes 12.5 and is shown as "12.5%".
        decimal display = fraction * 100m;
        return display.ToString( "0.0", CultureInfo.InvariantCulture ) + "%";
    }

    public static decimal PercentToFraction( decimal displayPercent )
    {
        // Example: 150 becomes 1.5 and is clamped to 1; negative input gives 0.
        return Math.Clamp( displayPercent / 100m, 0m, 1m );
    }
    /// <summary>
    /// An unset DateTime shows as an empty string.
    /// </summary>
    public static string Date( DateTime value ) => value == default ? string.Empty : value.ToString( "M/d/yyyy", CultureInfo.InvariantCulture );
    public static bool FobIsEmpty( decimal value ) => value == 0m;
}
