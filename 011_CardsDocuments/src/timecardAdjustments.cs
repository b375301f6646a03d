/*
 * Works out a time card's regular, overtime and double-time hours and prices them. For clock cards
 * DoCalculation places OtTimeIn and DtTimeIn from the minutes already worked, and the hour steps
 * then measure the spans TimeIn→OtTimeIn, OtTimeIn→DtTimeIn and DtTimeIn→TimeOut. Ticket cards
 * instead split TotalMinutes by the same targets or take TicketHours whole by HoursType.
 * CalculateAllCost then prices the three buckets at the rate, 1.5x and 2x, filling a zero rate
 * from the employee. It also classifies vacation, holiday and show up codes and builds percent
 * premium cards.
 */
using Cards.Documents.Extensions;
using Cards.Documents.Tools;
using DynamicData;
using Calteto.Repository;
using Calteto.Tools;
using System;



namespace Cards.Documents
{
    public static class timecardAdjustments
    {
        /// <summary>
        /// Contains compares exactly, so only these listed spellings count; a mixed case such as
        /// vAcation does not match, and neither list is used for anything but a membership test.
        /// </summary>
        static string[] vacCodes = new string[] { "1001", "vac", "Vac", "VAC", "vacation", "Vacation", "VACATION" };
        static string[] holCodes = new string[] { "2000", "hol", "Hol", "HOL", "holiday", "Holiday", "HOLIDAY" };
        /// <summary>
        /// Cards with ExHours set, such as those made by ApplyPercentPremiumFrom, keep the Cost
        /// they were given and are not repriced here.
        /// </summary>
        public static void CalculateAllCost(this ITimecard tc, ILocator loc)
        {
            // This runs before CalculateCost, whose FixRate only fills a zero rate, so a night
            // card is priced at the night rate even when another rate was already set.
            if (tc.HoursType == Cards.Documents.HoursType.NIGHT)
            {
                tc.ApplyNightRate(loc);
            }

            if (!tc.ExHours)
            {
                tc.CalculateCost(loc);
                tc.CalculateOtCost(loc);
                tc.CalculateDtCost(loc);
            }
        }
        public static void CalculateAllHours(this ITimecard tc)
        {
            tc.CalculateHours();
            tc.CalculateOtHours();
            tc.CalculateDtHours();
        }
        public static void ClearAdjustments(this ITimecard t)
        {
            t.HoursAdjustment = 0.0M;
            t.CostAdjustment = 0.0m;
            t.OtHoursAdjustment = 0.0m;
            t.OtCostAdjustment = 0.0m;
            t.DtHoursAdjustment= 0.0m;
            t.DtCostAdjustment = 0.0m;
        }
        /// <summary>
        /// The copy gets one cost and one hours figure folding in all of the source's adjusted
        /// regular, overtime and double-time values.
        /// </summary>
        public static timecard CreatePercentPremiumAdjustment(this timecard source, decimal percent)
        {
            var target = timecardEX.Copy(source);
            target.ApplyPercentPremiumFrom(source, percent);
            return target;
        }

        /// <summary>
        /// Mutates members. Use only after an instance has been constructed with the Class's Copy() method.
        /// </summary>
        public static void ApplyPercentPremiumFrom(this ITimecard target, ITimecard source, decimal percent)
        {
            target.Rate = percent;//does not matter for calculation really

            // For example, adjusted costs of 200, 60 and 0 at percent 0.10 give a Cost of 26, with
            // the overtime and double-time costs zeroed.
            var cost = source.AdjustedCost + source.AdjustedOtCost + source.AdjustedDtCost;
            target.Cost = cost * percent;
            target.OtCost = 0.0M;
            target.DtCost = 0.0M;

            target.Hours = source.AdjustedHours + source.AdjustedOtHours + source.AdjustedDtHours;
            target.OtHours = 0M;
            target.DtHours = 0M;
            // With ExHours set, DoCalculation only rounds Cost and CalculateAllCost skips
            // repricing, so the premium survives later recalculation.
            target.ExHours = true;
        }

        public static bool IsVacation(this ITimecard t)
        {
            return vacCodes.Contains(t.Code.TrimNull());
        }
        public static bool NotSpecial(this ITimecard t)
        {
            return !(t.IsVacation() || t.IsHoliday() || t.IsShowUp());
        }
        public static bool IsHoliday(this ITimecard t)
        {

            return holCodes.Contains(t.Code.TrimNull());
        }
        /// <summary>
        /// A card counts as show up either by the SHOW code or by its IsShowUp flag, which
        /// TicketCards sets on its show up cards.
        /// </summary>
        public static bool IsShowUp(this ITimecard t)
        {
            return t.Code == "SHOW" || t.IsShowUp;
        }


        /// <summary>
        /// Calculate the "time in" for purposes of Double-Time calculation
        /// </summary>
        /// <param name="previousMinutes">The minutes worked previous to this timecard. This would include any hours on this card and all previously done cards</param>
        public static void CalculateDtTimeIn(this ITimecard tc, int previousMinutes)
        {
            
            // These cards get no double time: putting DtTimeIn at TimeOut leaves a zero span for
            // CalculateDtHours.
            if (tc.ExcludeOTCalc || tc.ForceOt == true || tc.HoursType == HoursType.OT || tc.HoursType == HoursType.REG || tc.HoursType == HoursType.NIGHT)
            {
                tc.DtTimeIn = tc.TimeOut;
                return;
            }
            // Forced or DT-typed cards are double time from their start, so OtTimeIn is pulled
            // back too and no regular or overtime span remains.
            if (tc.ForceDt == true || tc.HoursType == HoursType.DT)
            {
                tc.OtTimeIn = tc.TimeIn;
                tc.DtTimeIn = tc.TimeIn;
                return;
            }
            if (previousMinutes < 0) { previousMinutes = 0; }
            var target = tc.GetDtTargetMinutes();
            // Negative delta is the minutes still left before the double-time target; e.g. 600
            // previous against a 720 target puts DtTimeIn 120 minutes, plus lunch, after TimeIn.
            var delta = previousMinutes - target;
            if (delta >= 0)
            {
                tc.DtTimeIn = tc.TimeIn;
            }
            else
            {
                // When the minutes left before the target reach past this card's adjusted length,
                // double time does not start on this card; for example, 200 minutes left on a
                // 180-minute card puts DtTimeIn at TimeOut.
                if (Math.Abs(delta) < tc.AdjustedTotalMinutes)
                {
                    // Adds lunch minutes as CalculateOtTimeIn does, so the unpaid break does not
                    // count toward the double-time threshold.
                    tc.DtTimeIn = tc.TimeIn.AddMinutes(Math.Abs(delta) + tc.LunchMinutes);
                }
                else
                {
                    tc.DtTimeIn = tc.TimeOut;
                }
            }
            // Keeps OtTimeIn no later than DtTimeIn, so the overtime span never runs backwards; on
            // Sunday the zero double-time target pulls the overtime start back to TimeIn.
            if (tc.OtTimeIn.HasValue == true && tc.DtTimeIn.HasValue == true)
            {
                if (tc.OtTimeIn > tc.DtTimeIn)
                {
                    tc.OtTimeIn = tc.DtTimeIn;
                }
            }
        }
        /// <summary>
        /// Hours go first because the cost steps price the hours just computed.
        /// </summary>
        public static void CalculateHoursCost(this ITimecard tc, ILocator loc)
        {
            tc.CalculateAllHours();
            tc.CalculateAllCost(loc);
        }
        /// <summary>
        /// Calculate the "Time In" for purposes of Over-Time calculation
        /// </summary>
        /// <param name="previousMinutes">The minutes worked previous to this timecard. This would include any hours on this card and all previously done cards</param>
        public static void CalculateOtTimeIn(this ITimecard tc, int previousMinutes)
        {
            // REG, NIGHT and excluded cards never reach overtime; OtTimeIn at TimeOut makes
            // CalculateHours count the whole shift as regular.
            if (tc.ExcludeOTCalc || tc.HoursType == HoursType.REG || tc.HoursType == HoursType.NIGHT)
            {

                tc.OtTimeIn = tc.TimeOut;
                return;
            }
            if (tc.ForceOt == true || tc.HoursType == HoursType.OT)
            {
                tc.OtTimeIn = tc.TimeIn;
                return;
            }
            if (previousMinutes < 0) { previousMinutes = 0; }

            // For example, 300 previous minutes against the 480 target leave 180, and with 30
            // lunch minutes OtTimeIn falls 210 minutes after TimeIn, provided the card runs longer
            // than 180 adjusted minutes.
            var target = tc.GetOtTargetMinutes();
            var delta = previousMinutes - target;
            if (delta >= 0)
            {
                tc.OtTimeIn = tc.TimeIn;
            }
            else
            {
                if (Math.Abs(delta) < tc.AdjustedTotalMinutes)
                {
                    tc.OtTimeIn = tc.TimeIn.AddMinutes(Math.Abs(delta) + tc.LunchMinutes);
                }
                else
                {
                    tc.OtTimeIn = tc.TimeOut;
                }
            }
        }
        /// <summary>
        /// ExHours cards are only rounded. A card with no TimeIn, or a clock card with no TimeOut,
        /// is left as it is.
        /// </summary>
        public static void DoCalculation(this ITimecard tc, int previousMinutes = 0)
        {

            if (tc.ExHours)
            {
                tc.Cost = tc.Cost.RoundTo(2);
                return;
            }

            if (tc.TimeIn != default)
            {
                if(tc.Ticket)
                {
                    tc.AddAdjustingPause();
                    tc.TimeIn = tc.TimeIn.StripSeconds();
                    tc.OtTimeIn = null;
                    tc.DtTimeIn = null;
                    // TimeOut is cleared for ticket cards, so the clock branch below never runs
                    // for them.
                    tc.TimeOut = null;

                    tc.CalculateOtDtHours(previousMinutes);
                    tc.RemoveAdjustingPause();
                }

                if (tc.TimeOut != null)
                {
                    tc.AddAdjustingPause();
                    // Seconds are dropped from all four times so the spans come out in whole
                    // minutes.
                    tc.TimeIn = tc.TimeIn.StripSeconds();
                    tc.OtTimeIn = tc.OtTimeIn.StripSeconds();
                    tc.DtTimeIn = tc.DtTimeIn.StripSeconds();
                    tc.TimeOut = tc.TimeOut.StripSeconds();

                    // Overtime is placed before double time because CalculateDtTimeIn may pull
                    // OtTimeIn back to DtTimeIn.
                    tc.CalculateOtTimeIn(previousMinutes);
                    tc.CalculateDtTimeIn(previousMinutes);
                    tc.CalculateAllHours();
                    tc.RemoveAdjustingPause();
                }
            }
        }
        /// <summary>
        /// Only AUTO or untyped cards are split by the targets; REG, NIGHT, OT and DT cards take
        /// TicketHours whole into one bucket, EXCLUDED zeroes all three, and any other type leaves
        /// the hours unchanged.
        /// </summary>
        public static void CalculateOtDtHours(this ITimecard tc, int previousMinutes)
        {
            if (tc.HoursType == HoursType.AUTO || tc.HoursType==null)
            {
                if (previousMinutes < 0) { previousMinutes = 0; }
                // Overtime may not start after double time, as in CalculateDtTimeIn; on Sunday both
                // start at once.
                var otTarget = Math.Min(tc.GetOtTargetMinutes(), tc.GetDtTargetMinutes());
                var dtTarget = tc.GetDtTargetMinutes();
                var totalMinutes = tc.TotalMinutes;
                // Trace for a weekday, non-FIELD card with 360 previous and 180 card minutes:
                // targets 480 and 720 give diff -60, so regular becomes 120 minutes, double time 0
                // and overtime 60, that is 2, 1 and 0 hours.
                var diff = otTarget - totalMinutes - previousMinutes;

                //still has hours until reach OT
                if (diff >= 0)
                {
                    diff = totalMinutes;
                }
                //diff could be positive, but still is OT to start
                else
                {
                    // Only the part up to the overtime target is regular; none if previous minutes
                    // already passed it.
                    diff = Math.Max(otTarget - previousMinutes, 0);
                }
                // The double-time minutes are the part of this card past the double-time target;
                // on Sunday the target is 0, so the whole card becomes double time and regular and
                // overtime are 0.
                var dtDiff = previousMinutes + totalMinutes - Math.Max(dtTarget, previousMinutes);
                if (dtDiff < 0) {dtDiff = 0;}
                // Overtime is this card's minutes above the OT target less those already counted as
                // double time.
                var otDiff = previousMinutes + totalMinutes - Math.Max(otTarget, previousMinutes) - dtDiff;
                if(otDiff < 0) {otDiff = 0;}
                tc.Hours = (decimal)diff / 60M;
                tc.OtHours = (decimal)otDiff / 60M;
                tc.DtHours = (decimal)dtDiff / 60M;
                return;
            }
               
            if(tc.HoursType==HoursType.REG || tc.HoursType == HoursType.NIGHT)
            {
                tc.Hours = tc.TicketHours;
                tc.OtHours = 0.0m;
                tc.DtHours = 0.0m;
                return;
            }
            if(tc.HoursType == HoursType.OT)
            {
                tc.Hours = 0.0m;
                tc.OtHours = tc.TicketHours;
                tc.DtHours = 0.0m;
                return;
            }
            if (tc.HoursType == HoursType.DT)
            {
                tc.Hours = 0.0m;
                tc.OtHours = 0.0m;
                tc.DtHours = tc.TicketHours;
                return;
            }
            if(tc.HoursType == HoursType.EXCLUDED)
            {
                tc.Hours = 0.0m;
                tc.OtHours = 0.0m;
                tc.DtHours = 0.0m;
            }
        }
        public static bool IncludeTotalMinutesCalculation(this ITimecard tc)
        {
            if( tc.HoursType == null ||
                tc.HoursType == HoursType.AUTO ||
                tc.HoursType == HoursType.REG ||
                tc.HoursType == HoursType.NIGHT)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Saturday turns to double time after 8 hours and Sunday from the first minute. Other days
        /// use 10 hours for the exact department text FIELD and 12 hours otherwise; ExcludeOTCalc
        /// drops the weekend rules.
        /// </summary>
        public static int GetDtTargetMinutes(this ITimecard tc)
        {
            if(tc.DayOfWeek==DayOfWeek.Saturday && !tc.ExcludeOTCalc)
            {
                return 480;
            }
            if(tc.DayOfWeek==DayOfWeek.Sunday && !tc.ExcludeOTCalc)
            {
                return 0;//all dt after midnight
            }
            return tc.Department == "FIELD" ? 600 : 720;
        }
        /// <summary>
        /// Saturday is overtime from the first minute; every other day, or a card with
        /// ExcludeOTCalc, starts overtime after 8 hours.
        /// </summary>
        public static int GetOtTargetMinutes(this ITimecard tc)
        {
            if (tc.DayOfWeek == DayOfWeek.Saturday && !tc.ExcludeOTCalc)
            {
                return 0;
            }
            
            return 480;

        }
        /// <summary>
        /// Zero's out seconds and milliseconds.
        /// </summary>
        /// <returns>A DateTime missing seconds and milliseconds</returns>
        public static DateTime StripSeconds(this DateTime time)
        {
            // A value whose seconds are already zero is returned as is, keeping its milliseconds
            // and Kind. A rebuilt value has no milliseconds and an Unspecified Kind.
            if (time.Second == 0)
                return time;
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
        }
        public static DateTime? StripSeconds(this DateTime? ntime)
        {
            if (ntime == null)
                return null;
            var time = ntime ?? new DateTime();
            return time.StripSeconds();
        }

        /// <summary>
        /// Hours and rate are each rounded to two places before multiplying; for example, 8 hours
        /// at 25.00 cost 200.00.
        /// </summary>
        static void CalculateCost(this ITimecard tc, ILocator loc)
        {
            // FixRate only fills a zero rate, so a rate already on the card, including a night
            // rate, is kept.
            tc.FixRate(loc);
            tc.CostAdjustment = 0.0m;
            var hrs = tc.AdjustedHours.RoundTo(2);
            var rate = tc.Rate.RoundTo(2);

            var cost = (hrs * rate);
            tc.Cost = cost.RoundTo(2);
        }
        static void CalculateOtCost(this ITimecard tc, ILocator loc)
        {
            tc.FixRate(loc);
            tc.OtCostAdjustment = 0.0m;
            var ohrs = tc.AdjustedOtHours.RoundTo(2);
            // The overtime rate is the rounded rate times 1.5, rounded again; for example, 25.00
            // gives 37.50, so 2 overtime hours cost 75.00.
            var ratex15 = (tc.Rate.RoundTo(2) * 1.5M).RoundTo(2);
            var cost = (ohrs * ratex15);
            tc.OtCost = cost.RoundTo(2);

        }
        static void CalculateDtCost(this ITimecard tc, ILocator loc)
        {
            tc.FixRate(loc);
            tc.DtCostAdjustment = 0.0m;
            var dhrs = tc.AdjustedDtHours.RoundTo(2);
            var ratex2 = (tc.Rate.RoundTo(2) * 2M).RoundTo(2);
            var cost = (dhrs * ratex2);
            tc.DtCost = cost.RoundTo(2);

        }
        static void ApplyNightRate(this ITimecard tc, ILocator loc)
        {
            // With no employee found the rate is left alone; an employee with no night rate sets
            // it to zero.
            var emp = tc.Employee(loc);
            if (emp != null)
            {
                tc.Rate = emp.NightRate(loc, tc) ?? 0.0m;
            }
        }
        static void CalculateDtHours(this ITimecard tc)
        {
            tc.DtHoursAdjustment = 0.0m;
            // On a clock card, double time is the DtTimeIn to TimeOut span. On a ticket card,
            // hours change here only for the DT type.
            if (tc.Ticket == false)
            {
                if (tc.DtTimeIn != null && tc.TimeOut != null)
                {


                    tc.DtHours = (decimal)((tc.TimeOut - tc.DtTimeIn).Value.TotalHours.RoundTo(2));
                }
                else
                {
                    tc.DtHours = 0.0m;
                }
            }
            else
            {
                if (tc.HoursType == HoursType.DT)
                {
                    tc.Hours = 0.0m;
                    tc.OtHours = 0.0m;
                    tc.DtHours = tc.TicketHours;
                }
            }
        }
        static void CalculateHours(this ITimecard tc)
        {

            tc.HoursAdjustment = 0.0m;
            if (tc.Ticket == false)
            {
                // Regular hours end at the first of OtTimeIn, DtTimeIn and TimeOut; with none set
                // they run up to the local current time.
                var outtime = tc.OtTimeIn ?? tc.DtTimeIn ?? tc.TimeOut ?? DateTime.Now;
                tc.Hours = (decimal)((outtime - tc.TimeIn).TotalHours.RoundTo(2));
            }
            else
            {
                // When CalculateAllHours runs on a ticket card of these types, all ticket hours
                // become regular and any split made by CalculateOtDtHours is replaced.
                if( tc.HoursType == HoursType.AUTO ||
                    tc.HoursType == HoursType.REG ||
                    tc.HoursType == HoursType.NIGHT)
                {
                    tc.Hours = tc.TicketHours;
                    tc.OtHours = 0.0m;
                    tc.DtHours = 0.0m;
                }
            }
        }
        static void CalculateOtHours(this ITimecard tc)
        {
            tc.OtHoursAdjustment = 0.0m;
            if (tc.Ticket == false)
            {
                // Overtime ends where double time starts, or at TimeOut when there is no double
                // time.
                var outtime = tc.DtTimeIn ?? tc.TimeOut;
                if (outtime != null && tc.OtTimeIn != null)
                {
                    tc.OtHours = (outtime.Value - tc.OtTimeIn.Value).TotalHours().RoundTo(2);
                }
                else
                {
                    tc.OtHours = 0.0m;
                }
            }
            else
            {
                // On DT-typed ticket cards this puts TicketHours into OtHours; CalculateDtHours,
                // run next by CalculateAllHours, then moves them to DtHours.
                if( tc.HoursType == HoursType.DT)
                {
                    tc.Hours = 0.0m;
                    tc.OtHours = tc.TicketHours;
                    tc.DtHours = 0.0m;
                }

            }
        }
        static void FixRate(this ITimecard tc, ILocator loc)
        {
            var emp = tc.Employee(loc);
            // Only a zero rate is filled, and only when the employee is found. Night cards take
            // the night rate and others the rate for the card's code at TimeIn; a null lookup
            // becomes zero.
            if (tc.Rate == 0.0m && emp != null)
                tc.Rate = (tc.HoursType == HoursType.NIGHT ? emp.NightRate(loc, tc) : emp.Rate(loc, tc.Code, tc.TimeIn)) ?? 0.0m;
        }
    
       
    }
}
