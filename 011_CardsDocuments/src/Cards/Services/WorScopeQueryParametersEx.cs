/*
 * Extension methods that turn a WorkScopeQueryParameters filter into clauses on a
 * DynamicQueryParameters<WorkScope> builder. AddParameters calls the per-field helpers in turn.
 * Each helper adds nothing when its value is unset and returns the same builder, and the date
 * helpers pass their DateRange straight to AddDate. Execute reports whether any of the fields it
 * checks is set.
 */
using System;
using System.Linq;
using Cards.Documents;
using Cards.Documents.Linq;
using Calteto.Tools;

namespace Cards.Services
{
    public static class WorScopeQueryParametersEx
    {
        public static DynamicQueryParameters<WorkScope> AddParameters(this DynamicQueryParameters<WorkScope> q, WorkScopeQueryParameters p)
        {
            q.AddTimeStamp(p);
            q.AddGlue(p);
            q.AddActive(p);
            if (p.CreatedBy.NotEmpty()) q.AddContains("CreatedBy.DisplayName", p.CreatedBy);
            q.AddDateStart(p.StartDate);
            q.AddCompletedOn(p.CompletedOn);
            q.AddCreatedDate(p.CreatedDate);
            if (p.Description.NotEmpty()) q.AddContains("Description", p.Description);
            return q;
        }

        public static DynamicQueryParameters<WorkScope> AddActive(this DynamicQueryParameters<WorkScope> qb, WorkScopeQueryParameters p)
        {
            // ActiveDays wins over Active; with neither set, no completion clause is added.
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

        public static DynamicQueryParameters<WorkScope> AddTimeStamp(this DynamicQueryParameters<WorkScope> qb, WorkScopeQueryParameters p)
        {
            if (p.Timestamp.HasValue)
            {
                // The comparison is inclusive, so a scope stamped exactly at Timestamp passes.
                qb.Add(t => t.timestamp >= p.Timestamp.Value);
            }
            return qb;
        }

        private static DynamicQueryParameters<WorkScope> AddActiveDays(this DynamicQueryParameters<WorkScope> qb, int? activeDays = null)
        {
            int days = activeDays!.Value;
            // The cutoff is local midnight today minus the absolute day count, so -7 and 7 both
            // reach 7 days back. The single OR lambda keeps scopes that are incomplete or were
            // completed on or after the cutoff.
            DateTime twoweeks = DateTime.Now.Date.AddDays(-Math.Abs(days));
            qb.Add(t => t.Completed == false || t.CompletedOn >= twoweeks);
            return qb;
        }

        public static DynamicQueryParameters<WorkScope> AddDateStart(this DynamicQueryParameters<WorkScope> qb, DateRange date)
        {
            if (date != null && date.HasValue)
            {
                qb.AddDate(t => t.DateStart, date);
            }
            return qb;
        }

        public static DynamicQueryParameters<WorkScope> AddGlue(this DynamicQueryParameters<WorkScope> qb, WorkScopeQueryParameters p)
        {
            // Any of the four glue fields triggers one join of Glue under alias "g", and every
            // clause added after it tests that alias.
            if (p != null && (p.Glue.NotEmpty() || p.ManagedBy.NotEmpty() || p.UserId.NotEmpty() || p.GlueId.NotEmpty()))
            {
                qb.Add(p => p.Glue.Join("g"));
                if (p.Glue != null && p.Glue.NotEmpty())
                {
                    qb.Add<Glue>("g", g => g.Description.Contains(p.Glue));
                }
                if (p.ManagedBy != null && p.ManagedBy.NotEmpty())
                {
                    // ManagedBy matches only glue entries labelled ManagerGlue whose Description
                    // contains the text.
                    qb.Add<Glue>("g", g => g.Description.Contains(p.ManagedBy) && g.Label == "ManagerGlue");
                }
                if (p.UserId != null && p.UserId.NotEmpty())
                {
                    // UserId is compared with the glue entry's own Id, while GlueId in the next
                    // check is compared with its LinkToId.
                    qb.Add<Glue>("g", g => g.Id == p.UserId);
                }
                if (p.GlueId != null && p.GlueId.NotEmpty())
                {
                    qb.Add<Glue>("g", g => g.LinkToId == p.GlueId);
                }
            }
            return qb;
        }

        public static DynamicQueryParameters<WorkScope> AddCompletedOn(this DynamicQueryParameters<WorkScope> qb, DateRange date)
        {
            if (date != null && date.HasValue)
            {
                qb.AddDate(t => t.CompletedOn, date);
            }
            return qb;
        }

        public static DynamicQueryParameters<WorkScope> AddCreatedDate(this DynamicQueryParameters<WorkScope> qb, DateRange date)
        {
            if (date != null && date.HasValue)
            {
                qb.AddDate(t => t.DateCreated, date);
            }
            return qb;
        }

        public static bool Execute(this WorkScopeQueryParameters p)
        {
            // Returns true on the first set field among Active, CreatedBy, StartDate and
            // CreatedDate. Description, glue, timestamp, ActiveDays or CompletedOn filters on
            // their own give false.
            if (p.Active)
                return true;
            if (p.CreatedBy.NotEmpty())
                return true;
            if (p.StartDate.NotEmpty())
                return true;
            if (p.CreatedDate.NotEmpty())
                return true;

            return false;
        }
    }
}
