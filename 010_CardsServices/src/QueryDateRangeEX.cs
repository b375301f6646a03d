/*
 * Adds DateBilled filters to jobBilling queries from a DateRange, either as LINQ Where clauses on
 * an IQueryable or as conditions on DynamicQueryParameters. Both overloads test the cases in
 * order: range, from, to, exact. Range and exact days become half-open intervals that end at
 * midnight of the following day. A null or empty range leaves the query unchanged.
 */
using System.Linq;
using System.Linq.Expressions;
using Cards.Documents;

namespace Cards.Services
{
    public static class QueryDateRangeEX
    {
        public static IQueryable<T> QueryRange<T>(this IQueryable<T> q, DateRange date) where T : jobBilling
        {
            if (date != null && date.HasValue)
            {
                if (date.IsRange)
                {
                    // Time of day is dropped and the end is exclusive, e.g. From 3 Mar 15:00 and
                    // To 5 Mar 09:00 give 3 Mar 00:00 <= DateBilled < 6 Mar 00:00, so all of 5 Mar
                    // is kept.
                    var start = date.From?.Date;
                    var end = date.To?.Date.AddDays(1);

                    q = q.Where(t =>
                        t.DateBilled >= start &&
                        t.DateBilled < end);
                }
                else if (date.IsFrom)
                {
                    // The from-only and to-only cases compare the full DateTime without
                    // truncation; a To of 5 Mar 09:00 excludes bills later that day.
                    q = q.Where(t => t.DateBilled >= date.From);
                }
                else if (date.IsTo)
                {
                    q = q.Where(t => t.DateBilled <= date.To);
                }
                else if (date.IsExact)
                {
                    // Covers the whole calendar day of Exact.
                    var start = date.Exact?.Date;
                    var end = date.Exact?.Date.AddDays(1);

                    q = q.Where(t =>
                        t.DateBilled >= start &&
                        t.DateBilled < end);
                }
            }

            return q;
        }

        public static DynamicQueryParameters<T> QueryRange<T>(this DynamicQueryParameters<T> q, DateRange date) where T : jobBilling
        {
            if (date != null && date.HasValue)
            {
                // Each case also requires its values to be non-null, so a range missing one end
                // falls through to the later from, to or exact tests.
                if (date.IsRange && date.From != null && date.To != null)
                {
                    var start = date.From.Value.Date;
                    var end = date.To.Value.Date.AddDays(1);

                    q = q.AddDate("DateBilled", start, OperationType.GreaterThanOrEqual)
                         .AddDate("DateBilled", end, OperationType.LessThan);
                }
                else if (date.IsFrom && date.From != null)
                {
                    q = q.AddDate("DateBilled", date.From.Value, OperationType.GreaterThanOrEqual);
                }
                else if (date.IsTo && date.To != null)
                {
                    // Uses the raw To value with LessThanOrEqual, matching the IQueryable
                    // overload's to-only case.
                    q = q.AddDate("DateBilled", date.To.Value, OperationType.LessThanOrEqual);
                }
                else if (date.IsExact && date.Exact != null)
                {
                    var start = date.Exact.Value.Date;
                    var end = date.Exact.Value.Date.AddDays(1);

                    q = q.AddDate("DateBilled", start, OperationType.GreaterThanOrEqual)
                         .AddDate("DateBilled", end, OperationType.LessThan);
                }
            }

            return q;
        }
    }
}
