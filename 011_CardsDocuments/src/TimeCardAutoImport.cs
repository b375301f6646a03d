using System.Collections.Generic;
using Cards.Documents.Extensions;
using Calteto.Repository;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;
using Calteto.Tools;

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

}
