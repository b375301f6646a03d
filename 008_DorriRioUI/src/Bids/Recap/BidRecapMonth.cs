using System.Globalization;

namespace Dorririo.UI.Bids.Recap;

/// <summary>
/// A calendar month - the grain both the selection screen and a trend walk in.
/// </summary>
public readonly record struct BidRecapMonth(int Year, int Month) : IComparable<BidRecapMonth>
{
    /// <summary>
    /// The month a date falls in.
    /// </summary>
    public static BidRecapMonth Of(DateTime date) => new(date.Year, date.Month);

    /// <summary>
    /// The first day of the month.
    /// </summary>
    public DateTime FirstDay => new(Year, Month, 1);

    /// <summary>
    /// The last day of the month - the inclusive end of its range.
    /// </summary>
    public DateTime LastDay => new(Year, Month, DateTime.DaysInMonth(Year, Month));

    /// <summary>
    /// The month after this one - stepping a trend month by month.
    /// </summary>
    public BidRecapMonth Next() => Month == 12 ? new BidRecapMonth(Year + 1, 1) : new BidRecapMonth(Year, Month + 1);

    /// <summary>
    /// Whether a date falls in this month.
    /// </summary>
    public bool Contains(DateTime date) => date.Year == Year && date.Month == Month;

    /// <summary>
    /// The month compact, for the chart's category axis.
    /// </summary>
    public string ShortLabel => FirstDay.ToString("MMM yy", CultureInfo.InvariantCulture);

    /// <summary>
    /// The month spelled out, as report copy.
    /// </summary>
    public string LongLabel => FirstDay.ToString("MMMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// Orders months by their count since year zero, so December of one year sorts before January
    /// of the next: 2024-12 gives 24300 and 2025-01 gives 24301. Comparing Month alone would put
    /// that January first.
    /// </summary>
    public int CompareTo(BidRecapMonth other) => (Year * 12 + Month).CompareTo(other.Year * 12 + other.Month);
}
