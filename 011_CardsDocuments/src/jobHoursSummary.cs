/*
 * Nested dictionaries hold hours per job and then per department, each entry split into Reg, OT
 * and DT parts that sum into Total. Extension methods read one department's total, either from
 * recorded hours or from the job's calculated bid hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Tools;

namespace Cards.Documents
{
    public class MultiJobHoursSummary
    {
        public Dictionary<string, JobHoursSummary> HoursByJob { get; set; } = new Dictionary<string, JobHoursSummary>();
    }

    public class JobHoursSummary
    {
        public Dictionary<string, HoursSummary> HoursByDepartment { get; set; } = new Dictionary<string, HoursSummary>();
    }

    public class HoursSummary
    {
        public decimal Reg { get; set; }
        public decimal OT { get; set; }
        public decimal DT { get; set; }
        public decimal Total => Reg + OT + DT;

    }


    public static class JobHoursSummaryEX
    {
        public static decimal TotalHours(this JobHoursSummary sum, string dept)
        {
            // A null summary or an empty department name gives 0.
            if (sum == null || dept.IsEmpty()) { return 0; }

            // Takes the first department key containing dept in any case, so "shop" matches "Shop
            // Labor". With no match, the default pair has a null Value and the result is 0.
            return sum.HoursByDepartment.Where(j => j.Key.Contains(dept, StringComparison.OrdinalIgnoreCase))
                                        .FirstOrDefault().Value?
                                        .Total ?? 0;
        } 

        public static decimal TotalBidHours(this IJob j, string dept)
        {
            // Only "field" and "shop", in any case, map to calculation totals; any other name, or
            // a job without a calculation, gives 0.
            return dept.ToLower() switch
            {
                "field" => j.Calculation?.FieldTotalHours ?? 0,
                "shop" => j.Calculation?.ShopTotalHours ?? 0,
                _ => 0.0m,
            };
        }

    }
}
