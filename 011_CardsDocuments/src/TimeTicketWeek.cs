/*
 * Checks a time ticket's dates against its week-ending value, an int that ToDate turns into a date
 * and that must fall on a Saturday. CheckDate returns null when a date fits and a message for the
 * user otherwise. Validate applies it to the ticket and to each entry's own start, PendingErrors
 * runs Validate over unsaved repository tickets, and TrySetDateWorked assigns a date only when it
 * passes.
 */
using System.Globalization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static class TimeTicketWeek
{
    public static DateTime WeekEnding(DateTime date) => date.Date.NextSaturday();

    public static DateTime WeekStart(DateTime weekEnding) => WeekEnding(weekEnding).AddDays(-6);

    public static bool IsInWeek(DateTime date, DateTime weekEnding)
        => weekEnding.DayOfWeek == DayOfWeek.Saturday
           && WeekEnding(date) == weekEnding.Date;

    public static bool IsInWeek(DateTime date, int weekEndingDate)
        => TryWeekEnding(weekEndingDate, out var weekEnding) && IsInWeek(date, weekEnding);

    public static bool TryWeekEnding(int weekEndingDate, out DateTime weekEnding)
    {
        weekEnding = default;
        // Rejects zero, negatives and any number below 10000101 before ToDate is tried; an
        // out-of-range conversion also gives false, and a valid date that is not a Saturday gives
        // false with weekEnding still set.
        if (weekEndingDate < 10000101)
            return false;
        try
        {
            weekEnding = weekEndingDate.ToDate();
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
        return weekEnding.DayOfWeek == DayOfWeek.Saturday;
    }

    public static string OutsideWeekMessage(DateTime weekEnding)
        => $"Date must be in the week ending {weekEnding.ToString("M/d/yyyy", CultureInfo.InvariantCulture)}";

    public static string BadWeekEndingMessage(int weekEndingDate)
        => weekEndingDate > 0
            ? $"Week ending {weekEndingDate} is not a Saturday"
            : "This ticket has no week ending date";

    public static string CheckDate(DateTime? date, int weekEndingDate)
    {
        if (!TryWeekEnding(weekEndingDate, out var weekEnding))
            return BadWeekEndingMessage(weekEndingDate);
        // A bad week ending is reported first; after that, a null or default date counts as
        // outside the week.
        return date is not { } value || value == default || !IsInWeek(value, weekEnding)
            ? OutsideWeekMessage(weekEnding)
            : null;
    }

    public static string Validate(TimeTicket ticket)
    {
        ArgumentNullException.ThrowIfNull(ticket);
        if (CheckDate(ticket.TimeIn, ticket.WeekEndingDate) is { } weekError)
            return weekError;
        foreach (var entry in ticket.EmployeeTickets.ToList())
        {
            // Entries without their own start are skipped, and only the first failing entry's
            // message is returned.
            if (entry?.TimeIn is not { } start || start == default)
                continue;
            if (CheckDate(start, ticket.WeekEndingDate) is { } entryError)
                return entryError;
        }
        return null;
    }

    /// <summary>
    /// Pending tickets that fail validation. Deleted tickets and repeated
    /// ids are skipped.
    /// </summary>
    public static IReadOnlyList<(TimeTicket Ticket, string Error)> PendingErrors(IRepository repository)
    {
        ArgumentNullException.ThrowIfNull(repository);
        var deleted = repository.DeletedItems<TimeTicket>()
            .Select(t => t.Id)
            .ToHashSet(StringComparer.Ordinal);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var errors = new List<(TimeTicket, string)>();
        // New tickets come before changed ones, so when an id appears in both, the new copy is the
        // one validated; tickets without an id are never deduplicated.
        foreach (var ticket in repository.NewItems<TimeTicket>()
                     .Concat(repository.Items<TimeTicket>().Where(t => t.HasChanges())))
        {
            if (ticket is null || deleted.Contains(ticket.Id ?? string.Empty)
                || (!string.IsNullOrEmpty(ticket.Id) && !seen.Add(ticket.Id)))
                continue;
            if (Validate(ticket) is { } error)
                errors.Add((ticket, error));
        }
        return errors;
    }

    public static string Describe(TimeTicket ticket, string error)
        => string.IsNullOrWhiteSpace(ticket.Job)
            ? "Field ticket: " + error + "."
            : $"Field ticket {ticket.Job}: {error}.";

    /// <summary>Week containing now, else Monday-same-time in the week.</summary>
    public static DateTime DefaultDateWorked(DateTime weekEnding, DateTime now)
    {
        var end = WeekEnding(weekEnding);
        if (IsInWeek(now, end))
            return now;
        // Falls back to one day after WeekStart, at the time of day taken from now.
        return WeekStart(end).AddDays(1).Add(now.TimeOfDay);
    }

    public static bool TrySetDateWorked(TimeTicket ticket, DateTime? value, out string error)
    {
        ArgumentNullException.ThrowIfNull(ticket);
        if (CheckDate(value, ticket.WeekEndingDate) is { } message)
        {
            error = message;
            return false;
        }
        // CheckDate has already rejected null, so value holds a date here.
        ticket.TimeIn = value!.Value;
        error = null;
        return true;
    }
}
