/*
 * Loads labor records from the labor query endpoint through timecard queries, filtered by job,
 * employee, work date and pay date. Both public loaders go through InternalLabor, which adds a
 * condition for each filter supplied. It calls the endpoint only when at least one condition
 * applies, and LooseExecute maps the results to the requested type. Failures are reported through
 * the locator, and the method returns whatever was collected, normally an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public class LaborService : QueryService
{
    readonly string LaborURL = BaseHttpService2.BaseURL + "LaborQueryItems";
    public LaborService(ITokenProviderFactory factory, ILocator loc)
        : base(factory, loc, true)
    {
    }

    public async Task<IEnumerable<Labor>> LoadLabor(string? job = null, DateRange? date = null, DateRange? payDate = null, string? empId = null)
            => await InternalLabor<Labor>(job, date, payDate, empId);

    /// <summary>
    /// Job labor always takes a work-date filter and never a pay-date one.
    /// </summary>
    public async Task<IEnumerable<JobLabor>> LoadJobLabor(DateRange date, string? job = null, string? empId = null)
            => await InternalLabor<JobLabor>(job, date, null, empId);

    private async Task<IList<T>> InternalLabor<T>(string? job, DateRange? date, DateRange? payDate, string? empId)
    {
        // Records whether any condition was added. With none, the endpoint is never called and an
        // empty list is returned.
        bool filtered = false;
        DynamicQueryParameters<timecard> q = Query<timecard>();
        IList<T> labor = new List<T>();
        try
        {
            if (date is not null)
            {
                if (date.IsRange)
                {
                    // A work-date range compares TimeIn from midnight at the start of the From day
                    // up to midnight at the start of the day after To, so the whole To day is
                    // included.
                    DateTime from = date.From.Value.Date;
                    DateTime to = date.To.Value.AddDays(1).Date;
                    q = q.AddGTE(c => c.TimeIn, from).AddLTE(c => c.TimeIn, to);
                    filtered = true;
                }
                else if (date.IsFrom)
                {
                    DateTime from = date.From.Value.Date;
                    q = q.AddGTE(c => c.TimeIn, from);
                    filtered = true;
                }
                else if (date.IsTo)
                {
                    DateTime to = date.To.Value.AddDays(1).Date;
                    q = q.AddLTE(c => c.TimeIn, to);
                    filtered = true;
                }
                else if (date.IsExact)
                {
                    // An exact work date compares the day number in DateIn rather than the TimeIn
                    // timestamp.
                    var from = date.Exact.ToLong();
                    q = q.Add(c => c.DateIn, from);
                    filtered = true;
                }
            }
            // Blank or whitespace-only employee and job values add no filter. The employee must
            // match exactly, while the job only needs to contain the given text.
            if     (empId is not null && empId.Trim().Length > 0)
            {
                q = q.Add(c => c.EmployeeId, empId.Trim());
                filtered = true;
            }
            if (job is not null && job.Trim().Length > 0)
            {
                q = q.Contains(c => c.Job, job.Trim());
                filtered = true;
            }
            if (payDate is not null)
            {
                if (payDate.IsRange)
                {
                    // If building the pay range fails, the error is reported and the pay-date
                    // filter is dropped, while the rest of the query still runs.
                    try
                    {
                        int from = payDate.From.Value.Date.ToLong();
                        // The To day number is compared inclusively, so the whole To day is included.
                        int to = payDate.To.Value.Date.ToLong();
                        q = q.AddGTE(c => c.PayDate, from).AddLTE(c => c.PayDate, to);
                        filtered = true;
                    }
                    catch (Exception e)
                    {
                        await this.Locator.SendErrorAsync(e);
                    }

                }
                else if (payDate.IsFrom)
                {
                    int from = payDate.From.Value.ToLong();
                    q = q.AddGTE(c => c.PayDate, from);
                    filtered = true;
                }
                else if (payDate.IsTo)
                {
                    int to = payDate.To.Value.Date.ToLong();
                    q = q.AddLTE(c => c.PayDate, to);
                    filtered = true;
                }
                else if (payDate.IsExact)
                {
                    int from = payDate.Exact.Value.ToLong();
                    q = q.Add(c => c.PayDate, from);
                    filtered = true;
                }
            }
            if (filtered)
            {
                // The requested result type's name, Labor or JobLabor, goes to the service as the
                // query's DocType.
                q.DocType = typeof(T).Name;
                labor.AddRange(await QueryServiceEx.LooseExecute<timecard, T>(q, LaborURL));
            }
        }
        catch (Exception e)
        {
            // Any other failure is reported, and the list is returned as it stands.
            await this.Locator.SendError(e);
        }

        return labor;
    }
}
