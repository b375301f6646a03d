/*
 * Extension methods that turn a TaskQueryParameters filter into clauses on a
 * DynamicQueryParameters<TaskItem> query builder, plus an in-memory due-day refilter.
 * AddParameters calls the per-field helpers in turn. Each helper adds nothing when its filter is
 * unset and returns the same builder. The due-date filter works in two stages: AddDateDue widens
 * the requested window for the query, and KeepDueDays trims the fetched list to the exact window
 * from the same DueWindow. Execute decides whether enough filters are set for a query to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Documents;
using Cards.Documents.Linq;
using Calteto.Tools;

namespace Cards.Services
{
    public static class TaskQueryParametersEx
    {
        public static DynamicQueryParameters<TaskItem> AddParameters(this DynamicQueryParameters<TaskItem> q, TaskQueryParameters p)
        {
            q.AddTimeStamp(p);
            q.AddGlue(p);
            q.AddActive(p);
            if (p.AssignedTo.NotEmpty()) q.AddContains("AssignedTo.DisplayName", p.AssignedTo);
            if (p.CreatedBy.NotEmpty()) q.AddContains("CreatedBy.DisplayName", p.CreatedBy);
            q.AddDateDue(p.DueDate);
            q.AddCompletedOn(p.CompletedOn);
            q.AddCreatedDate(p.CreatedDate);
            if (p.Description.NotEmpty()) q.AddContains("Description", p.Description);
            if (p.Bucket.NotEmpty()) q.AddContains("Bucket", p.Bucket);
            return q;
        }

        public static DynamicQueryParameters<TaskItem?> AddActive(this DynamicQueryParameters<TaskItem?> qb, TaskQueryParameters p)
        {
            // ActiveDays takes precedence, so when it has a value the plain Active flag is
            // ignored; with neither set, no completion clause is added.
            if (p.ActiveDays.HasValue)
            {
                qb.AddActiveDays(p.ActiveDays.Value);
            }
            else if(p.Active)
            {
                qb.Add(t => t.Completed == false);
            };
            return qb;
        }


        public static DynamicQueryParameters<TaskItem> AddGlue(this DynamicQueryParameters<TaskItem> qb, TaskQueryParameters p)
        {
            if (p != null && (p.Glue.NotEmpty() || p.GlueId.NotEmpty()))
            {
                // The Glue join under alias "g" is added once, and only when at least one glue
                // filter is set; the clauses below target that alias, so they must come after it.
                qb.Add(p => p.Glue.Join("g"));
                if (p.Glue != null && p.Glue.NotEmpty())
                {
                    qb.Add<Glue>("g", g => g.Description.Contains(p.Glue));
                }
                if (p.GlueId != null && p.GlueId.NotEmpty())
                {
                    qb.Add<Glue>("g", g => g.LinkToId == p.GlueId);
                }
            }
            return qb;
        }

        public static DynamicQueryParameters<TaskItem> AddTimeStamp(this DynamicQueryParameters<TaskItem> qb, TaskQueryParameters p)
        {
            if (p.Timestamp.HasValue)
            {
                qb.Add(t => t.timestamp >= p.Timestamp.Value);
            }
            return qb;
        }

        private static DynamicQueryParameters<TaskItem?> AddActiveDays(this DynamicQueryParameters<TaskItem?> qb, int? activeDays = null)
        {
            int days = activeDays!.Value;
            // The cutoff is local midnight today minus the absolute day count, so 14 and -14 both
            // mean 14 days back; with today the 20th and days 14, the cutoff is the 6th at 00:00.
            DateTime twoweeks = DateTime.Now.Date.AddDays(-Math.Abs(days));
            // The parentheses keep the OR from binding with neighbouring clauses, so this part
            // matches tasks that are incomplete or were completed on or after the cutoff.
            qb
                .OpenParenthesis()
                    .Add(t => t.Completed == false).Or()
                    .Add(t => t.CompletedOn >= twoweeks)
                .CloseParenthesis();
            return qb;
        }

        public static DynamicQueryParameters<TaskItem?> AddDateDue(this DynamicQueryParameters<TaskItem?> qb, DateRange date)
        {
            var window = DueWindow(date, TaskDueClock.Home);
            if (window is null) return qb;
            // The query bounds are one day wider before and two days wider after the request: the
            // 5th to the 7th becomes DateDue >= 4th and DateDue < 9th, and KeepDueDays narrows the
            // fetched list back to the exact days.
            if (window.FromDay is DateTime f) qb.AddGTE(t => t.DateDue, f.AddDays(-1));
            if (window.ToDay is DateTime ti) qb.AddLT(t => t.DateDue, ti.AddDays(2));
            return qb;
        }

        /// <summary>
        /// Turns a task due date filter into a due-day window of local calendar days in the given zone.
        /// </summary>
        public static DueDayWindow? DueWindow(DateRange? date, TimeZoneInfo zone)
        {
            if (date == null || !date.HasValue) return null;
            // When both ends are set, their time parts are dropped. With one end, FROM leaves the
            // window open after that day, TO leaves it open before it, and any other type gives
            // that single day.
            if (date.HasBoth)
                return new DueDayWindow(date.Start!.Value.Date, date.End!.Value.Date, zone);
            var day = (date.Start ?? date.End)!.Value.Date;
            return date.Type switch
            {
                DateRangeType.FROM => new DueDayWindow(day, null, zone),
                DateRangeType.TO => new DueDayWindow(null, day, zone),
                _ => new DueDayWindow(day, day, zone),
            };
        }

        /// <summary>
        /// Refilters the result of the wide <c>[from-1, to+2)</c> due-day prefetch to exactly the
        /// requested local-day window in the given zone, so the result list never shows a day outside the range.
        /// </summary>
        public static IEnumerable<TaskItem> KeepDueDays(this IEnumerable<TaskItem> tasks, TaskQueryParameters? p, TimeZoneInfo zone)
        {
            var window = DueWindow(p?.DueDate, zone);
            if (window is null) return tasks;
            // ToList materialises the result so the Includes check runs once per task rather than
            // on every enumeration; a null p or unset DueDate returns the input unchanged.
            return tasks.Where(t => window.Includes(t.DateDue, t.DueTimeSet)).ToList();
        }

        public static DynamicQueryParameters<TaskItem?> AddCompletedOn(this DynamicQueryParameters<TaskItem?> qb, DateRange date)
        {
            if (date != null && date.HasValue)
            {
                qb.AddDate(t => t.CompletedOn, date);
            }
            return qb;
        }

        public static DynamicQueryParameters<TaskItem?> AddCreatedDate(this DynamicQueryParameters<TaskItem?> qb, DateRange date)
        {
            if (date != null && date.HasValue)
            {
                qb.AddDate(t => t.DateCreated, date);
            }
            return qb;
        }

        public static bool Execute(this TaskQueryParameters p)
        {
            // Returns true on the first set field among Active, AssignedTo, CreatedBy, DueDate,
            // CreatedDate and Bucket. Description, Glue, Timestamp, ActiveDays or CompletedOn set
            // on their own give false.
            if (p == null) return false;
            if (p.Active)
                return true;
            if (p.AssignedTo.NotEmpty())
                return true;
            if (p.CreatedBy.NotEmpty())
                return true;
            if (p.DueDate.NotEmpty())
                return true;
            if (p.CreatedDate.NotEmpty())
                return true;
            if (p.Bucket.NotEmpty()) return true;
            return false;
        }
    }
}
