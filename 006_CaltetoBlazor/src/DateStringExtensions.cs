/*
 * Extension helpers for month boundaries, case-insensitive string filters and stepping back to a
 * Saturday; the filters treat a null filter as matching anything.
 */
using System;

namespace Calteto.Blazor;

public static class DateStringExtensions
{
    public static DateTime FirstOfTheMonth(this DateTime date)
    {
        return new DateTime(date.Year, date.Month, 1);
    }
    /// <summary>
    /// Like FirstOfTheMonth this drops the time of day; DaysInMonth supplies the last day, 29 for a
    /// leap-year February.
    /// </summary>
    public static DateTime LastOfTheMonth(this DateTime date)
    {
        int year = date.Year;
        int month = date.Month;
        return new DateTime(year, month, DateTime.DaysInMonth(year, month));
    }
    /// <summary>
    /// A null str fails every non-null filter: the empty case tests for null, and the lifted
    /// comparison on a null index yields false.
    /// </summary>
    public static bool NaturalContains(this string str, string filter)
    {
        return filter switch
        {
            null => true,
            "" => str is not null,
            _ => str?.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0,
        };
    }

    public static bool NaturalStartsWith(this string str, string filter)
    {
        return filter switch
        {
            null => true,
            "" => str is not null,
            _ => str?.IndexOf(filter, StringComparison.OrdinalIgnoreCase) == 0
        };
    }

    /// <summary>
    /// Steps back DayOfWeek+1 days and keeps the time: Sunday (0) goes back 1, Wednesday (3) back
    /// 4, and Saturday (6) back 7 to the prior week's Saturday.
    /// </summary>
    internal static DateTime PreviousSaturday(this DateTime date)
    {
        return date.AddDays(-((int)date.DayOfWeek + 1));
    }

    internal static DateTime PreviousSaturday()
    {
        return PreviousSaturday(DateTime.Now);
    }

    internal static DateTime? PreviousSaturday(this DateTime? date)
    {
        if (date == null)
            return null;
        return date.Value.PreviousSaturday();
    }

    internal static bool NotEmpty(this string str) => !str.IsEmpty();
    internal static bool IsEmpty(this string? str) => string.IsNullOrWhiteSpace(str);
}
