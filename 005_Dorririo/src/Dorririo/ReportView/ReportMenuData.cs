using System.Linq;
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.ReportView {
	
	public class ReportMenuData {
        JobBillingService _billingS;
        JobFunctionService _jobS;
        JobExtraService _extraS;
        PayrollReportDataService _payrollS;
        /// <summary>
        /// The payroll service is resolved only on first use, when a payroll report first loads.
        /// </summary>
        PayrollReportDataService PayrollData => _payrollS ??= loc.Current.Resolve<PayrollReportDataService>();
        IRepository repository;
        private ILocator loc;

        public int ReleaseCache() {
            return this.loc.ReleaseCacheRepository(this.repository, false);
        }

        public ReportMenuData(ILocator loc) {
            this.loc = loc;
            // All report groups on this menu share one cache repository, which ReleaseCache later
            // releases.
            this.repository = new CacheRepository(loc);
            _jobS = loc.Current.Resolve<JobFunctionService>();
            _billingS = loc.Current.Resolve<JobBillingService>();
            _extraS = loc.Current.Resolve<JobExtraService>();
            
        }
        /// <summary>
        /// Report groups other than Billing, Job and Payroll get no parameters and no loader.
        /// </summary>
        public void Attach(IReportSelector rpt, string reportGroup) {
            switch (reportGroup) {
                case "Billing": AddBillingsData(rpt); break;
                case "Job": AddJobsData(rpt); break;
                case "Payroll": AddPayrollData(rpt); break;
            }
        }
        public void AddPayrollData(IReportSelector rpt) {
            rpt.AddDateRangeParameter("Pay Dates", new DateRange());
            // Loads the time of the picked pay dates as the Payroll Reports screen does ("Time" and
            // "Info"); nothing while no pay-date span is picked.
            rpt.LoadData = (r, ps) => MainMenuReportParameters.LoadPayrollData(r, ps.ValueOf, PayrollData.LoadPayDateData);
        }
        public void AddBillingsData(IReportSelector rpt) {
            var pmtDates = "Invoice Dates";
            // Reassigned because AddDateRangeParameter returns the selector that LoadData is then
            // set on.
            rpt = rpt.AddDateRangeParameter(pmtDates, new DateRange());
            rpt.LoadData = async (r, ps) => {
                //datarange for invoices
                var o = ps.ValueOf(pmtDates);
                // Loading runs only when the parameter holds a DateRange with invoice dates;
                // otherwise the report gets no data and no Info.
                if (o is DateRange dt && MainMenuReportParameters.HasInvoiceDates(dt)) {
                    //get the invoices from the database first.
                    var loaded = await _billingS.LoadDateRange(dt);
                    // Invoices are stored so that jobs and extras stored afterwards share the same
                    // cache; billing view models are built from the stored items, not the raw
                    // loaded list.
                    var bills = repository.StoreItems(loaded);
                    //we need the jobs on the invoices
                    var jids = loaded.Select(b => b.jobId).Distinct();
                    //get the jobs for those invoices
                    var jobs = await _jobS.LoadJobs(jids);
                    repository.StoreItems(jobs);

                    var exs = await _extraS.LoadJobs(jids);
                    repository.StoreItems(exs);
                    var billV = bills.Select(b => new jobBillingVM(b, loc)).ToList();

                    r.With("Billings", billV)
                        .Info(dt);
                }
            };
        }
        
        public void AddJobsData(IReportSelector rpt) {
            var pmtDates = "Invoice Dates";
            rpt = rpt.AddDateRangeParameter(pmtDates, new DateRange());
            rpt.LoadData = async (r, ps) => {
                //datarange for invoices
                var o = ps.ValueOf(pmtDates);
                if (o is DateRange dt && MainMenuReportParameters.HasInvoiceDates(dt)) {
                    //get the invoices from the database first.
                    var loaded = await _billingS.LoadDateRange(dt);
                    repository.StoreItems(loaded);
                    //we need the jobs on the invoices
                    var jids = loaded.Select(b => b.jobId).Distinct();
                    //get the jobs for those invoices
                    var jobs = await _jobS.LoadJobs(jids);
                    repository.StoreItems(jobs);
                    
                    var exs = await _extraS.LoadJobs(jids);
                    repository.StoreItems(exs);
                    var fb = new jobBilling();

                    r.With("Jobs", jobs)
                        .Info(dt);
                }
            };
        }
	}
}
