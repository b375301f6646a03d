/*
 * Defines the recap period choices, their display labels, and how each period maps to an inclusive
 * calendar date range measured from a given day. Range works only on whole dates, so callers get
 * midnight-based first and last days.
 */
namespace Dorririo.UI.Bids.Recap;

public enum BidRecapPeriod
{
    ThisMonth,
    LastMonth,
    ThisQuarter,
    LastQuarter,
    ThisYear,
    LastYear,
    Last12Months,
    Custom
}

public static class BidRecapPeriods
{
    /// <summary>
    /// Listed in declaration order, so ThisMonth comes first and Custom last.
    /// </summary>
    public static IReadOnlyList<BidRecapPeriod> All { get; } = Enum.GetValues<BidRecapPeriod>();

    public static string Label(this BidRecapPeriod period) => period switch
    {
        BidRecapPeriod.ThisMonth => "This Month",
        BidRecapPeriod.LastMonth => "Last Month",
        BidRecapPeriod.ThisQuarter => "This Quarter",
        BidRecapPeriod.LastQuarter => "Last Quarter",
        BidRecapPeriod.ThisYear => "This Year",
        BidRecapPeriod.LastYear => "Last Year",
        BidRecapPeriod.Last12Months => "Last 12 Months",
        _ => "Custom"
    };

    /// <summary>
    /// The time of day on today is dropped. The quarter start is derived from the month: in May,
    /// ((5-1)/3)*3+1 = 4, so the current quarter runs April 1 through June 30.
    /// </summary>
    public static (DateTime From, DateTime To) Range(BidRecapPeriod period, DateTime today)
    {
        var date = today.Date;
        var monthStart = new DateTime(date.Year, date.Month, 1);
        var quarterMonth = ((date.Month - 1) / 3) * 3 + 1;
        var quarterStart = new DateTime(date.Year, quarterMonth, 1);

        // Each end date is the next period's first day minus one. ThisQuarter and Custom both fall
        // to the default arm and return the current quarter. Last12Months spans the current month
        // plus the eleven before it.
        return period switch
        {
            BidRecapPeriod.ThisMonth => (monthStart, monthStart.AddMonths(1).AddDays(-1)),
            BidRecapPeriod.LastMonth => (monthStart.AddMonths(-1), monthStart.AddDays(-1)),
            BidRecapPeriod.LastQuarter => (quarterStart.AddMonths(-3), quarterStart.AddDays(-1)),
            BidRecapPeriod.ThisYear => (YearStart(date), YearStart(date).AddYears(1).AddDays(-1)),
            BidRecapPeriod.LastYear => (YearStart(date).AddYears(-1), YearStart(date).AddDays(-1)),
            BidRecapPeriod.Last12Months => (monthStart.AddMonths(-11), monthStart.AddMonths(1).AddDays(-1)),
            _ => (quarterStart, quarterStart.AddMonths(3).AddDays(-1))
        };
    }

    private static DateTime YearStart(DateTime date) => new(date.Year, 1, 1);
}
