/*
 * Turns a named reporting period into a DateRange of type RANGE, relative to an as-of moment that
 * defaults to the current local time. Ranges are built from calendar dates with the time of day
 * stripped. Week, quarter and year ranges end at midnight on the first day of the following
 * period. To-date variants end at midnight after the as-of day. Week ranges start on the day after
 * the date PreviousSaturday returns.
 */
using System;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static class DataRangeExtensions
{
    public static DateRange GetRange(this DataRange range)
    {
        return range.GetRange(DateTime.Now);
    }

    public static DateRange GetRange(this DataRange range, DateTime asOf)
    {
        // Values without an arm of their own fall back to this week.
        return range switch
        {
            DataRange.ThisWeek => GetThisWeek(asOf),
            DataRange.ThisWeekToDate => GetThisWeekToDate(asOf),
            DataRange.LastWeek => GetLastWeek(asOf),
			DataRange.ThisMonth => GetThisMonth(asOf),
			DataRange.ThisMonthToDate => GetThisMonthToDate(asOf),
			DataRange.LastMonth => GetLastMonth(asOf),
			DataRange.ThisQuarter => GetThisQuarter(asOf),
			DataRange.ThisQuarterToDate => GetThisQuarterToDate(asOf),
			DataRange.LastQuarter => GetLastQuarter(asOf),
            DataRange.ThisYear => GetThisYear(asOf),
            DataRange.ThisYearToDate => GetThisYearToDate(asOf),
            DataRange.LastYear => GetLastYear(asOf),
            _ => GetThisWeek(asOf),
        };
    }

    static DateRange GetLastYear(DateTime asOf)
    {
        // Stepping back a year first means any as-of moment yields 1 Jan to 1 Jan of the previous
        // calendar year.
        var ld = asOf.AddYears(-1);
        return new DateRange() { Type = DateRangeType.RANGE, Start = new DateTime(ld.Year, 1, 1), End = new DateTime(ld.Year + 1, 1, 1) };
    }

    static DateRange GetThisYear(DateTime asOf)
    {
        return new DateRange() { Type = DateRangeType.RANGE, Start = new DateTime(asOf.Year, 1, 1), End = new DateTime(asOf.Year + 1, 1, 1) };
    }

    static DateRange GetThisYearToDate(DateTime asOf)
    {
        // End is midnight after the as-of day, so the whole as-of day is included whatever the
        // time of asOf.
        return new DateRange() { Type = DateRangeType.RANGE, Start = new DateTime(asOf.Year, 1, 1), End = asOf.AddDays(1).Date };
    }

    private static DateRange GetLastQuarter(DateTime asOf)
    {
        // Stepping back three months before taking the quarter makes January to March yield the
        // fourth quarter of the previous year; e.g. asOf in February gives 1 Oct to 1 Jan.
        var ld = asOf.Date.AddMonths(-3);
        var quarter = GetQuarter(ld);
        return GetQuarterRange(quarter, ld.Year);
    }

	private static DateRange GetThisQuarter(DateTime asOf)
	{
		var d = asOf.Date;
		var quarter = GetQuarter(d);
		return GetQuarterRange(quarter, d.Year);
	}

    private static DateRange GetThisQuarterToDate(DateTime asOf)
    {
        var d = asOf.Date;
        var quarter = GetQuarter(d);
        var range = GetQuarterRange(quarter, d.Year);
        // Only End is cut back, to midnight after the as-of day; Start stays on the quarter's
        // first day.
        range.End = d.AddDays(1).Date;
        return range;
    }

    /// <summary>
    /// Months 1-3 give 1, 4-6 give 2, 7-9 give 3 and 10-12 give 4; e.g. May gives 2.
    /// </summary>
    public static int GetQuarter(DateTime now)
    {
        return now.Month switch
        {
            1 or 2 or 3 => 1,
            4 or 5 or 6 => 2,
            7 or 8 or 9 => 3,
            10 or 11 or 12 => 4,
            _ => 1,
        };
    }

    /// <summary>
    /// End is the first day of the next quarter, so quarter 4 ends on 1 Jan of year + 1. Any number
    /// other than 2, 3 or 4 yields quarter 1.
    /// </summary>
    static DateRange GetQuarterRange(int quarter, int year)
    {
        return quarter switch
        {
            2 => new DateRange() { Type = DateRangeType.RANGE, Start = new DateTime(year, 4, 1), End = new DateTime(year, 7, 1) },
            3 => new DateRange() { Type = DateRangeType.RANGE, Start = new DateTime(year, 7, 1), End = new DateTime(year, 10, 1) },
            4 => new DateRange() { Type = DateRangeType.RANGE, Start = new DateTime(year, 10, 1), End = new DateTime(year + 1, 1, 1) },
            _ => new DateRange() { Type = DateRangeType.RANGE, Start = new DateTime(year, 1, 1), End = new DateTime(year, 4, 1) },
        };
    }

    private static DateRange GetLastMonth(DateTime asOf)
    {
        // Going back one month rolls January into December of the previous year. End is midnight
        // of that month's last day from DaysInMonth; e.g. a leap-year February gives 1 Feb to 29
        // Feb.
        var ld = asOf.Date.AddMonths(-1);
        var start = new DateTime(ld.Year, ld.Month, 1);
        var end = new DateTime(ld.Year, ld.Month, DateTime.DaysInMonth(ld.Year, ld.Month));
        return new DateRange() { Type = DateRangeType.RANGE, Start = start, End = end };
    }

    static DateRange GetThisMonth(DateTime asOf)
    {
        var d = asOf.Date;
        var start = new DateTime(d.Year, d.Month, 1);
        // End is midnight of the month's last day from DaysInMonth; e.g. April gives 1 Apr to 30
        // Apr.
        var end = new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month));
        return new DateRange() { Type = DateRangeType.RANGE, Start = start, End = end };
    }

    private static DateRange GetThisMonthToDate(DateTime asOf)
    {
        var d = asOf.Date;
        var start = new DateTime(d.Year, d.Month, 1);
        var end = d.AddDays(1);
        return new DateRange() { Type = DateRangeType.RANGE, Start = start, End = end };
    }

    static DateRange GetLastWeek(DateTime asOf)
    {
        DateTime start;
        DateTime lastday;

        // The day after the current week's anchor Saturday becomes the exclusive End of last week.
        var date = asOf.Date.PreviousSaturday();
        date = date.AddDays(1);
        lastday = date.Date;

        // Stepping one day back from that boundary puts the date inside last week, so this lookup
        // finds the Saturday before last week's start.
        date = lastday.AddDays(-1).PreviousSaturday();
        date = date.AddDays(1);
        start = date.Date;

        return new DateRange() { Type = DateRangeType.RANGE, Start = start, End = lastday };
    }

    static DateRange GetThisWeek(DateTime asOf)
    {
        var d = asOf.Date;
        DateTime start;
        DateTime end;
        var date = d.PreviousSaturday();
        date = date.AddDays(1);
        start = date.Date;

        // End is the day after the date NextSaturday returns.
        date = d.NextSaturday();
        date = date.AddDays(1);
        
        end = date.Date;
        return new DateRange() { Type = DateRangeType.RANGE, Start = start, End = end };
    }

    static DateRange GetThisWeekToDate(DateTime asOf)
    {
        var d = asOf.Date;
        DateTime start;
        DateTime end;

        var date = d.PreviousSaturday();
        date = date.AddDays(1);
        start = date.Date;

        // d is already a bare date, so End is midnight after the as-of day.
        date = d.AddDays(1);
        end = date.Date;
        return new DateRange() { Type = DateRangeType.RANGE, Start = start, End = end };
    }
}
