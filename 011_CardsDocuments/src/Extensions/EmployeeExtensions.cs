using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents.Extensions;

public static class EmployeeExtensions
{
    /// <summary>
    /// Another way to check if vacation accrues for this jobcode
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="code">jobcode</param>
    /// <param name="loc">Locator</param>
    /// <returns>Should vacation accrue?</returns>
    public static bool IncludeFieldVacation(this IEmployee emp, string code, ILocator loc)
    {
        return emp.Code(code, loc)?.IncVac ?? false;
    }
    public static jobcode? Code(this IEmployee emp, string? code, ILocator loc)
    {
        // Jobcode matching is exact after trimming, so case differences between codes are not
        // matched.
        string jobcode = code.TrimNull();
        // Employee codes come first in AllCodes, so on a duplicate code the employee's own jobcode
        // wins over the template's.
        return emp.AllCodes(loc).Where(jc => jc.Code == jobcode).FirstOrDefault();
    }
    /// <summary>
    /// Return all vac rates stored in the employee record or the template.
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="loc">Locator</param>
    /// <returns>Vacation rates</returns>
    public static IEnumerable<vacrate>? GetVacRates(this IEmployee emp, ILocator loc)
    {
        // An empty list counts the same as null, so an employee with no rates of their own falls
        // back to the template's rates.
        if (emp.VacRates != null && emp.VacRates.Count > 0)
            return emp.VacRates;
        else
        {
            var temp = emp.Template(loc);
            return temp?.GetVacRates(loc) ?? Enumerable.Empty<vacrate>();

        }
    }
    /// <summary>
    /// Find out if a jobcode is clockable by this employee.
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="code">jobcode</param>
    /// <param name="loc">Locator</param>
    /// <returns>True if jobcode is clockable</returns>
    public static bool IsCodeClockable(this IEmployee emp, string? code, ILocator loc)
    {
        return emp.Code(code, loc)?.IsClockable ?? false;
    }
    /// <summary>
    /// Add a jobcode to the employee record
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="code">jobcode</param>
    public static void AddCode(this IEmployee emp, jobcode code)
    {
        string jobcode = code.Code;
        if (emp.Jobcodes!=null && emp.Jobcodes.Any(jc => jc.Code == jobcode))
            return;
        code.CopyTo(emp);
        emp.RaiseCodesChanged();
    }
    /// <summary>
    /// Get the vacation something for the month
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="month">Month to search</param>
    /// <returns>Desired vacation or null if nothing</returns>
    public static vacation? MonthlyVacation(this IEmployee emp, DateTime month)
    {
        // The comparison is strict, so a vacation starting exactly at the given moment is not used
        // until a later date; among earlier ones the latest start wins.
        return emp?.VacationToAccrue?
            .Where(v => v.StartedOn < month)
            .OrderBy(v => v.StartedOn)
            .LastOrDefault();
    }
    /// <summary>
    /// Returns 0 rather than null when there is no template, so every DefaultRate chain ends in a
    /// number whenever the template lookup succeeds.
    /// </summary>
    public static decimal? TemplateDefaultRate(this IEmployee emp, ILocator loc, DateTime date, bool foreman = false, bool vacation = false)
    {
        var temp = emp.Template(loc);
        if (temp != null)
            return temp.DefaultRate(loc, date, foreman, vacation);
        else
            return 0.0M; // If for some reason there is no default rate, fallback to this.
    }

    /// <summary>
    /// Creates an AccruedVacation, if there is a vacation for the
    /// current month, it will be assigned, otherwise it will be
    /// left empty.
    /// </summary>
    /// <param name="emp">Employee to accrue vacation for</param>
    /// <param name="dateOn">Date of accrual</param>
    /// <returns>vacation accrual</returns>
    public static AccruedVacation AccrueVacation(this IEmployee emp, DateTime dateOn)
    {
        // This should allow us to accrue one month of vacation
        // for each month of unused time.
        vacation? vac = emp.MonthlyVacation(dateOn);
        AccruedVacation av = new();
        av.SetNewId();
        av.EmployeeId = emp.Id;
        av.CompanyId = emp.CompanyId;
        av.Date = dateOn.Date;
        // Yearly hours are spread over twelve months, e.g. 80 hours gives 6.666… rounded to 6.67
        // per month.
        av.Hours = (vac == null)
            // Vacation accrues over a year, but is provided once per month.
            // so we accrued hours / 12 per month.
            ? 0M : (vac.HoursToAccrue / 12).RoundTo(2);
        return av;
    }

    /// <summary>
    /// A jobcode rate takes precedence, and the employee default foreman rate is used only when the
    /// code is missing or its rate is null, with the code's offset added in the latter case.
    /// </summary>
    public static decimal? ForemanRate(this IEmployee emp, ILocator loc, string jobcode, DateTime date) =>
        emp.Rate(loc, jobcode, date, true);
    public static decimal? ForemanRate(this IEmployee emp, ILocator loc, DateTime date) =>
        emp.DefaultRate(loc, date, true);
    public static decimal? Rate(this IEmployee emp, ILocator loc, string jobcode, DateTime date) =>
        emp.Rate(loc, jobcode, date, false);
    public static decimal? NightRate(this IEmployee emp, ILocator loc, string jobcode, DateTime date) =>
        emp.Rate(loc, jobcode, date).ToNightRate();
    public static decimal? NightRate(this IEmployee emp, ILocator loc, DateTime date) =>
        emp.Rate(loc, date).ToNightRate();
    public static decimal? NightRate(this IEmployee emp, ILocator loc, string jobcode, DateTime date, bool foreman) =>
        emp.Rate(loc, jobcode, date, foreman).ToNightRate();
    public static decimal? NightRate(this IEmployee emp, ILocator loc, ITimecardLine t) =>
        emp.NightRate(loc, t.Code, t.TimeIn, t.Foreman);
    public static decimal? NightRate(this IEmployee emp, ILocator loc, ITimecard t) =>
        emp.NightRate(loc, t.Code, t.TimeIn, t.Foreman);
    public static decimal? NightRate(this IEmployee emp, ILocator loc, timecard t) =>
        emp.NightRate(loc, t.Code, t.TimeIn, t.Foreman);
    /// <summary>
    /// Night rate is 125% of the rate rounded to cents, e.g. 17.333 becomes 17.33, then 21.6625
    /// becomes 21.66.
    /// </summary>
    private static decimal? ToNightRate(this decimal? rate)
    {
        return rate == null ? null : (rate.Value.RoundTo(2) * 1.25M).RoundTo(2);
    }
    public static decimal? Rate(this IEmployee emp, ILocator loc, DateTime date) =>
        emp.DefaultRate(loc, date);
    public static decimal? VacRate(this IEmployee emp, ILocator loc, string jobcode, DateTime date) =>
        emp.Code(jobcode, loc)?.Rate(date, vacation: true) ?? emp.DefaultRate(loc, date, vacation: true);
    public static decimal? VacRate(this IEmployee emp, ILocator loc, DateTime date) =>
        emp.DefaultRate(loc, date, vacation: true);
    public static decimal? Rate(this IEmployee emp, ILocator loc, ITimecardLine t) =>
        emp.Rate(loc, t.Code, t.TimeIn, t.Foreman);
    public static decimal? DefaultRate(this IEmployee emp, ILocator loc, DateTime date, bool foreman = false, bool vacation = false)
    {
        // Get rate from any time in history.
        var dt = date;
        // Look-up order is dated default rates, then salary on the default jobcode, then the
        // template.
        if (emp.DefaultRates is not null && emp.DefaultRates.Count > 0)
        {
            // Picks the latest entry changed on or before the date by calendar day; if every entry
            // is later, it falls through to salaries.
            if (emp.DefaultRates?.Where(t => t.ChangedOn.Date <= dt).OrderByDescending(t => t.ChangedOn).FirstOrDefault() is var t && t is not null)
            {
                if (vacation)
                    return t.VacationRate;
                else
                    return foreman ? t.ForemanRate : t.Rate;
            }
        }
        if (emp.Salaries is not null && emp.Salaries.Count > 0)
        {
            // Salary lookup ignores the foreman and vacation flags and always uses the default
            // jobcode.
            string jc = emp.DefaultJobCodeId;
            decimal? rate = emp.SalaryRate(jc, date);
            if (rate is not null)
                return (decimal)rate;
        }
        return emp.TemplateDefaultRate(loc, date, foreman, vacation);
    }
    /// <summary>
    /// Return matching template.
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="loc">Locator</param>
    /// <returns>Employee's template</returns>
    public static template? Template(this IEmployee emp, ILocator loc)
    {
        var t = emp?.TemplateId;
        if (t.IsEmpty())
            return null;
        // A template id that is set but not in the cache throws instead of returning null, so
        // templates must be loaded before any rate or rule lookup.
        return loc.CacheItem<template>(t) ?? throw new Exception("Template not loaded");
    }
    /// <summary>
    /// Get all codes a user can clock in on.
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="loc">Locator</param>
    /// <returns>All codes this employee can clock in on.</returns>
    public static IEnumerable<jobcode> ClockableCodes(this IEmployee emp, ILocator loc)
    {
        return emp.AllCodes(loc).Where(jc => jc.IsClockable.GetValueOrDefault());
    }
    /// <summary>
    /// Get all jobcodes
    /// </summary>
    /// <param name="emp">Employee</param>
    /// <param name="loc">Locator</param>
    /// <returns>All codes for this employee</returns>
    public static IEnumerable<jobcode> AllCodes(this IEmployee emp, ILocator loc)
    {
        var temp = emp.Template(loc);
        // Union removes duplicates with JobCodeComparer and keeps the first occurrence, so
        // employee codes override template codes.
        var c = emp.Jobcodes?.ToList() ?? Enumerable.Empty<jobcode>();
        if (temp is not null)
        {
            var d = temp.AllCodes(loc);
            c = c.Union(d, new JobCodeComparer());
        }
        return c;
    }
    public static decimal? Rate(this IEmployee emp, ILocator loc, string jobcode,
        DateTime date, bool foreman = false)
    {
        if (emp.Code(jobcode, loc) is jobcode j)
        {
            // A null jobcode rate means the default rate plus the code's offset; if the default
            // rate is null, the sum is null too.
            if (j.Rate(date, foreman) == null)
            {
                // Rate not found, useful for legacy data that includes
                // a rate on the jobcode instead of the employee.
                return emp.DefaultRate(loc, date, foreman) + j.RateOffset;
            }
            else
                return j.Rate(date, foreman);
        }
        return emp.DefaultRate(loc, date, foreman);
    }
    /// <summary>
    /// Should we round when we clock in?
    /// </summary>
    /// <param name="emp">Employee to inquire about</param>
    /// <param name="loc">Full location</param>
    /// <returns>True when rounding first</returns>
    public static bool? RoundFirst(this IEmployee emp, ILocator loc) =>
        emp?.RoundFirst ?? emp?.Template(loc)?.RoundFirst(loc);
    /// <summary>
    /// Should we round when we clock out?
    /// </summary>
    /// <param name="emp">Employee to inquire about</param>
    /// <param name="loc">Full location</param>
    /// <returns>True when rounding last</returns>
    public static bool? RoundLast(this IEmployee emp, ILocator loc)
    {
        if (emp is null)
            return null;
        var t = emp.RoundLast;
        if (t is null)
        {
            return emp?.Template(loc)?.RoundLast(loc);
        }
        else
        {
            return t;
        }
    }
    /// <summary>
    /// Should we round the total when we run reports or payroll?
    /// </summary>
    /// <param name="emp">Employee to inquire about</param>
    /// <param name="loc">Full location</param>
    /// <returns>True when rounding total</returns>
    public static bool? RoundTotal(this IEmployee emp, ILocator loc)
    {
        if (emp is null)
            return null;
        var t = emp.RoundTotal;
        if (t is null)
        {
            return emp?.Template(loc)?.RoundTotal(loc);
        }
        else
        {
            return t;
        }
    }
    /// <summary>
    /// At what value in seconds does the employee overtime rule start
    /// </summary>
    /// <param name="emp">Employee to inquire about</param>
    /// <param name="loc">Full location</param>
    /// <returns>At what value in seconds does the employee overtime rule start</returns>
    public static decimal? OvertimeStarts(this IEmployee emp, ILocator loc)
    {
        if (emp is null)
            return null;
        var t = emp.OvertimeStarts;
        if (t is null)
        {
            return emp?.Template(loc)?.OvertimeStarts(loc);
        }
        else
        {
            return t;
        }
    }
    /// <summary>
    /// At what value in seconds does the employee doubletime rule start.
    /// </summary>
    /// <param name="emp">Employee to inquire about</param>
    /// <param name="loc">Full location</param>
    /// <returns>At what value in seconds does the employee doubletime rule start.</returns>
    public static decimal? decimaltimeStarts(this IEmployee emp, ILocator loc)
    {
        if (emp is null)
            return null;
        var t = emp.decimaltimeStarts;
        if (t is null)
        {
            return emp?.Template(loc)?.decimaltimeStarts(loc);
        }
        else
        {
            return t;
        }
    }
    /// <summary>
    /// Same fallback as the other rules: employee value first, then template.
    /// </summary>
    public static decimal? RoundMinutes(this IEmployee emp, ILocator loc)
    {
        if (emp is null)
            return null;
        var t = emp.RoundMinutes;
        if (t is null)
        {
            return emp?.Template(loc)?.RoundMinutes(loc);
        }
        else
        {
            return t;
        }
    }
    /// <summary>
    /// Get the employee's lunch time.
    /// </summary>
    /// <param name="emp">Employee to inquire about</param>
    /// <param name="loc">Full location</param>
    /// <returns>Employee's lunch time</returns>
    public static TimeSpan? LunchTime(this IEmployee emp, ILocator loc)
    {
        if (emp is null)
            return null;
        var t = emp.LunchTime;
        if (t is null)
        {
            return emp?.Template(loc)?.LunchTime(loc);
        }
        else
        {
            return t;
        }
    }
    /// <summary>
    /// Get the employee's lunch length.
    /// </summary>
    /// <param name="emp">Employee to inquire about</param>
    /// <param name="loc">Full location</param>
    /// <returns>Employee's lunch length</returns>
    public static TimeSpan? LunchLength(this IEmployee emp, ILocator loc) =>
        emp?.LunchLength ?? emp?.Template(loc)?.LunchLength(loc);

    public static jobcode? DefaultJobCode(this IEmployee emp, ILocator loc) =>
        emp.Code(emp.DefaultJobCodeId, loc);

    public static decimal? Rate(this IEmployee emp, ILocator loc, timecard t) =>
        emp.Rate(loc, t.Code, t.TimeIn, t.Foreman);
}
