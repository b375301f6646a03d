using Cards.Documents.Extensions;
using System.Collections.Generic;
using System.Linq;
using Calteto.Services;
using Calteto.Repository;
using Calteto.Tools;
using System;

namespace Cards.Documents.Payroll
{
    /// <summary>
    /// Handles the processing of employee time cards, including adjustment and clean time calculation.
    /// Use an instance of this class to adjust a batch of employee time.
    /// </summary>
    public class TimeCardProcessor
    {
        private ILocator loc;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCardProcessor" /> class with the specified locator.
        /// </summary>
        /// <param name="loc">The locator.</param>
        public TimeCardProcessor(ILocator loc)
        {
            this.loc = loc;
        }

        /// <summary>
        /// Processes the specified time cards.
        /// </summary>
        /// <param name="cards">The time cards.</param>
        /// <returns>The result.</returns>
        public AdjustmentResult Process(IEnumerable<timecardVM> cards)
        {
            AdjustmentResult result = new AdjustmentResult();
            var groups = cards.GroupBy(c => c.EmployeeId);
            foreach (var card in groups)
            {
                timecardVM demo = card.First();
                // Processing stops on the first employee who cannot be resolved. Results merged
                // from earlier employees are not returned.
                var emp = demo.Employee(this.loc) ??
                    throw new InvalidOperationException($"Employee {(demo.FirstName + " " + demo.LastName).Trim()} ({card.Key}) is not loaded, so their time cards cannot be processed.");
                AdjustmentResult res = ProcessEmployee(emp, card);
                result.Merge(res);
            }
            return result;
        }

        /// <summary>
        /// Processes the employee.
        /// </summary>
        /// <param name="emp">The emp.</param>
        /// <param name="cards">The cards.</param>
        /// <returns>The result.</returns>
        private AdjustmentResult ProcessEmployee(IEmployee emp, IEnumerable<timecardVM> cards)
        {
            AdjustmentResult result = new AdjustmentResult();
            var weeks = cards.GroupBy(c => c.WeekEndingDate);
            foreach (var card in weeks)
            {
                AdjustmentResult res = ProcessWeek(emp, card);
                result.Merge(res);
            }
            return result;
        }

        /// <summary>
        /// Processes the week.
        /// </summary>
        /// <param name="emp">The emp.</param>
        /// <param name="cards">The cards.</param>
        /// <returns>The result.</returns>
        private AdjustmentResult ProcessWeek(IEmployee emp, IEnumerable<timecardVM> cards)
        {
            AdjustmentResult result = new AdjustmentResult();
            // Cards are grouped by the calendar date of TimeIn, so a shift that crosses midnight
            // stays on the day it started.
            var days = cards.GroupBy(c => c.TimeIn.Date);
            foreach (var card in days)
            {
                AdjustmentResult res = ProcessDay(emp, card);
                result.Merge(res);
            }
            // After every day has been adjusted, costs are reconciled again across the whole week.
            // The adjusted flag tells the clean-cost sums to use the adjusted values.
            var cleantime = cards.CleanTime();
            ReAdjustCost(emp, cleantime, true);
            return result;
        }

        /// <summary>
        /// Processes the day.
        /// </summary>
        /// <param name="emp">The emp.</param>
        /// <param name="cards">The cards.</param>
        /// <returns>The result.</returns>
        private AdjustmentResult ProcessDay(IEmployee emp, IEnumerable<timecardVM> cards)
        {
            AdjustmentResult result = new AdjustmentResult();
            // Earlier adjustments are cleared so that reprocessing starts from raw times rather
            // than stacking adjustments.
            cards.ClearAdjustments();
            Adjust(emp, cards);
            result.AddCurrentItems(cards);
            return result;
        }

        /// <summary>
        /// Adjusts the specified employee.
        /// </summary>
        /// <param name="emp">The emp.</param>
        ///  <param name="cards">The cards.</param>
        public void Adjust(IEmployee emp, IEnumerable<timecardVM> cards)
        {
            if (cards != null && cards.Any())
            {
                // The cards are materialized in TimeIn order. Rounding and gap handling mutate
                // these same card objects in sequence.
                var time = this.SortTime(cards);
                var dept = emp.Department;

                // Salaried employees take precedence over department. Their times are never
                // rounded and no lunch is removed, only recalculated.
                if (emp.Salaries.Any())
                {
                    AdjustSalaried(emp, time);
                }
                else if (dept == "FIELD")
                {
                    AdjustField(emp, time);
                }
                else if (dept == "OFFICE")
                {
                    AdjustOffice(emp, time);
                }
                else
                {
                    AdjustShop(emp, time);
                }
            }
        }

        /// <summary>
        /// Adjusts salaried employee cards.
        /// </summary>
        /// <param name="emp">The employee.</param>
        /// <param name="cards">The time cards.</param>
        private void AdjustSalaried(IEmployee emp, IEnumerable<timecardVM> cards)
        {
            this.ReCalc(emp, cards);
        }

        /// <summary>
        /// Adjusts the field employee cards.
        /// </summary>
        /// <param name="emp">The field employee.</param>
        /// <param name="time">The time cards.</param>
        private void AdjustField(IEmployee emp, IEnumerable<timecardVM> time)
        {
            time.RoundFirstHours(true);
            time.RoundLastHours(true);
            ReCalc(emp, time);
        }

        /// <summary>
        /// Adjusts the office employee cards.
        /// </summary>
        /// <param name="emp">The office employee.</param>
        /// <param name="time">The time cards.</param>
        private void AdjustOffice(IEmployee emp, IEnumerable<timecardVM> time)
        {
            TimeCardPrecessorExtensions.RoundOffice(time);
            time.RemoveLunch(this.loc, true);
            ReCalc(emp, time);
        }

        /// <summary>
        /// Adjusts the shop employee time cards.
        /// </summary>
        /// <param name="emp">The shop employee.</param>
        /// <param name="time">The time cards.</param>
        public void AdjustShop(IEmployee emp, IEnumerable<timecardVM> time)
        {
            time.RoundFirstHours(true);
            time.RoundLastHours(true);
            time.RemoveLunch(this.loc, true);
            ReCalc(emp, time);
        }

        /// <summary>
        /// Sorts the time cards.
        /// </summary>
        /// <param name="cards">The cards.</param>
        /// <returns>The sorted time cards.</returns>
        private IEnumerable<timecardVM> SortTime(IEnumerable<timecardVM> cards)
        {
            return cards.OrderBy(tc => tc.TimeIn).ToList();
        }

        /// <summary>
        /// Recalculates the employee's time card hours and cost.
        /// </summary>
        /// <param name="emp">The employee.</param>
        /// <param name="time">The time cards.</param>
        private void ReCalc(IEmployee emp, IEnumerable<timecardVM> time)
        {
            // The order matters here: hours must be settled before cost is computed, and cost
            // before the penny reconciliation.
            this.ReCalcHours(emp, time);
            this.ReAdjustHours(emp, time);
            this.ReCalcCost(emp, time);
            var cleantime = time.CleanTime();
            this.ReAdjustCost(emp, cleantime);
        }

        /// <summary>
        /// Recalculates the employee's time card hours.
        /// </summary>
        /// <param name="emp">The employee.</param>
        /// <param name="time">The time cards.</param>
        private void ReCalcHours(IEmployee emp, IEnumerable<timecardVM> time)
        {
            int hours = 0;
            timecardVM previous = null;

            foreach (timecardVM tc in time)
            {
                // A pause is added for the duration of the calculation and removed at the end of
                // each iteration.
                tc.AddAdjustingPause();
                // Gaps are measured only between cards that are not excluded from hours. A gap of
                // up to 5 minutes is closed by pulling the start back, while a longer gap rounds
                // both ends independently.
                if (!tc.ExHours && previous != null)
                {
                    TimeSpan? temp = tc.TimeIn - previous.TimeOut;
                    if (temp.HasValue)
                    {
                        double min = temp.Value.TotalMinutes;
                        if (min > 0 && min <= 5)
                        {
                            tc.TimeIn = tc.TimeIn.AddMinutes(-min);
                        }
                        else if (min > 5)
                        {
                            tc.RoundStart();
                            previous.RoundEnd();
                        }
                    }
                }

                // The running total of minutes from earlier cards in the day is passed in, which
                // means the cards must already be sorted by TimeIn, as Adjust ensures.
                timecardAdjustments.DoCalculation(tc, hours);

                // Only cards that count toward overtime add to the running total that later cards
                // see.
                if (!tc.ExcludeOTCalc && !tc.ExHours && timecardAdjustments.IncludeTotalMinutesCalculation(tc))
                {
                    hours += tc.AdjustedTotalMinutes;
                }

                if (!tc.ExHours)
                {
                    previous = tc;
                }
                tc.RemoveAdjustingPause();
            }
        }

        /// <summary>
        /// Recalculates the employee's time card cost.
        /// </summary>
        /// <param name="emp">The employee.</param>
        /// <param name="time">The time cards.</param>
        private void ReCalcCost(IEmployee emp, IEnumerable<timecardVM> time)
        {
            foreach (timecardVM tc in time)
            {
                timecardAdjustments.CalculateAllCost(tc, this.loc);
            }
        }

        /// <summary>
        /// Readjusts cost.
        /// </summary>
        /// <param name="emp">The employee.</param>
        /// <param name="cleantime">The clean time cards.</param>
        private void ReAdjustCost(IEmployee emp, IEnumerable<timecardVM> cleantime, bool adjusted = false)
        {
            // needs to group by rate to calculate correctly
            var grouping = cleantime.GroupBy(tc => tc.Rate);

            decimal allcost = TimeCardPrecessorExtensions.DailyCalcCost(grouping);
            decimal added = cleantime.DailyCleanCost(adjusted);
            this.PerformAdjustCost(allcost, added, cleantime, this.AdjustCost);

            decimal allotcost = TimeCardPrecessorExtensions.DailyCalcOtCost(grouping);
            decimal otadded = cleantime.DailyCleanOtCost(adjusted);
            this.PerformAdjustCost(allotcost, otadded, cleantime, this.AdjustOtCost);

            decimal alldtcost = TimeCardPrecessorExtensions.DailyCalcDtCost(grouping);
            decimal dtadded = cleantime.DailyCleanDtCost(adjusted);
            this.PerformAdjustCost(alldtcost, dtadded, cleantime, this.AdjustDtCost);
        }

        /// <summary>
        /// Applies a calculated adjustment to a clean time card.
        /// </summary>
        /// <param name="adj">The adjustment.</param>
        /// <param name="cleantime">The clean time card to adjust.</param>
        private void AdjustCost(decimal adj, IEnumerable<timecardVM> cleantime)
        {
            // The whole difference goes to the first card with the largest cost. Max throws when
            // cleantime is empty, and a zero-cost card is never given an adjustment.
            decimal max = cleantime.Max(tc => tc.Cost);
            timecardVM tca = cleantime.Where(tc => tc.Cost == max).FirstOrDefault();
            if (tca != null && tca.Cost != 0.0m)
            {
                tca.CostAdjustment = adj;
            }
        }

        /// <summary>
        /// Applies a calculated adjustment to a clean time card's OT cost.
        /// </summary>
        /// <param name="adj">The adjustment amount.</param>
        /// <param name="cleantime">The clean time card to adjust.</param>
        private void AdjustOtCost(decimal adj, IEnumerable<timecardVM> cleantime)
        {
            decimal max = cleantime.Max(tc => tc.OtCost);
            timecardVM tca = cleantime.Where(tc => tc.OtCost == max).FirstOrDefault();
            if (tca != null && tca.OtCost != 0.0m)
            {
                tca.OtCostAdjustment = adj;
            }
        }

        /// <summary>
        /// Applies a calculated adjustment to a clean time card's DT cost.
        /// </summary>
        /// <param name="adj">The adjustment amount.</param>
        /// <param name="cleantime">The clean time card to adjust.</param>
        private void AdjustDtCost(decimal adj, IEnumerable<timecardVM> cleantime)
        {
            decimal max = cleantime.Max(tc => tc.DtCost);
            timecardVM tca = cleantime.Where(tc => tc.DtCost == max).FirstOrDefault();
            if (tca != null && tca.DtCost != 0.0m)
            {
                tca.DtCostAdjustment = adj;
            }
        }

        private void ReAdjustHours(IEmployee emp, IEnumerable<timecardVM> time)
        {
            // Each of the regular, OT and DT buckets is corrected only when its adjusted daily
            // total is off a quarter-hour block. The correction is computed from the unadjusted
            // daily hours, which is why the earlier adjustment is cleared first.
            if (time.DailyAdjustedHours() % 0.25m != 0.0m)
            {
                time.ClearHourAdj();
                PerformAdjustHours(time.DailyMinutes(), time.DailyHours(), time, this.AdjustHours);
            }
            if (time.DailyAdjustedOtHours() % 0.25m != 0.0m)
            {
                time.ClearOTHourAdj();
                PerformAdjustHours(time.DailyOtMinutes(), time.DailyOtHours(), time, this.AdjustOtHours);
            }
            // Unlike the regular and OT branches, this branch does not clear an earlier DT hour
            // adjustment before recomputing.
            if (time.DailyAdjustedDtHours() % 0.25m != 0.0m)
            {
                PerformAdjustHours(time.DailyDtMinutes(), time.DailyDtHours(), time, this.AdjustDtHours);
            }
        }

        private void AdjustHours(decimal adj, IEnumerable<timecardVM> time)
        {
            var cleantime = time.CleanTime();
            if (!cleantime.Any())
                return;

            // Unlike the OT and DT versions, this one may assign the adjustment even when the
            // largest Hours is zero.
            decimal max = cleantime.Max(tc => tc.Hours);
            timecardVM tca = cleantime.Where(tc => tc.Hours == max).FirstOrDefault();
            if (tca != null)
            {
                tca.HoursAdjustment = adj;
            }
        }

        private void AdjustOtHours(decimal adj, IEnumerable<timecardVM> time)
        {
            var cleantime = time.CleanTime();
            if (!cleantime.Any())
                return;

            // The OT adjustment lands on the first card with the most OT hours. When no card has
            // OT hours, the adjustment is dropped.
            decimal max = cleantime.Max(tc => tc.OtHours);
            timecardVM tca = cleantime.Where(tc => tc.OtHours == max).FirstOrDefault();
            if (tca != null && tca.OtHours != 0.0m)
            {
                tca.OtHoursAdjustment = adj;
            }
        }

        private void AdjustDtHours(decimal adj, IEnumerable<timecardVM> time)
        {
            var cleantime = time.CleanTime();
            if (!cleantime.Any())
                return;
            
            decimal max = cleantime.Max(tc => tc.DtHours);
            timecardVM tca = cleantime.Where(tc => tc.DtHours == max).FirstOrDefault();
            if (tca != null && tca.DtHours != 0.0m)
            {
                tca.DtHoursAdjustment = adj;
            }
        }

        /// <summary>
        /// Performs an hour adjustment.
        /// </summary>
        /// <param name="minutes">The minutes.</param>
        /// <param name="hours">The hours.</param>
        /// <param name="time">The time.</param>
        /// <param name="round">The round.</param>
        private void PerformAdjustHours(decimal minutes, decimal hours, IEnumerable<timecardVM> time, Action<decimal, IEnumerable<timecardVM>> round)
        {
            // The residual is snapped to the nearest quarter hour. Below 0.04 it is taken back
            // down, otherwise it is topped up. For example, 7.27 gives mod 0.02 and an adjustment
            // of -0.02, while 7.30 gives mod 0.05 and an adjustment of +0.20.
            decimal mod = hours % 0.25m;

            if (mod < 0.04m)
            {
                mod = -mod;
            }
            else
            {
                mod = 0.25m - mod;
            }

            // With no remainder there is nothing to adjust, so no card is touched.
            if (mod != decimal.Zero)
            {
                round(mod, time);
            }
        }

        /// <summary>
        /// Performs a cost adjustment.
        /// </summary>
        /// <param name="calcCost">The calculated cost.</param>
        /// <param name="addedCost">The added cost.</param>
        /// <param name="time">The time.</param>
        /// <param name="round">The round.</param>
        private void PerformAdjustCost(decimal calcCost, decimal addedCost, IEnumerable<timecardVM> time, Action<decimal, IEnumerable<timecardVM>> round)
        {
            // Both totals are rounded to cents before they are compared, so the adjustment is
            // always a whole-cent amount. For example, 100.004 against 99.996 gives 100.00 -
            // 100.00 = 0 and no adjustment.
            calcCost = calcCost.RoundTo(2);
            addedCost = addedCost.RoundTo(2);
            decimal dif = (calcCost - addedCost).RoundTo(2);

            // A gap above ten cents is still applied, and it is also reported to the error
            // service. SendAsync is not awaited, so processing continues.
            if (Math.Abs(dif) > 0.10m)
            {
                ErrorServiceFactory.Current.SendAsync(new Exception("Cost Adjustment is too far off"));
            }

            if (dif != 0.0m)
            {
                round(dif, time);
            }
        }
    }
}
