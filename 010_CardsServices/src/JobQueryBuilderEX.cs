/*
 * Extension methods that each narrow a JobQueryBuilder's job query by one criterion and return the
 * same builder, so calls chain as Build does. A method adds a Where clause only when its argument
 * carries a value and then sets Execute to true; otherwise Query and Execute are left as they
 * were. Each clause wraps the previous query, so the filters combine with AND. Any exception
 * thrown while composing a clause is handed to the error service without awaiting, and the builder
 * is still returned, so that filter is dropped and the chain goes on.
 */
using Cards.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Services
{
    public static class JobQueryBuilderEX
    {
        public static JobQueryBuilder Active(this JobQueryBuilder qb, bool active)
        {
            try
            {
                // Active means any status other than Completed or Canceled; a null status still
                // passes this test.
                if (active)
				{
                    qb.Query = qb.Query.Where(t => 
                        t.Status != JobStatus.COMPLETED && 
                        t.Status != JobStatus.CANCELED);
                    qb.Execute = true;
                }
            }
            catch(Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        /// <summary>
        /// Takes the current calendar year from the local clock and applies the ActiveYear filter
        /// for it.
        /// </summary>
        public static JobQueryBuilder ActiveThisYear(this JobQueryBuilder qb)
        {
            var activeyear = DateTime.Today.Year;
            return qb.ActiveYear(activeyear);
        }

        /// <summary>
        /// Same as ActiveThisYear but one year back, so a call made in year Y filters on Y-1.
        /// </summary>
        public static JobQueryBuilder ActiveLastYear(this JobQueryBuilder qb)
        {
            var activeyear = DateTime.Today.Year-1;
            return qb.ActiveYear(activeyear);
        }

        /// <summary>
        /// Keeps jobs that touch the given year in any of three ways: dated within it, billed
        /// complete within it, or dated before it and still without a billed-complete date.
        /// </summary>
        public static JobQueryBuilder ActiveYear(this JobQueryBuilder qb, int? activeYear)
        {

            try
            {
                if (activeYear.HasValue)
                {
                    var year = activeYear.GetValueOrDefault();
                    // The window is half-open: for year Y it runs from Jan 1 of Y up to, but not
                    // including, Jan 1 of Y+1. A year DateTime cannot hold, such as 9999, whose
                    // end would be 10000, throws here and goes to the catch, leaving the query
                    // unfiltered.
                    var datefrom = new DateTime(year, 1, 1);
                    var dateto = new DateTime(year + 1, 1, 1);
                    qb.Query = qb.Query
                        .Where(
                        t => (t.date >= datefrom && t.date < dateto) ||
                             (t.DateBilledComlete >= datefrom && t.DateBilledComlete < dateto) ||
                             (t.date < datefrom && t.DateBilledComlete == null)
                        );
                    qb.Execute = true;
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder Flagged(this JobQueryBuilder qb, bool flagged)
        {
            try
            {
                if (flagged)
				{
                    qb.Query = qb.Query.Where(t => t.IsFlagged == true);
                    qb.Execute = true;
                }
			}
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder Customer(this JobQueryBuilder qb, string customer)
        {
            try
            {
                // Matching is case-insensitive because both sides are lowercased and tested for a
                // substring, so the input "ab" finds a customer named "Cab".
                if (customer.NotEmpty())
                {
                    var c = customer.ToLower();
                    qb.Query = qb.Query.Where(b => b.customer.Name.ToLower().Contains(c));
                    qb.Execute = true;
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder Number(this JobQueryBuilder qb, string number)
        {
            try
            {
                if (number.NotEmpty())
                {
                    // Both sides are uppercased here instead of lowercased, so a stored number
                    // 21-300x04 still matches the input 21-300X.
                    var n = number.ToUpper();
                    qb.Query = qb.Query.Where(b => b.number.ToUpper().Contains(n));
                    qb.Execute = true;
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder Name(this JobQueryBuilder qb, string name)
        {
            try
            {
                if (name.NotEmpty())
                {
                    var n = name.ToLower();
                    qb.Query = qb.Query.Where(b => b.name.ToLower().Contains(n));
                    qb.Execute = true;
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder Address(this JobQueryBuilder qb, string address)
        {
            try
            {
                if (address.NotEmpty())
                {
                    // Address1, address2 and city are compared case-insensitively, but zip is
                    // compared as stored against the lowercased input, so a zip holding upper-case
                    // letters cannot match.
                    var n = address.ToLower();
                    qb.Query = qb.Query.Where(b =>
                        b.address.address1.ToLower().Contains(n) ||
                        b.address.address2.ToLower().Contains(n) ||
                        b.address.city.ToLower().Contains(n) ||
                        b.address.zip.Contains(n)
                    );
                    qb.Execute = true;
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder Date(this JobQueryBuilder qb, DateRange date)
        {
            try
            {
                // The cases are tested in order, range first, and only the first that holds is
                // applied; a DateRange for which none holds adds no filter.
                if (date != null && date.HasValue)
                {
                    if (date.IsRange)
                    {
                        // Both ends snap to whole days: From at 15:00 on day D becomes 00:00 on D,
                        // and To on day E becomes 00:00 on E+1 with a strict less-than, so every
                        // time on day E is included.
                        var start = date.From?.Date;
                        var end = date.To?.Date.AddDays(1);
                        qb.Query = qb.Query.Where(t => t.date >= start && t.date < end);
                        qb.Execute = true;
                    }
                    else if (date.IsFrom)
                    {
                        qb.Query = qb.Query.Where(t => t.date >= date.From);
                        qb.Execute = true;
                    }
                    else if (date.IsTo)
                    {
                        // The open-ended bounds compare the full stored value, time of day
                        // included, so unlike the range case, a To of 00:00 on day E excludes
                        // later times that day.
                        qb.Query = qb.Query.Where(t => t.date <= date.To);
                        qb.Execute = true;
                    }
                    else if (date.IsExact)
                    {
                        var d = date.Exact;
                        // An exact date matches its whole day, from its midnight up to the next
                        // midnight.
                        var start = d?.Date;
                        var end = d?.Date.AddDays(1);
                        qb.Query = qb.Query.Where(t => t.date >= start && t.date < end);
                        qb.Execute = true;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder DateReceived(this JobQueryBuilder qb, DateRange date)
        {
            try
            {
                // Same four cases and day rounding as Date, applied to the Received field instead
                // of date.
                if (date != null && date.HasValue)
                {
                    if (date.IsRange)
                    {
                        var start = date.From?.Date;
                        var end = date.To?.Date.AddDays(1);
                        qb.Query = qb.Query.Where(t => t.Received >= start && t.Received < end);
                        qb.Execute = true;
                    }
                    else if (date.IsFrom)
                    {
                        qb.Query = qb.Query.Where(t => t.Received >= date.From);
                        qb.Execute = true;
                    }
                    else if (date.IsTo)
                    {
                        qb.Query = qb.Query.Where(t => t.Received <= date.To);
                        qb.Execute = true;
                    }
                    else if (date.IsExact)
                    {
                        var d = date.Exact;
                        var start = d?.Date;
                        var end = d?.Date.AddDays(1);
                        qb.Query = qb.Query.Where(t => t.Received >= start && t.Received < end);
                        qb.Execute = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }


        public static JobQueryBuilder Status(this JobQueryBuilder qb, JobStatus? status)
        {
            try
            {
                // GetAllEnumsWithFlag expands the status value into a list of integers, and a job
                // matches when its status, cast to int, is in that list. Jobs with no status are
                // excluded here, whereas the Active filter lets them through.
                if (status.HasValue)
                {
                    var vals = status.Value.GetAllEnumsWithFlag<JobStatus>();
                    qb.Query = qb.Query.Where(b =>
                        b.Status != null &&
                        vals.Contains((int)b.Status.Value)
                    );
                    qb.Execute = true;
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }

        public static JobQueryBuilder UnBilled(this JobQueryBuilder qb, bool unbilled)
        {
            try
            {
                if (unbilled)
				{
                    // Uses the predicate shared through JobUnbilledFilter rather than an inline
                    // lambda, so this filter follows whatever that predicate defines.
                    qb.Query = qb.Query.Where(JobUnbilledFilter.Predicate);
                    qb.Execute = true;
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
            return qb;
        }
    }
}
