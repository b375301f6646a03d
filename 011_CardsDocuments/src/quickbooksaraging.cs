/*
 * Builds an accounts-receivable aging report from job billings. OpenBalance works out what is
 * still owed on each billing. DaysPastDue measures the days from the due date, or the billed date
 * when there is no due date, to the given day. Build groups open billings by customer and job,
 * adds each amount to one of five age buckets, and returns rows sorted by customer and then job
 * number, each with its total.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cards.Documents;

/// <summary>One line on the QuickBooks A/R aging report (job balances bucketed by days past due).</summary>
public sealed class QuickbooksArAgingRow
{
    /// <summary>Current (not yet due).</summary>
    public decimal Current { get; init; }

    /// <summary>1–30 days past due.</summary>
    public decimal Days1To30 { get; init; }

    /// <summary>31–60 days past due.</summary>
    public decimal Days31To60 { get; init; }

    /// <summary>61–90 days past due.</summary>
    public decimal Days61To90 { get; init; }

    /// <summary>90+ days past due.</summary>
    public decimal Over90 { get; init; }

    /// <summary>Sum of all buckets.</summary>
    public decimal Total { get; init; }

    /// <summary>Resolved customer name.</summary>
    public string CustomerName { get; init; } = "";

    /// <summary>Job number label.</summary>
    public string JobNumber { get; init; } = "";

    /// <summary>Repository job id.</summary>
    public string JobId { get; init; } = "";
}

public static class QuickbooksArAging
{
    /// <summary>
    /// Today's date in UTC with the time removed, for callers to pass as the today argument.
    /// </summary>
    public static DateTime UtcDate => DateTime.UtcNow.Date;

    public static decimal OpenBalance(jobBilling billing)
    {
        // A paid date means nothing is owed, whatever the other amounts say.
        if (billing.DatePaid.HasValue)
        {
            return 0m;
        }

        // A positive recorded balance is used as it is.
        if (billing.Balance > 0m)
        {
            return billing.Balance;
        }

        if (billing.AmountPaid > 0m)
        {
            // Amount 1000 with 400 paid gives 600. Overpayment gives 0, never a negative value.
            return billing.Amount > billing.AmountPaid ? billing.Amount - billing.AmountPaid : 0m;
        }

        // With no balance and no payment, a billing that has a QuickBooks invoice id counts as
        // fully settled.
        if (!string.IsNullOrWhiteSpace(billing.QuickbooksInvoiceId))
        {
            return 0m;
        }

        return billing.Amount > 0m ? billing.Amount : 0m;
    }

    public static int DaysPastDue(jobBilling billing, DateTime today)
    {
        // Settled billings are never past due.
        if (OpenBalance(billing) <= 0m)
        {
            return 0;
        }

        var due = billing.DueDate ?? billing.DateBilled;
        // With neither a due date nor a billed date, the billing is treated as current.
        if (due == default)
        {
            return 0;
        }

        // Only whole dates are compared. A due date of the 1st and today of the 15th gives 14.
        // Future due dates give 0.
        var days = (today.Date - due.Date).Days;
        return days > 0 ? days : 0;
    }

    public static IReadOnlyList<QuickbooksArAgingRow> Build(IEnumerable<jobBilling> billings, string? customerOverride, string? jobNumberOverride, DateTime today)
    {
        // Keys are case-insensitive, so "Smith" and "SMITH" with the same job fall into one row.
        var rows = new Dictionary<string, MutableRow>(StringComparer.OrdinalIgnoreCase);
        foreach (var billing in billings)
        {
            var open = OpenBalance(billing);
            if (open <= 0m)
            {
                continue;
            }

            // Overrides win over billing values once trimmed. Blank values fall back to the
            // billing and then to a placeholder.
            var customer = FirstNonEmpty(customerOverride, billing.CustomerName) ?? "Unknown customer";
            var jobNumber = FirstNonEmpty(jobNumberOverride, billing.jobNumber) ?? "";
            var jobId = billing.jobId ?? "";
            // The job id identifies the job when present, otherwise the job number. The newline
            // separates it from the customer name in the key.
            var key = customer + "\n" + (string.IsNullOrEmpty(jobId) ? jobNumber : jobId);

            if (!rows.TryGetValue(key, out var row))
            {
                row = new MutableRow(customer, jobNumber, jobId);
                rows.Add(key, row);
            }

            var days = DaysPastDue(billing, today);
            // Bucket bounds are inclusive: 0 is Current, 30 is 1–30, 31 is 31–60, 90 is 61–90, and
            // 91 is Over90.
            if (days <= 0)
            {
                row.Current += open;
            }
            else if (days <= 30)
            {
                row.Days1To30 += open;
            }
            else if (days <= 60)
            {
                row.Days31To60 += open;
            }
            else if (days <= 90)
            {
                row.Days61To90 += open;
            }
            else
            {
                row.Over90 += open;
            }
        }

        // Rows are ordered by customer name and then by job number, both ignoring case.
        return rows.Values
            .OrderBy(r => r.CustomerName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.JobNumber, StringComparer.OrdinalIgnoreCase)
            .Select(r => r.ToRow())
            .ToList();
    }

    /// <summary>
    /// Whitespace-only strings count as empty, and the result is trimmed.
    /// </summary>
    static string? FirstNonEmpty(string? preferred, string? fallback)
    {
        if (!string.IsNullOrWhiteSpace(preferred))
        {
            return preferred.Trim();
        }

        if (!string.IsNullOrWhiteSpace(fallback))
        {
            return fallback.Trim();
        }

        return null;
    }

    /// <summary>
    /// Accumulator used while grouping. It is turned into an immutable row at the end.
    /// </summary>
    sealed class MutableRow
    {
        public MutableRow(string customerName, string jobNumber, string jobId)
        {
            CustomerName = customerName;
            JobNumber = jobNumber;
            JobId = jobId;
        }

        public string CustomerName { get; }
        public string JobNumber { get; }
        public string JobId { get; }
        public decimal Current { get; set; }
        public decimal Days1To30 { get; set; }
        public decimal Days31To60 { get; set; }
        public decimal Days61To90 { get; set; }
        public decimal Over90 { get; set; }

        /// <summary>
        /// Total is computed here as the sum of the five buckets.
        /// </summary>
        public QuickbooksArAgingRow ToRow() => new()
        {
            CustomerName = CustomerName,
            JobNumber = JobNumber,
            JobId = JobId,
            Current = Current,
            Days1To30 = Days1To30,
            Days31To60 = Days31To60,
            Days61To90 = Days61To90,
            Over90 = Over90,
            Total = Current + Days1To30 + Days31To60 + Days61To90 + Over90
        };
    }
}
