/*
 * Small DateTime and TimeSpan helpers. FirstDayOfWeek steps back by the numeric DayOfWeek and
 * lands on Sunday, since Sunday is 0. The decimal overloads convert through double.
 */
using System;

namespace Cards.Documents.Tools;

public static class DateExtensions
{
    public static DateTime FirstDayOfWeek(this DateTime date)
    {
        return date.AddDays(-((int)date.DayOfWeek));
    }

    public static DateTime? FirstDayOfWeek(this DateTime? date)
    {
        if (date is null) return null;
        return ((DateTime)date!).FirstDayOfWeek();
    }

    public static DateTime AddHours(this DateTime date, decimal hours)
    {
        return date.AddHours((double)hours);
    }

	public static DateTime AddMinutes(this DateTime date, decimal minutes)
	{
		return date.AddMinutes((double)minutes);
	}

    public static decimal TotalHours(this TimeSpan date)
    {
        return (decimal)date.TotalHours;
    }
}
