using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Documents.Extensions;
using Cards.Documents.Tools;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Documents.Payroll {

    public static class TimeCardPrecessorExtensions
    {
        /// <summary>
        /// Checks if shift is eligible for 1/2 hour lunch.
        /// </summary>
        /// <returns>bool</returns>
        public static bool IsLunchWorthy(this ITimecard tc, ILocator loc)
        {
            if (tc.ExHours)
                return false;
            var tm = tc.Employee(loc);
            // if timecard started before lunch in and ended after lunch out
            if (tc.TimeIn <= tc.LunchTimeIn(loc)
                && tc.TimeOut >= tc.LunchTimeOut(loc))
                return true;
            // if timecard ended between lunch in and out
            if (tc.TimeOut >= tc.LunchTimeIn(loc)
                && tc.TimeOut <= tc.LunchTimeOut(loc))
                return true;
            // if clocked in during lunch
            if (tc.TimeIn >= tc.LunchTimeIn(loc)
                && tc.TimeIn <= tc.LunchTimeOut(loc))
                return true;
            // if clocked in after lunch in and out before lunch out
            if (tc.TimeIn >= tc.LunchTimeIn(loc)
                && tc.TimeOut <= tc.LunchTimeOut(loc))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the lunch time in for an IEmployee.
        /// </summary>
        /// <returns>DateTime</returns>
        public static DateTime LunchTimeIn(this ITimecard tc, ILocator loc)
        {
            var tm = tc.Employee(loc);
            // The fallback is 11:00; it applies only when the employee has no lunch time set.
            var defaultLunchTime = new TimeSpan(11, 0, 0);
            // The lunch window is anchored to the date of TimeIn, so a shift crossing midnight is
            // checked against the first day's lunch.
            return tc.TimeIn.Date + (tm.LunchTime(loc) ?? defaultLunchTime);
        }
        /// <summary>
        /// Returns the time the lunch will be out for an IEmployee.
        /// </summary>
        /// <returns>DateTime</returns>
        public static DateTime LunchTimeOut(this ITimecard tc, ILocator loc)
        {
            var tm = tc.Employee(loc);
            // The lunch length defaults to 30 minutes. For example, with no settings the window is
            // 11:00 to 11:30.
            return tc.LunchTimeIn(loc) + (tm.LunchLength(loc) ?? new TimeSpan(0, 30, 0));
        }

        /// <summary>
        /// Returns true if any of the time shifts are marked as no lunch.
        /// </summary>
        /// <returns>bool</returns>
        public static bool NoLunch(this IEnumerable<timecardVM> cards)
        {
            return cards.Any(t => t.BreakType == BreakType.NOLUNCH);
        }
        /// <summary>
        /// Returns time entries excluding ExHours.
        /// </summary>
        /// <returns>IEnumerable<timecardVM></returns>
        public static IEnumerable<timecardVM> CleanTime(this IEnumerable<timecardVM> time)
        {
            return time.Where(tc => !tc.ExHours);
        }

        /// <summary>
        /// Rounds timecard TimeOut to 15 minutes, removes timecard if 
        /// TimeIn is after the rounded  TimeOut. Should only be used on timecards
        /// with a valid TimeOut.
        /// </summary>
        /// <returns>bool</returns>
        public static bool RoundEnd(this ITimecard time)
        {
            var roundAmount = 0;
            // A card with no TimeOut is left untouched and reported as fine.
            if (time.TimeOut == null)
                return true;
            var tin = time.TimeIn;
            var tout = (DateTime)time.TimeOut;

            // Time clocked out rounding.
            roundAmount = tout.Minute % 15;
            if (roundAmount > 8)
            {
                var amount = 15 - roundAmount;
                tout = tout.AddMinutes(amount);
            }
            else
            {
                tout = tout.AddMinutes(roundAmount * -1);
            }
            // If rounding pulls TimeOut before TimeIn, the card is marked deleted and left
            // unrounded, and false tells the caller to move on to the earlier shift.
            if (tout < tin)
            {
                time.IsDeleted = true;
                return false;
            }
            time.TimeOut = tout;
            return true;
        }

        /// <summary>
        /// Rounds timecard TimeIn to 15 minutes.
        /// </summary>
        public static bool RoundStart(this ITimecard time)
        {
            var roundAmount = 0;
            // Seconds are dropped before rounding, so the minute remainder alone decides the
            // direction.
            var tin = timecardAdjustments.StripSeconds(time.TimeIn);
            var tout = time.TimeOut;
            // Time clocked in rounding.
            roundAmount = tin.Minute % 15;
            if (roundAmount > 8)
            {
                var amount = 15 - roundAmount;
                tin = tin.AddMinutes(amount);
            }
            else
            {
                tin = tin.AddMinutes(roundAmount * -1);
            }
            // The rounded start is only compared against an existing TimeOut; an open card always
            // accepts its rounded start.
            if (tout != null)
            {
                if (tout < tin)
                {
                    time.IsDeleted = true;
                    return false;
                }
            }
            time.TimeIn = tin;
            return true;
        }

        /// <summary>
        /// zero out hourly adjustments
        /// </summary>
        public static void ClearHourAdj(this IEnumerable<timecardVM> time)
        {
            foreach (var tc in time)
                tc.HoursAdjustment = new decimal? (0.0m);
        }
        /// <summary>
        /// zero out ot adjustments
        /// </summary>
        public static void ClearOTHourAdj(this IEnumerable<timecardVM> time)
        {
            foreach (var tc in time)
                tc.OtHoursAdjustment = new decimal? (0.0m);
        }



        /// <summary>
        /// Sums the daily hours for the shifts.
        /// </summary>
        public static decimal DailyAdjustedHours(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.AdjustedHours);
        }
        /// <summary>
        /// Sums the daily Ot hours for the shifts.
        /// </summary>
        public static decimal DailyAdjustedOtHours(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.AdjustedOtHours);
        }
        /// <summary>
        /// Sums the daily Dt hours for the shifts.
        /// </summary>
        public static decimal DailyAdjustedDtHours(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.AdjustedDtHours);
        }
        /// <summary>
        /// Sums the daily Hours(in minutes) for the shifts.
        /// </summary>
        public static int DailyMinutes(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.RegMinutes);
        }
        /// <summary>
        /// Sums the daily Ot Hours(in minutes) for the shifts.
        /// </summary>
        public static int DailyOtMinutes(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.OtMinutes);
        }
        /// <summary>
        /// Sums the daily Dt Hours(in minutes) for the shifts.
        /// </summary>
        public static int DailyDtMinutes(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.DtMinutes);
        }
        /// <summary>
        /// Sums the daily (Reg)hours for the shifts.
        /// </summary>
        public static decimal DailyHours(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.Hours);
        }
        /// <summary>
        /// Sums the daily Ot hours for the shifts.
        /// </summary>
        public static decimal DailyOtHours(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.OtHours);
        }
        /// <summary>
        /// Sums the daily Dt hours for the shifts.
        /// </summary>
        public static decimal DailyDtHours(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.DtHours);
        }
        /// <summary>
        /// Sums the daily Adjusted(reg) Cost.
        /// </summary>
        public static decimal DailyCalcCost(this IEnumerable<IGrouping<decimal, timecardVM>> rates)
        {
            Func<timecardVM, decimal> func = (tc => tc.AdjustedHours);
            return CalcCost(rates, func);
        }
        /// <summary>
        /// Sums the daily Adjusted OT Cost.
        /// </summary>
        public static decimal DailyCalcOtCost(this IEnumerable<IGrouping<decimal, timecardVM>> rates)
        {
            Func<timecardVM, decimal> func = (tc => tc.AdjustedOtHours);
            // Overtime is paid at 1.5 times the rate.
            return CalcCost(rates, func, 1.5m);
        }
        /// <summary>
        /// Sums the daily Adjusted Dt Cost.
        /// </summary>
        public static decimal DailyCalcDtCost(this IEnumerable<IGrouping<decimal, timecardVM>> rates)
        {
            Func<timecardVM, decimal> func = (tc => tc.AdjustedDtHours);
            // Double time is paid at 2 times the rate.
            return CalcCost(rates, func, 2.0m);
        }
        /// <summary>
        /// Calculates PayRate Costs for the day.
        /// </summary>
        public static decimal CalcCost(this IEnumerable<IGrouping<decimal, timecardVM>> groupedRates, Func<timecardVM, decimal> hoursSumFunction, decimal multiplier = 1.0m, bool adjusted = true)
        {
            decimal sum = 0.0m;
            foreach(var rateGroup in groupedRates)
            {
                var groupHours = rateGroup.Sum(hoursSumFunction);

                var rate = rateGroup.Key.RoundTo(2);
                var adjrate = (rate * multiplier).RoundTo(2);
                sum += (groupHours * adjrate).RoundTo(2);
            }
            
            return sum;
        }

        /// <summary>
        /// Sums the daily calulated cost(reg) factoring in adjustments.
        /// </summary>
        public static decimal DailyCleanCost(this IEnumerable<timecardVM> time, bool adjusted = false)
        {
            if (adjusted)
            {
                return time.CleanTime().Sum(tc => tc.AdjustedCost);
            }
            else
            {
                return time.CleanTime().Sum(tc => tc.Cost);
            }
        }
        /// <summary>
        /// Sums the daily calulated OT cost factoring in adjustments.
        /// </summary>
        public static decimal DailyCleanOtCost(this IEnumerable<timecardVM> time, bool adjusted = false)
        {
            if (adjusted)
            {
                return time.CleanTime().Sum(tc => tc.AdjustedOtCost);
            }
            else
            {
                return time.CleanTime().Sum(tc => tc.OtCost);
            }
        }
        /// <summary>
        /// Sums the daily calulated Dt cost factoring in adjustments.
        /// </summary>
        public static decimal DailyCleanDtCost(this IEnumerable<timecardVM> time, bool adjusted = false)
        {
            if (adjusted)
            {
                return time.CleanTime().Sum(tc => tc.AdjustedDtCost);
            }
            else
            {
                return time.CleanTime().Sum(tc => tc.DtCost);
            }
        }

        /// <summary>
        /// Round Start time for shifts in order, zeroing hours until inial clock in is eligible
        /// </summary>
        public static void RoundFirstHours(this IEnumerable<timecardVM> sortedtime, bool adjusting = false)
        {
            try
            {
                // Only the first card gets a pause when adjusting is false. Later cards always get
                // one because they replace a card that was zeroed.
                var enumerator = sortedtime.GetEnumerator();
                enumerator.MoveNext();
                var time = enumerator.Current;
                if (time != null)
                {
                    var tc = time;
                    if (adjusting)
                        tc.AddAdjustingPause();
                    bool continu = false;
                    while (!continu)
                    {
                        // Cards are walked forward until one rounds its start without crossing its
                        // TimeOut. Each failed card is zeroed and dropped from consideration.
                        if (!tc.RoundStart())
                        {
                            tc.ZeroOut();
                            tc.RemoveAdjustingPause();

                            enumerator.MoveNext();
                            tc = enumerator.Current;
                            // This relies on Current being null past the end, which holds for a
                            // reference-type list enumerator.
                            if (tc == null)
                            {
                                break;
                            }
                            tc.AddAdjustingPause();
                        }
                        else
                        {
                            continu = true;
                        }
                    }
                    tc?.RemoveAdjustingPause();
                }
            }
            catch (Exception ex)
            {
                // Failures are reported and swallowed, so rounding may stop part way.
                ErrorServiceFactory.Current.SendAsync(ex);
            }
        }
        /// <summary>
        /// Round end time for shifts in reverse order zeroing hours until a valid clock out (TimeOut)
        /// is eligible.
        /// </summary>
        public static void RoundLastHours(this IEnumerable<timecardVM> sortedtime, bool adjusting = false)
        {
            try
            {
                // The list is reversed so the latest shift is tried first. A copy is taken before
                // ZeroOut runs on the cards.
                var enumerator = sortedtime.Reverse().ToList();
                var time = enumerator.FirstOrDefault();
                if (time != null)
                {
                    var tc = time;
                    if (adjusting)
                        tc.AddAdjustingPause();
                    foreach(var time2 in enumerator)
                    {
                        time2.AddAdjustingPause();
                        // A card with no TimeOut counts as success here, which stops the walk.
                        if (time2.RoundEnd())
                        {
                            tc = time2;
                            break;
                        }
                        else
                        {
                            time2.ZeroOut();
                            time2.RemoveAdjustingPause();
                        }
                    }
                    tc?.RemoveAdjustingPause();
                    if (adjusting)
                        time.RemoveAdjustingPause();
                }
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
        }

        /// <summary>
        /// Rounds onsite office workers end time for shifts, zeroing hours until last shift occurs after
        /// 8 non lunch hours.
        /// </summary>
        public static void RoundOffice(this IEnumerable<timecardVM> sortedtime)
        {
            // Rounding works on the total minutes of the day rather than on the clock-out minute,
            // so the day total lands on a quarter hour.
            var enumerator = sortedtime.Reverse().GetEnumerator();
            var cont = false;
            while(!cont)
            {
                DateTime tout;
                if (!enumerator.MoveNext())
                    break;
                var time = enumerator.Current;
                // A missing TimeOut on the latest remaining shift ends the rounding with nothing
                // changed.
                if(time?.TimeOut != null)
                    tout = (DateTime)time.TimeOut;
                else
                    return;
                
                // At 8 minutes or more the time rounds up, unlike RoundStart and RoundEnd where 8
                // rounds down. For example, 487 total minutes leave 7, so TimeOut moves back 7
                // minutes.
                var roundAmount = sortedtime.DailyAllMinutes() % 15;
                if(roundAmount >= 8)
                {
                    var amount = 15 - roundAmount;
                    time.TimeOut = tout.AddMinutes(amount);
                    cont = true;
                }
                else
                {
                    time.TimeOut = tout.AddMinutes(roundAmount * -1);
                    cont = true;
                }

                // When rounding pushes TimeOut before TimeIn, that shift is zeroed and the loop
                // retries on the previous shift.
                if (time.TimeOut < time.TimeIn)
                {
                    time.ZeroOut();
                    cont = false;
                }
            }
        }


        /// <summary>
        /// Sums the daily Minutes from all shifts.
        /// </summary>
        public static int DailyAllMinutes(this IEnumerable<timecardVM> time)
        {
            return time.CleanTime().Sum(tc => tc.RegMinutes + tc.OtMinutes + tc.DtMinutes);
        }

        /// <summary>
        /// Removes lunch from eligible shifts.
        /// </summary>
        public static void RemoveLunch(this IEnumerable<timecardVM> time, ILocator loc, bool adjusting = false)
        {
            // Nothing is deducted when a lunch is already recorded or any shift is marked NOLUNCH.
            if(time.LunchTaken() || time.NoLunch())
                return;
            var tcs = time.LunchShifts(loc).ToList();
            foreach (var shift in tcs)
            {
                if (adjusting)
                    shift.AddAdjustingPause();
                shift.RemoveLunch(loc);
                if (adjusting)
                    shift.RemoveAdjustingPause();
            }
        }

        /// <summary>
        /// Returns true if any shift has a payroll recognized lunch value.
        /// </summary>
        public static bool LunchTaken(this IEnumerable<timecardVM> time)
        {
            return time.Any(t => t.BreakType == BreakType.LUNCH || t.Lunch > 0.0m);
        }

        /// <summary>
        /// Returns all shifts eligible for for lunch deduction.
        /// </summary>
        /// <returns>IEnumerable<timecardVM></returns>
        public static IEnumerable<timecardVM> LunchShifts(this IEnumerable<timecardVM> time, ILocator loc)
        {
            return time.Where(t => t.IsLunchWorthy(loc));
        }

        /// <summary>
        /// Deducts lunch from Time(if needed).  Assumes to only be used on shifts deemed lunchworthy.
        /// </summary>
        public static void RemoveLunch(this ITimecard tc, ILocator loc)
        {
            // A shift that fully spans the lunch window loses the whole lunch length. Like the
            // partial cases, it recalculates hours and cost here.
            if (tc.TimeIn < tc.LunchTimeIn(loc) && tc.TimeOut > tc.LunchTimeOut(loc))
            {
                tc.Lunch = (tc.LunchTimeOut(loc) - tc.LunchTimeIn(loc)).TotalHours();
                tc.CalculateHoursCost(loc);
                return;
            }
            // The shift ends inside lunch, so only the overlap from lunch start to TimeOut is
            // deducted.
            if (tc.TimeIn < tc.LunchTimeIn(loc) && tc.TimeOut > tc.LunchTimeIn(loc) && tc.TimeOut <= tc.LunchTimeOut(loc))
            {
                tc.Lunch = ((DateTime)tc.TimeOut - tc.LunchTimeIn(loc)).TotalHours();
                tc.CalculateHoursCost(loc);
                return;
            }
            // The shift starts inside lunch, so the overlap from TimeIn to lunch end is deducted.
            if (tc.TimeIn >= tc.LunchTimeIn(loc) && tc.TimeIn < tc.LunchTimeOut(loc) && tc.TimeOut > tc.LunchTimeOut(loc))
            {
                tc.Lunch = (tc.LunchTimeOut(loc) - tc.TimeIn).TotalHours();
                tc.CalculateHoursCost(loc);
                return;
            }
            // A shift lying entirely inside the lunch window is zeroed.
            if (tc.TimeIn >= tc.LunchTimeIn(loc) && tc.TimeOut <= tc.LunchTimeOut(loc))
            {
                tc.ZeroOut();
                return;
            }
        }

        /// <summary>
        /// Adds Vacation time to an IEmployee timecard.
        /// </summary>
        public static IEnumerable<timecard> FillVacation(this IEnumerable<timecardVM> day, ILocator loc)
        {
            IList<timecard> cards = new List<timecard>();
            var total = day.TotalHours();
            // Filling happens only when the day totals under 8 hours. The gaps 06:00 to the first
            // start and the last end to 14:30 are each filled with code 1001, and the sum is not
            // capped at 8.
            if (total < 8)
            {
                var times = day.OrderBy(t => t.TimeIn).ToList();
                var firstCard = times.FirstOrDefault();
                var lastCard = times.LastOrDefault();
                if (firstCard != null)
                {
                    // Before shift put in shift from 6:00 am to the start of the shift.
                    var starttime = firstCard.TimeIn;
                    if (starttime.TimeOfDay > new TimeSpan(6, 0, 0))
                    {
                        var day6 = firstCard.TimeIn.Date.AddHours(6);
                        var hours = (firstCard.TimeIn - day6).TotalHours();
                        var card = timecard.Create(loc, day6, firstCard.WeekEndingDate.ToDate(), hours, firstCard.Employee(loc), "1001");
                        cards.Add(card);
                    }
                }
                if (firstCard != null && lastCard != null)
                {
                    if (firstCard.TimeOut != null && lastCard.TimeOut != null)
                    {
                        if (lastCard.TimeOut?.TimeOfDay < new TimeSpan(14, 30, 0))
                        {
                            var starttime = (DateTime)lastCard.TimeOut;
                            // 14:30 is taken on the date of the first card's TimeOut.
                            var day1430 = ((DateTime)firstCard.TimeOut).Date.AddHours(14.5);
                            var hours = (day1430 - starttime).TotalHours();
                            var card = timecard.Create(loc, starttime, firstCard.WeekEndingDate.ToDate(), hours, firstCard.Employee(loc), "1001");
                            cards.Add(card);
                        }
                    }
                }
            }
            return cards;
        }

        /// <summary>
        /// Fills out office worker vacation time from the end of the last shift up to 8 hours for the day.
        /// </summary>
        public static IEnumerable<timecard> FillOfficeVacation(this IEnumerable<timecardVM> day, ILocator loc)
        {
            IList<timecard> cards = new List<timecard>();
            var total = day.TotalHours();
            if (total < 8m)
            {
                var times = day.OrderBy(t => t.TimeIn).ToList();
                var firstCard = times.FirstOrDefault();
                var lastCard = times.LastOrDefault();
                if (lastCard?.TimeOut != null)
                {
                    var lastTimeOut = (DateTime)lastCard.TimeOut;
                    // The fill tops the day up to exactly 8 hours, starting at the last TimeOut.
                    // For example, 6.5 hours worked gives a 1.5 hour card.
                    var hours = (8m - total);
                    var card = timecard.Create(loc, lastTimeOut, firstCard.WeekEndingDate.ToDate(), hours, firstCard.Employee(loc), "1001");
                    cards.Add(card);
                }
            }
            return cards;
        }
        /// <summary>
        /// Corrects shifts with missing Out Times.
        /// </summary>
        public static void FixTimeOut(this IEnumerable<timecardVM> time)
        {
            var orderedtimes = time.OrderBy(t => t.TimeIn).ToList();
            for (var i = 0; i < orderedtimes.Count; i++)
            {
                var tc = orderedtimes[i];
                if (tc.TimeOut == null)
                {
                    // An open shift borrows the next shift's TimeIn. The last shift stays open if
                    // it has no TimeOut.
                    if (i + 1 < orderedtimes.Count)
                    {
                        var nexttc = orderedtimes[i + 1];
                        tc.TimeOut = nexttc.TimeIn;
                    }
                }
            }
        }

        /// <summary>
        /// Totals a days hours.
        /// </summary>
        public static decimal TotalHours(this IEnumerable<timecardVM> time)
        {
            return time.Sum(t => t.TotalHours);
        }

        /// <summary>
        /// Returns a list of the shifts grouped by day.
        /// </summary>
        public static IEnumerable<IGrouping<DateTime, timecardVM>> Days(this IEnumerable<timecardVM> time)
        {
            // Shifts are grouped by the calendar date of TimeIn, so an overnight shift counts
            // toward its starting day.
            return time.GroupBy(t => t.TimeIn.Date);
        }

        /// <summary>
        /// Processes a days worth of timecards into a AdjustmentResult.
        /// </summary>
        public static AdjustmentResult Process(this IEnumerable<timecardVM> time, ILocator loc)
        {
            var p = new TimeCardProcessor(loc);
            return p.Process(time);
        }
        /// <summary>
        /// Gets the department number for a timeclock entry.
        /// </summary>
        public static int DepartmentNumber(this ITimecard t)
        {
            return DepartmentNumber(t.Department);
        }
        /// <summary>
        /// Gets the department number for departments.
        /// </summary>
        public static int DepartmentNumber(string dep)
        {
            // The match is exact and case-sensitive. Any other value, including null, maps to 0.
            return dep switch
            {
                "SHOP" => 1,
                "FIELD" => 2,
                "OFFICE" => 3,
                _ => 0,
            };
        }
        /// <summary>
        /// Clears all adjustments on the supplied list of shifts.
        /// </summary>
        public static void ClearAdjustments(this IEnumerable<timecardVM> time)
        {
            foreach (var tc in time)
            {
                tc.ClearAdjustments();
            }
        }
    }
}
