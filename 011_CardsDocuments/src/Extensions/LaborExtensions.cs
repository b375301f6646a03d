/*
 * Sets vacation pay and workers' comp fields on a timecard, and copies a timecard into Labor and
 * JobLabor records. SetVacationPay first asks whether the card's jobcode accrues vacation. If it
 * does, FindVacRate takes the employee's own vacation rates, or the template's rates when the
 * employee has none, and picks one by the card's TimeIn.
 */
using System;
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents.Extensions;

public static class LaborExtensions
{
    private static vacrate? FindVacRate(this ITimecard tc, ILocator loc)
    {
        employee? e = tc.Employee(loc);
        int ldate = tc.TimeIn.ToLong();
        // Keeps the rates dated at or before the card's TimeIn as converted by ToLong, then takes
        // the last in ascending date order. The most recent rate in effect wins, and the result is
        // null when none qualify.
        return e.GetVacRates(loc)
            .Where(f => f.Date <= ldate)
            .OrderBy(f => f.Date)
            .LastOrDefault();
    }

    public static void UpdateVacationPay(this ITimecard tc)
    {
        // Unlike SetVacationPay, the product is not rounded here.
        tc.VacationPay = tc.VacationRate * tc.AllHours;
    }

    public static void SetWCCode(this ITimecard card, ILocator loc)
    {
        card.WCCode = card.WorkmensCompCode(loc);
        card.WCCodeExempt = card.WorkmensCompCodeExempt(loc);
    }

    /// <summary>
    /// Changes the vacation rate to the one that aligns with the week ending.
    /// </summary>
    /// <param name="tc">Timecard to update.</param>
    /// <param name="loc">Locator</param>
    public static void SetVacationPay(this ITimecard tc, ILocator loc)
    {
        var incVac = tc.Employee(loc)?.IncludeFieldVacation(tc.Code, loc) ?? false;
        // IncludeFieldVacation returns false when the card's code is not among the employee's
        // jobcodes. In that case the card is left unchanged.
        if (tc == null || !incVac)
            return;
        var vr = tc.FindVacRate(loc);
        if (vr is not null)
        {
            tc.VacationRate = vr.Rate;
            tc.VacationPay = (vr.Rate * tc.AllHours).RoundTo(2);
        }
        else
        {
            // Both fields are zeroed when no rate applies, so values from an earlier rate do not
            // remain on the card.
            tc.VacationRate = 0.0M;
            tc.VacationPay = 0.0M;
        }

    }

    /// <summary>
    /// TimeOut falls back to TimeIn for a card that has no clock-out. Hours and costs come from the
    /// adjusted values, and Job is lowercased.
    /// </summary>
    public static Labor CreateLabor(this ITimecard t) => new Labor
    {
        Id = t.Id,
        timecardId = t.Id,
        TimeIn = t.TimeIn,
        TimeOut = t.TimeOut ?? t.TimeIn,
        Rate = t.Rate,
        FirstName = t.FirstName,
        LastName = t.LastName,
        Hours = t.AdjustedHours,
        OtHours = t.AdjustedOtHours,
        DtHours = t.AdjustedDtHours,
        Cost = t.AdjustedCost,
        OtCost = t.AdjustedOtCost,
        DtCost = t.AdjustedDtCost,
        Travel = t.Travel,
        Subs = t.Subs,
        VacationPay = t.VacationPay,
        Code = t.Code,
        Job = t.Job?.ToLower(),
        Department = t.Department,
        WCPay = t.WCPay,
        WCCode = t.WCCode,
        PayDate = t.PayDate.ToDate(),
        TnM = t.TnM
    };

    /// <summary>
    /// Holds the same times, hours and job fields as Labor, but no rate, cost or pay amounts.
    /// </summary>
    public static JobLabor CreateJobLabor(this ITimecard t) => new JobLabor
    {
        Id = t.Id,
        TimeIn = t.TimeIn,
        TimeOut = t.TimeOut ?? t.TimeIn,
        FirstName = t.FirstName,
        LastName = t.LastName,
        Hours = t.AdjustedHours,
        OtHours = t.AdjustedOtHours,
        DtHours = t.AdjustedDtHours,
        Travel = t.Travel,
        Subs = t.Subs,
        Code = t.Code,
        Job = t.Job?.ToLower(),
        Department = t.Department,
        TnM = t.TnM
    };
}
