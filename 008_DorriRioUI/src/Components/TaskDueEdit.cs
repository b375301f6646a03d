/*
 * Splits a nullable due DateTime into separately edited date and time parts, recombines them and
 * formats each part; a time shows only when TaskDueTime.HasTime accepts the value and flag.
 */
using System;
using System.Globalization;
using Dorririo.UI.Tasks;

namespace Dorririo.UI.Components;

public static class TaskDueEdit
{
    public static DateTime? WithDate(DateTime? current, DateTime? date)
    {
        if (date is null)
            return null;

        // Keeps the existing time of day, so a current value at 09:30 given a new date yields that
        // date at 09:30, and no current value yields midnight.
        var time = current?.TimeOfDay ?? TimeSpan.Zero;
        return date.Value.Date.Add(time);
    }

    public static DateTime? WithTime(DateTime? current, TimeSpan? time)
    {
        if (current is null && time is null)
            return null;

        // A time with no date falls back to today, and a null time resets to midnight.
        var date = (current ?? DateTime.Today).Date;
        return date.Add(time ?? TimeSpan.Zero);
    }

    public static TimeSpan? TimeOf(DateTime? current, bool dueTimeSet)
    {
        return TaskDueTime.HasTime(current, dueTimeSet) ? current!.Value.TimeOfDay : null;
    }

    public static string DateText(DateTime? value)
    {
        return value is null ? string.Empty : value.Value.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
    }

    public static string TimeText(DateTime? value, bool dueTimeSet)
    {
        return TaskDueTime.HasTime(value, dueTimeSet)
            ? value!.Value.ToString("h:mm tt", CultureInfo.InvariantCulture)
            : string.Empty;
    }

    public static string CompletedText(DateTime? value)
    {
        // Unlike the other formats here, "g" follows the current culture.
        return value?.ToString("g") ?? string.Empty;
    }
}
