using System.Collections.Generic;
using Cards.Documents.Extensions;
using Calteto.Repository;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;
using Calteto.Tools;
using Cards.Services;

namespace Cards.Documents
{
    /// <summary>
    /// One calendar week window for matching payable timecards.
    /// </summary>
    public readonly record struct TimeCardImportWeek(
        DateTime WeekStartSunday,
        DateTime ThroughDate,
        DateTime WeekEndingSaturday)
    {
        /// <summary>
        /// Week-ending Saturday as an integer, used as the key when comparing weeks.
        /// </summary>
        public int WeekEndingLong => WeekEndingSaturday.ToLong();

        public bool IncludesDate(DateTime value)
        {
            var day = value.Date;
            // The window runs from Sunday up to the as-of day, not the whole week, so later days
            // in the week are excluded.
            return day >= WeekStartSunday.Date && day <= ThroughDate.Date;
        }

        public static TimeCardImportWeek For(DateTime asOf)
        {
            var d = asOf.Date;
            // Goes back to Sunday, since Sunday is DayOfWeek 0.
            var weekStart = d.AddDays(-(int)d.DayOfWeek);
            var weekEnd = d.NextSaturday().Date;
            return new TimeCardImportWeek(weekStart, d, weekEnd);
        }
    }

    public static class TimeCardImportTimeZones
    {
        public static TimeZoneInfo? TryResolve(string? timeZoneId)
        {
            if (string.IsNullOrWhiteSpace(timeZoneId))
                return null;

            return TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneId.Trim(), out var zone) ? zone : null;
        }

        /// <summary>
        /// The profile zone wins; otherwise the first punch with a zone the system can resolve is
        /// used, and null means no zone could be found.
        /// </summary>
        public static TimeZoneInfo? ResolveEmployeeZone(IEmployee emp, IEnumerable<ClockOperation>? operations = null)
        {
            var fromProfile = TryResolve(emp.TimeZoneInfoId);
            if (fromProfile != null)
                return fromProfile;

            if (operations == null)
                return null;

            foreach (var op in operations)
            {
                var fromPunch = TryResolve(op.TimeZone);
                if (fromPunch != null)
                    return fromPunch;
            }

            return null;
        }

        /// <summary>
        /// Values of Unspecified kind are taken to already be UTC, not local time.
        /// </summary>
        public static DateTime AsUtc(DateTime value) =>
            value.Kind switch
            {
                DateTimeKind.Utc => value,
                DateTimeKind.Local => value.ToUniversalTime(),
                _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
            };

        /// <summary>Calendar date in the employee's zone (import "through" baseline).</summary>
        public static DateTime ThroughDate(DateTime utcNow, TimeZoneInfo? zone)
        {
            var utcMoment = AsUtc(utcNow);
            if (zone != null)
                return TimeZoneInfo.ConvertTimeFromUtc(utcMoment, zone).Date;
            return utcMoment.Date;
        }

        public static TimeCardImportWeek WeekFor(DateTime utcNow, TimeZoneInfo? zone) =>
            TimeCardImportWeek.For(ThroughDate(utcNow, zone));

        /// <summary>
        /// Current payroll week, plus the prior week when the employee's "today" (in the zone)
        /// is the first day of a new week, so previous-week punches are not dropped.
        /// Callers may also read <see cref="WeekEndingCandidates"/> to probe nearby baselines.
        /// </summary>
        public static IReadOnlyList<TimeCardImportWeek> WeeksFor(DateTime utcNow, TimeZoneInfo? zone)
        {
            var through = ThroughDate(utcNow, zone);
            var current = TimeCardImportWeek.For(through);
            var prior = TimeCardImportWeek.For(through.AddDays(-1));

            // The two weeks differ only when the through date is a Sunday, so on any other day a
            // single week is returned.
            if (prior.WeekEndingLong == current.WeekEndingLong)
                return [current];

            return [prior, current];
        }

        /// <summary>Week-ending longs to probe across UTC/local date skew.</summary>
        public static IReadOnlyList<int> WeekEndingCandidates(DateTime utcNow)
        {
            // Probes from two days back to one day ahead of the UTC date, so a zone on either side
            // of UTC still finds its week; Distinct drops repeated Saturdays.
            var through = AsUtc(utcNow).Date;
            return new[]
            {
                through.AddDays(-2),
                through.AddDays(-1),
                through,
                through.AddDays(1)
            }
            .Select(d => TimeCardImportWeek.For(d).WeekEndingLong)
            .Distinct()
            .ToList();
        }

        public static DateTime PunchTime(ClockOperation op, TimeZoneInfo? employeeZone)
        {
            var opZone = TryResolve(op.TimeZone);
            // Without both zones the stamp is returned unconverted.
            if (employeeZone == null || opZone == null)
                return op.TimeStamp;

            // The stamp is read as wall time in the punch's own zone and then moved into the
            // employee's zone.
            var punchUnspec = DateTime.SpecifyKind(op.TimeStamp, DateTimeKind.Unspecified);
            var punchUtc = TimeZoneInfo.ConvertTimeToUtc(punchUnspec, opZone);
            return TimeZoneInfo.ConvertTimeFromUtc(punchUtc, employeeZone);
        }

        public static DateTime PunchDate(ClockOperation op, TimeZoneInfo? employeeZone) =>
            PunchTime(op, employeeZone).Date;
    }

    public sealed class TimeCardAutoImportResult : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public List<timecard> CardsToDelete
        {
            get => _cardsToDelete;
            set => AssignList(ref _cardsToDelete, value);
        }

        public List<timecard> CardsToSave
        {
            get => _cardsToSave;
            set => AssignList(ref _cardsToSave, value);
        }

        private List<timecard> _cardsToDelete = [];
        private List<timecard> _cardsToSave = [];

        private void AssignList(ref List<timecard> field, List<timecard>? value, [CallerMemberName] string? property = null)
        {
            // Stores a copy of the list and swaps null for an empty list, so the properties are
            // never null.
            field = value?.ToList() ?? [];
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>
    /// Builds time cards from field time ticket rows, and tells which stored cards already stand
    /// for a row: a linked card carries the ticket and entry ids, a legacy ticket card (imported
    /// before cards kept those ids) is a ticket card of the same employee, job and day.
    /// </summary>
    public static class TimeCardAutoImport
    {
        public static bool IsLinkedCard(timecard card, string employeeId, TimeTicket ticket, TimeTicketEnrty entry, bool showUp) =>
            card != null && !card.IsDeleted
            && SameEmployee(card.EmployeeId, employeeId)
            && card.TicketId.NotEmpty() && card.TicketId == ticket.Id
            && card.TicketEntryId == entry.Id
            && card.IsShowUp() == showUp;

        public static bool IsLegacyTicketCard(timecard card, string employeeId, TimeTicket ticket, TimeTicketEnrty entry, bool showUp)
        {
            if (card == null || card.IsDeleted || !card.Ticket || card.TicketId.NotEmpty() || !SameEmployee(card.EmployeeId, employeeId))
                return false;
            if (!string.Equals(card.Job?.Trim(), ticket.Job?.Trim(), StringComparison.OrdinalIgnoreCase) || card.IsShowUp() != showUp)
                return false;
            var workedAt = TimeTicketImport.WorkedAt(ticket, entry);
            // A row with no time at all is placed by the ticket's week ending alone.
            return workedAt == default
                ? card.WeekEndingDate == ticket.WeekEndingDate
                : card.TimeIn.Date == workedAt.Date;
        }

        /// <summary>
        /// The signed-in user may make cards only for employees whose time cards they may edit.
        /// </summary>
        public static bool CanCreateTimecard(IEmployee employee, ILocator loc) =>
            employee != null && loc.Current.CurrentUser().IsSelfAuthorized(CardsAuthorization.TimeCards, employee.Id);

        /// <summary>
        /// The cards of one ticket row: a ticket card of the row's hours (its own hours, else the
        /// ticket's) when there are any, and, when showUp is set and the ticket pays a show up, a
        /// show up card costing that amount. The row's Travel (doubled by Travel_X2) and Subs flags
        /// take the ticket's amounts onto the worked card, or onto the show up card when there are
        /// no hours.
        /// </summary>
        public static List<timecard> TicketCards(ILocator loc, string companyId, DateTime weekEnding, TimeTicket ticket, TimeTicketEnrty entry,
            IEmployee employee, DateTime workedAt, bool automaticallyImported, bool showUp)
        {
            var cards = new List<timecard>();
            var hours = entry.Hours ?? ticket.Hours;
            if (hours > 0.0m)
            {
                var card = NewCard(loc, companyId, weekEnding, ticket, entry, employee, workedAt, automaticallyImported, hours);
                card.AddAdjustingPause();
                card.HoursType = entry.HoursType ?? ticket.HoursType;
                card.TicketHours = hours;
                card.DoCalculation(0);
                card.CalculateAllCost(loc);
                card.RemoveAdjustingPause();
                cards.Add(card);
            }
            if (showUp && ticket.ShowUp > 0.0m)
            {
                var card = NewCard(loc, companyId, weekEnding, ticket, entry, employee, workedAt, automaticallyImported, 0.0m);
                card.IsShowUp = true;
                card.Cost = ticket.ShowUp;
                cards.Add(card);
            }
            if (cards.Count > 0)
            {
                cards[0].Travel = entry.Travel ? ticket.Travel * (entry.Travel_X2 ? 2 : 1) : 0.0m;
                cards[0].Subs = entry.Subs ? ticket.Subs : 0.0m;
            }
            return cards;
        }

        static timecard NewCard(ILocator loc, string companyId, DateTime weekEnding, TimeTicket ticket, TimeTicketEnrty entry,
            IEmployee employee, DateTime workedAt, bool automaticallyImported, decimal hours)
        {
            var card = timecard.Create(loc, workedAt, weekEnding, hours, employee, ticket.Code);
            card.CompanyId = companyId;
            card.Job = ticket.Job ?? string.Empty;
            card.Ticket = true;
            card.TicketId = ticket.Id;
            card.TicketEntryId = entry.Id;
            card.TnM = ticket.TnM;
            card.Foreman = entry.Foreman;
            card.AutomaticallyImported = automaticallyImported;
            if (entry.Department.NotEmpty())
                card.Department = entry.Department;
            return card;
        }

        static bool SameEmployee(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
