/*
 * Builds the timecards to import for one week from field time tickets. Build keeps one copy of
 * each ticket id, orders tickets by start time and job, and matches each employee entry through
 * TimeTicketEmployeeMatcher: by id when the entry has one, otherwise by a name held by exactly one
 * active employee. Entries outside the week, for employees not passed in, or refused by
 * CanCreateTimecard are skipped. Entries that an existing card in TicketCardPool already covers
 * are counted, and the rest produce new cards.
 */
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public sealed class TimeTicketImportResult
{
    /// <summary>
    /// Counts tickets that produced at least one new card, not entries.
    /// </summary>
    public int Tickets { get; set; }
    public int AlreadyImported { get; set; }
    public List<timecard> Cards { get; } = [];
    public List<string> Unlinked { get; } = [];
}

public sealed class TimeTicketEmployeeMatcher
{
    readonly Dictionary<string, IEmployee> _byId;
    readonly Dictionary<string, List<IEmployee>> _activeByName;

    public TimeTicketEmployeeMatcher(IEnumerable<IEmployee> employees)
    {
        // Drops null employees and those without an id, and keeps only the first employee for each
        // id compared case-insensitively.
        var list = employees.Where(e => e != null && e.Id.NotEmpty())
            .GroupBy(e => e.Id, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();
        _byId = list.ToDictionary(e => e.Id, StringComparer.OrdinalIgnoreCase);
        _activeByName = list.Where(e => e.IsActive)
            .GroupBy(e => NameKey(e.Name))
            .Where(g => g.Key.Length > 0)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    public IEmployee Match(TimeTicketEnrty entry)
    {
        // An entry with an id never falls back to its name, and an id that matches nobody returns
        // null.
        if (entry.EmployeeId.NotEmpty())
            return _byId.TryGetValue(entry.EmployeeId, out var byId) ? byId : null;

        var key = NameKey(entry.Name);
        // A name shared by two or more active employees is ambiguous and returns null.
        return key.Length > 0 && _activeByName.TryGetValue(key, out var byName) && byName.Count == 1
            ? byName[0]
            : null;
    }

    public static string NameKey(string name)
    {
        // Splitting on a null separator breaks on any whitespace, so "  a   b " becomes "A B".
        return string.Join(' ', (name ?? string.Empty).Split(
            (char[])null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();
    }
}

public static class TimeTicketClock
{
    public const string LegacyZoneId = "America/Denver";

    public static DateTime Plain(DateTime value)
    {
        // default(DateTime) passes through; Utc and Local values are converted into
        // WallClockDate.LegacyZone and returned with Kind Unspecified, and Unspecified values are
        // returned unchanged.
        if (value == default) return value;
        return value.Kind switch
        {
            DateTimeKind.Utc => DateTime.SpecifyKind(
                TimeZoneInfo.ConvertTimeFromUtc(value, WallClockDate.LegacyZone),
                DateTimeKind.Unspecified),
            DateTimeKind.Local => DateTime.SpecifyKind(
                TimeZoneInfo.ConvertTime(value, WallClockDate.LegacyZone),
                DateTimeKind.Unspecified),
            _ => value
        };
    }

    public static DateTime WorkedAt(TimeTicket ticket, TimeTicketEnrty entry)
        => entry.TimeIn ?? ticket.TimeIn;
}

public static class TimeTicketImport
{
    public static TimeCardImportWeek Week(DateTime weekEnding)
    {
        var end = weekEnding.Date.NextSaturday().Date;
        return new(end.AddDays(-6), end, end);
    }

    public static IReadOnlyList<int> WeekEndingsToQuery(DateTime weekEnding)
    {
        var end = Week(weekEnding).WeekEndingSaturday;
        // Returns the previous, current and following week endings, so tickets filed under a
        // neighbouring week can also be fetched and then kept or dropped by InWeek on their worked
        // time.
        return [end.AddDays(-7).ToLong(), end.ToLong(), end.AddDays(7).ToLong()];
    }

    public static DateTime WorkedAt(TimeTicket ticket, TimeTicketEnrty entry)
        => TimeTicketClock.WorkedAt(ticket, entry);

    public static bool InWeek(TimeTicket ticket, TimeTicketEnrty entry, TimeCardImportWeek week)
        => (entry.TimeIn ?? ticket.TimeIn) == default
            ? ticket.WeekEndingDate == week.WeekEndingLong
            : week.IncludesDate(WorkedAt(ticket, entry));

    public static TimeTicketImportResult Build(
        ILocator loc,
        string companyId,
        DateTime weekEnding,
        IEnumerable<TimeTicket> tickets,
        IEnumerable<IEmployee> employees,
        IEnumerable<timecard> existingCards,
        IEnumerable<IEmployee> nameCandidates = null)
    {
        var week = Week(weekEnding);
        var result = new TimeTicketImportResult();
        var list = employees.Where(e => e != null && e.Id.NotEmpty()).ToList();
        var activeIds = new HashSet<string>(list.Select(e => e.Id), StringComparer.OrdinalIgnoreCase);
        // An employee found only among nameCandidates still fails the activeIds check below and
        // gets no card.
        var matcher = new TimeTicketEmployeeMatcher(nameCandidates == null ? list : list.Concat(nameCandidates));
        // Tickets that share an id keep only their first copy, while every ticket with a null or
        // empty id is kept.
        var lists = tickets.Where(t => t != null)
            .GroupBy(t => t.Id ?? string.Empty)
            .SelectMany(g => g.Key.Length == 0 ? g : g.Take(1))
            .OrderBy(t => t.TimeIn).ThenBy(t => t.Job, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var pool = new TicketCardPool(existingCards, lists, matcher);
        foreach (var ticket in lists)
        {
            var imported = false;
            foreach (var t in ticket.EmployeeTickets.ToList())
            {
                var employee = matcher.Match(t);
                if (employee == null)
                {
                    // Only in-week entries without an id are reported, and an entry whose id
                    // matches nobody is skipped silently.
                    if (t.EmployeeId.IsEmpty() && InWeek(ticket, t, week))
                        result.Unlinked.Add(t.Name.NotEmpty() ? t.Name.Trim() : "(no name)");
                    continue;
                }
                if (!activeIds.Contains(employee.Id) || !InWeek(ticket, t, week) || !TimeCardAutoImport.CanCreateTimecard(employee, loc))
                    continue;

                var workedAt = WorkedAt(ticket, t);
                // Example: ShowUp 2 with entry Hours null and ticket Hours 0 is strict; non-zero
                // hours or a ShowUp of 0 makes it non-strict.
                var strictMatch = ticket.ShowUp > 0.0m
                    && (t.Hours ?? ticket.Hours) == 0.0m;

                // A non-null claim means an existing card covers the entry, so it is counted and
                // no card is made; after a non-strict hit, a strict claim is also made and its
                // result ignored.
                if (pool.Claim(employee.Id, ticket, t, strictMatch) != null)
                {
                    if (!strictMatch) pool.Claim(employee.Id, ticket, t, true);
                    result.AlreadyImported++;
                    continue;
                }
                var any = strictMatch || pool.Claim(employee.Id, ticket, t, true) == null;
                var cards = TimeCardAutoImport.TicketCards(loc, companyId, week.WeekEndingSaturday,
                    ticket, t, employee, workedAt, false, any);
                result.Cards.AddRange(cards);
                imported = true;
            }
            if (imported) result.Tickets++;
        }
        return result;
    }
}
