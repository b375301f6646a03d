/*
 * Holds the search inputs for job labor (job, employee and date range), loads matching JobLabor
 * rows from LaborService into the Labor collection, and builds reports from whatever rows the
 * caller passes in. The reports can be printed, previewed, designed or saved as PDF. FindLabor
 * hands the load to the base class's Busy helper. Every report action builds its report afresh
 * through GetReport, so all of them share one report name and one data source name.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using System.Collections.ObjectModel;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio
{
    public class JobLaborViewModel : CardsViewModelBase
    {
        ObservableCollection<JobLabor> _labor;
        LaborService _laborService;
        string _job;
        DateRange _date;
        private string _employee;
        private bool _summarize;

        /// <summary>
        /// _caller is a field held by the base class, and Preview later opens its report tab
        /// through it. The Labor collection starts empty so bindings have a list before any search
        /// runs.
        /// </summary>
        public JobLaborViewModel(LaborService tservice, TMessenger caller, ILocator loc)
            : base(loc)
        {
            _caller = caller;
            _laborService = tservice;
            _labor = new ObservableCollection<JobLabor>();
            this.SetDisplayName("Job Labor");
        }

        public string Employee
        {
            get
            {
                return _employee;
            }
            set
            {
                Set(ref _employee, value);
            }
        }

        public bool HasErrors
        {
            get
            {
                return false;
            }
        }

        public string Job
        {
            get
            {
                return _job;
            }
            set
            {
                Set(ref _job, value);
            }
        }
        /// <summary>
        /// Resets only the search inputs; the loaded Labor rows and the Summarize flag keep their
        /// values.
        /// </summary>
        public void Clear()
        {
            Job = null;
            Employee = null;
            Date = null;
        }

        public ObservableCollection<JobLabor> Labor
        {
            get
            {
                return _labor;
            }
            set
            {
                Set(ref _labor, value);
            }
        }

        public bool Summarize
        {
            get
            {
                return _summarize;
            }
            set
            {
                Set(ref _summarize, value);
            }
        }

        public async Task Print(IEnumerable<object> data)
        {
            await GetReport(data).Print(Locator);
        }

        public async Task Preview(IEnumerable<object> data)
        {
            await GetReport(data).PreviewTab(_caller, "Job Labor Report", "", Locator);
        }

        /// <summary>
        /// OfType drops any item that is not a JobLabor, nulls included, so a mixed selection
        /// reports only its labor rows. The report is bound by the name JobLaborReport, with its
        /// rows under the name Labor.
        /// </summary>
        public DxReport GetReport(IEnumerable<object> data)
        {
            var items = data.OfType<JobLabor>();
            return new DxReport()
                .Named("JobLaborReport")
                .With("Labor", items);
        }

        public async Task Design(IEnumerable<object> data)
        {
            await GetReport(data).Design("Labor Report Designer", Locator);
        }

        public async Task SaveToPdf(IEnumerable<object> data)
        {
            var report = GetReport(data);
            // Each part starts empty so a missing job or date simply drops out of the file name,
            // e.g. "Labor Sheet 1234 From 2024-03-01.pdf".
            string from = "", to = "", job = "";
            if (Job.NotEmpty())
                job = " " + Job;
            if (Date != null)
            {
                if (Date.IsFrom || Date.IsRange)
                    from = $" From {Date.From:yyyy-MM-dd}";
                if (Date.IsTo || Date.IsRange)
                    to = $" To {Date.To:yyyy-MM-dd}";
                // This check runs after the From check, so an exact date replaces any From text
                // with the bare date while any To text stays. For example, job 1234 with an exact
                // date gives "Labor Sheet 1234 yyyy-MM-dd.pdf".
                if (Date.IsExact)
                    from = $" {Date.From:yyyy-MM-dd}";
            }
            var file = $"Labor Sheet{job}{from}{to}.pdf";
            await report.SaveToPdf(file, "", Locator);
        }

        public DateRange Date
        {
            get
            {
                return _date;
            }
            set
            {
                Set(ref _date, value);
            }
        }

        public void FindLabor()
        {
            Busy(FindLaborAsync);
        }

        public async Task FindLaborAsync()
        {
            // A null job is sent as an empty string; a null date range and employee are passed through as is.
            var labor = await _laborService.LoadJobLabor(Date, Job ?? string.Empty, Employee);
            // The collection is replaced rather than refilled, and the new one goes through the
            // Labor setter's Set call.
            try
            {
                Labor = new ObservableCollection<JobLabor>(labor);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }


    }
}
