/*
 * Builds a purchase order report from one order and its items, using the stored report id
 * "purchaseorder". Report needs po and items, which only the three-argument constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;
using Stimulsoft.Report;
using DorriRio;
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;

namespace Cards.Reports
{
    public class PurchaseOrderReport
    {
        IList<poitem> items = null;
        purchaseorder po = null;
        ILocator loc;

        string poReportId = "purchaseorder";

        public PurchaseOrderReport(ILocator loc)
        {
            this.loc = loc;
        }

        public PurchaseOrderReport(purchaseorder po, IEnumerable<poitem> items, ILocator loc) : this(loc)
        {
            this.po = po;
            this.items = items.ToList();
        }

        public async Task<ReportAdv> Report()
        {
            try
            {
                // Example: items whose jobs are A, B and A give "A; B".
                var jobs = string.Join("; ", items.Select(p => p.job).Distinct());
                JobsString js = new JobsString()
                {
                    jobs = jobs
                };
                // Three named objects go to the report: the order, its item list, and the jobs
                // string as "POInfo".
                ReportAdv por = new ReportAdv(poReportId, null, loc, ("PO", po), ("Items", items), ("POInfo", js));
                por.SetFileName($"PO {po.number}.pdf");
                await por.LoadReportDoc();
                return por;
            }
            catch (Exception ex)
            {
                // Failures are rethrown with a prefixed message, and the original exception is
                // kept as the inner exception.
                throw new Exception($"Error creating report: {ex.Message}", ex);
            }
        }
    }
    public class JobsString
    {
        public string jobs { get; set; }
    }
}
