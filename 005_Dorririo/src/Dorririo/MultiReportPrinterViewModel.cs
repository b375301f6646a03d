/*
 * Builds one or more payroll or work-in-progress reports from a set of user-chosen flags and date
 * ranges, then hands each finished report to a single action: preview, print, design or PDF save.
 * Both public entry paths run inside Busy, then call the prepare methods one after another in a
 * fixed order. Each prepare method resolves or creates a report, loads its data from the current
 * WEDate, PayDate or WIPDateTo values, and then loads its layout. The employee wage summary
 * instead builds a DxReport and chooses its own output from the PrintType.
 * PayrollReportDataService supplies time-card data for the audit report, and MultiExport walks
 * week by week writing PDFs into FolderPath while reporting progress through Status.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;
using DevExpress.XtraReports.UI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Tools;
namespace DorriRio
{
    public class MultiReportPrinterViewModel : CardsViewModelBase
    {
        /// <summary>
        /// Sets the default dates from the current clock: the week-ending start is the previous
        /// Saturday and the pay date start is the next Friday, both cut to midnight and marked
        /// EXACT. The WIP cut-off defaults to the present moment, time of day included.
        /// </summary>
        public MultiReportPrinterViewModel(TMessenger mess, TimeCardService timeService, PayrollReportDataService prService, ILocator loc) : base(loc)
        {
            _caller = mess;
            _timeService = timeService;
            _prService = prService;
            WIPDateTo = DateTime.Now;
            WEDate = new DateRange();
            WEDate.Start = DateTime.Now.PreviousSaturday().Date;
            WEDate.Type = DateRangeType.EXACT;
            PayDate = new DateRange();
            PayDate.Start = DateTime.Now.NextFriday().Date;
            PayDate.Type = DateRangeType.EXACT;
           
            SetDisplayName("Multi Report");
        }

        TimeCardService _timeService;
        PayrollReportDataService _prService;
        /// <summary>
        /// The week-ending range, read in its exact form by the DTS, TC and WC reports and moved
        /// together with PayDate by PrevWeek and NextWeek.
        /// </summary>
        DateRange _wedate = new DateRange();
        public DateRange WEDate
        {
            get { return _wedate; }
            set { Set(ref _wedate, value); }
        }
        DateTime weTo;
        public DateTime WEDateTo
        {
            get { return weTo; }
            set { Set(ref weTo, value); }
        }
        /// <summary>
        /// The cut-off date that both WIP reports, labor summary and WIP2, load their data from.
        /// </summary>
        public DateTime WIPDateTo
        {
            get { return wipTo; }
            set { Set(ref wipTo, value); }
        }
        /// <summary>
        /// When true, Export opens each PDF it produces with the locator's file service.
        /// </summary>
        bool openFile;
        public bool OpenFile
        {
            get { return openFile; }
            set { Set(ref openFile, value); }
        }
        DateTime wipTo;
        /// <summary>
        /// The pay date range. DTS, TC and WC read its exact value; the summary, recap, union and
        /// wage reports read its From and To ends.
        /// </summary>
        DateRange _paydate = new DateRange();
        public DateRange PayDate
        {
            get { return _paydate; }
            set { Set(ref _paydate, value); }
        }
        /// <summary>
        /// Set to progress or error text during Export and MultiExport, and cleared when each
        /// Export call ends.
        /// </summary>
        string status = string.Empty;
        /// <summary>
        /// Uses a save dialog as a folder picker. Existence and name checks are switched off so any
        /// path can be chosen, and only the directory of the chosen path is kept. Cancelling leaves
        /// FolderPath as it was.
        /// </summary>
        public void SetFolderPath()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.CheckFileExists = false;
            sfd.CheckPathExists = false;
            sfd.AddExtension = false;
            sfd.DereferenceLinks = true;
            sfd.ValidateNames = false;
            sfd.RestoreDirectory = false;
            sfd.FileName = "Reports";
            if (sfd.ShowDialog() == true)
            {
                FileInfo file = new FileInfo(sfd.FileName);
                // DirectoryName is null for a root path, so the empty string is stored in that
                // case.
                FolderPath = file.DirectoryName ?? string.Empty;
            }
        }
        string folderPath;
        /// <summary>
        /// The target directory for Export's PDF output; a null value is passed on as an empty
        /// string.
        /// </summary>
        public string FolderPath
        {
            get { return folderPath; }
            set { Set(ref folderPath, value); }
        }
        string parameter1;
        public string Parameter1
        {
            get { return parameter1; }
            set { Set(ref parameter1, value); }
        }
        /// <summary>
        /// Each Export flag here selects one report in ProcessPayrollReports, except
        /// ExportLaborSummary and ExportWIP2, which select the reports in ProcessWIPReports.
        /// </summary>
        bool exportDTS;
        public bool ExportDTS
        {
            get { return exportDTS; }
            set { Set(ref exportDTS, value); }
        }
        bool exportLaborSummary;
        public bool ExportLaborSummary
        {
            get { return exportLaborSummary; }
            set { Set(ref exportLaborSummary, value); }
        }
        bool exportTC;
        public bool ExportTC
        {
            get { return exportTC; }
            set { Set(ref exportTC, value); }
        }
        bool exportWC;
        bool exportWCRecap;
        public bool ExportWC
        {
            get { return exportWC; }
            set { Set(ref exportWC, value); }
        }
        public bool ExportWCRecap
        {
            get { return exportWCRecap; }
            set { Set(ref exportWCRecap, value); }
        }
        public bool ExportWCSummary
        {
            get { return exportWCSummary; }
            set { Set(ref exportWCSummary, value); }
        }
        public bool ExportWCSummaryDetail
        {
            get { return exportWCSummaryDetail; }
            set { Set(ref exportWCSummaryDetail, value); }
        }
        public bool ExportWCSummaryDetailAudit
        {
            get { return exportWCSummaryDetailAudit; }
            set { Set(ref exportWCSummaryDetailAudit, value); }
        }
        public bool ExportWIP2
        {
            get { return _exportWIP2; }
            set { Set(ref _exportWIP2, value); }
        }
        bool exportWCSummary;
        bool exportWCSummaryDetail;
        bool exportWCSummaryDetailAudit;

       #region Parms

        TabItem _currentTab;
        bool _exportDTSSummary;
        bool _exportWIP2;
        bool _exportWageSummary;
        bool _exportUnionLaborSummary;


        #endregion

        public bool ExportDTSSummary
        {
            get { return _exportDTSSummary; }
            set { Set(ref _exportDTSSummary, value); }
        }
        public bool ExportEmployeeWageSummary
        {
            get { return _exportWageSummary; }
            set { Set(ref _exportWageSummary, value); }
        }
        public bool ExportUnionLaborSummary
        {
            get { return _exportUnionLaborSummary; }
            set { Set(ref _exportUnionLaborSummary, value); }
        }

        public string Status
        {
            get { return status; }
            set { Set(ref status, value); }
        }

        /// <summary>
        /// Passes _caller along so the preview is shown through the messenger. The ?. makes a null
        /// report a no-op.
        /// </summary>
        public async Task Preview()
        {
            await ProcessReports(rb => { rb?.Preview(_caller); }, PrintType.Preview);
        }

        public async Task Print()
        {
            await ProcessReports(PrintAndRelease, PrintType.Print);
        }

        public async Task PreviewWIP()
        {
            await ProcessReportsWIP(rb => { rb?.Preview(_caller); });
        }

        public async Task PrintWIP()
        {
            await ProcessReportsWIP(PrintAndRelease);
        }

        /// <summary>
        /// Wraps the instance call in a static method so it fits Action&lt;ReportBase?&gt; as a
        /// method group; a null report is ignored.
        /// </summary>
        static void PrintAndRelease(ReportBase? report)
        {
            report?.PrintAndRelease();
        }

        /// <summary>
        /// Runs the payroll set inside Busy. The ptype value only reaches the wage summary, because
        /// every other report goes through the action.
        /// </summary>
        public async Task ProcessReports(Action<ReportBase?> action, PrintType ptype)
        {
            await Busy(() => ProcessPayrollReports(action, ptype));
        }
        
        public async Task ProcessReportsWIP(Action<ReportBase?> action)
        {
            await Busy(() => ProcessWIPReports(action));
        }

        /// <summary>
        /// Labor summary runs before WIP2, and both load from WIPDateTo. Neither prepare method
        /// returns null, and every action passed here tolerates null anyway.
        /// </summary>
        async Task ProcessWIPReports(Action<ReportBase?> action)
        {
            if (ExportLaborSummary)
            {
                var rb = await PrepareLaborSummary();
                action(rb);
            }
            if (ExportWIP2)
            {
                var rb = await PrepareWIP2();
                action(rb);
            }
        }
        async Task ProcessWIP2Reports(Action<ReportBase?> action)
        {
            if (ExportLaborSummary)
            {
                var rb = await PrepareLaborSummary();
                action(rb);
            }
        }
        /// <summary>
        /// Each selected report is fully prepared and awaited before its action runs, so reports
        /// are produced one at a time in this order. The DTS, TC, WC and WC summary reports are
        /// skipped when their prepare method returns null because dates are missing. Recap, DTS
        /// summary and union summary pass their result straight on, and the actions null-check it.
        /// </summary>
        async Task ProcessPayrollReports(Action<ReportBase?> action, PrintType ptype)
        {
            if (ExportDTS)
            {
                var rb = await PrepareDTS();
                if (rb != null)
                {
                    action(rb);
                }
            }
            if (ExportTC)
            {
                ReportBase? rpb = await PrepareTC();
                if (rpb != null)
                {
                    action(rpb);
                }
            }
            if (ExportWC)
            {
                ReportBase? rpb = await PrepareWC();
                if (rpb != null)
                {
                    action(rpb);
                }
            }
            if(ExportWCRecap)
            {
               var rb = await PrepareWCRecap();
                action(rb);
            }
            if (ExportWCSummary)
            {
                ReportBase? rpb = await PrepareWCSummary();
                if (rpb != null)
                {
                    action(rpb);
                }
            }
            if (ExportWCSummaryDetail)
            {
                ReportBase? rpb = await PrepareWCSummaryDetail();
                if (rpb != null)
                {
                    action(rpb);
                }
            }
            if(ExportWCSummaryDetailAudit)
            {
                ReportBase? rpb = await PrepareWCSummaryDetailAudit();
                if (rpb != null)
                {
                    action(rpb);
                }
            }
            if (ExportDTSSummary)
            {
                ReportBase? rpb = await PrepareDTSSummary();
                action(rpb);
            }
            if(ExportUnionLaborSummary)
            {
               var rb = await PrepareUnionLaborSummary();
                action(rb);
            }
            if (ExportEmployeeWageSummary)
            {
                var rb = await PrepareWageSummary();
                // The wage summary skips the action. PrintPreviewDesignSave receives ptype, so the
                // same flag still gives a preview, print, design or PDF depending on which command
                // started the run.
                await rb.PrintPreviewDesignSave(_caller, "Wage Summary", ptype, "", Locator);
            }
        }
        async Task<ReportBase?> PrepareDTS()
        {
            DTSReport por = Locator.Current.Resolve<DTSReport>();
            // Like PrepareTC and PrepareWC, this returns null without exact dates, and the report
            // is skipped.
            if (WEDate.Exact == null || PayDate.Exact == null) return null;
            // Data is loaded before the layout, the same order used by every prepare method here.
            await por.LoadData(WEDate.Exact.Value, PayDate.Exact.Value);
            await por.LoadReportDoc();
            return por;
        }
        /// <summary>
        /// Loads data only when PayDate has both ends. Otherwise the layout is still loaded and the
        /// report is returned without that data, rather than skipped.
        /// </summary>
        async Task<ReportBase?> PrepareDTSSummary()
        {
            DTSReportSummary por = Locator.Current.Resolve<DTSReportSummary>();
            if (PayDate.HasBoth)
            {
                await por.LoadData(PayDate.From.Value, PayDate.To.Value);
            }
            await por.LoadReportDoc();
            return por;
        }

        /// <summary>
        /// Binds employees and time to two named data sources and exposes the range as the DateFrom
        /// and DateTo parameters. ParameterChange is registered so that editing those parameters in
        /// the viewer reloads the data. Without both ends of PayDate, an empty named report is
        /// returned.
        /// </summary>
        async Task<DxReport> PrepareWageSummary()
        {
            DxReport por = new DxReport().Named("EmployeeWageSummary");
            if (PayDate.HasBoth)
            {

                var data = await _timeService.DataByPayDateRange(PayDate.From.ToLong().Value, PayDate.To.ToLong().Value);
                por.With("Employees", data.Item1).With("Time", data.Item2).
                    WithParameter("DateFrom", PayDate.From).WithParameter("DateTo", PayDate.To).
                    OnParameterChanged(ParameterChange);
            }

            return por;
        }

        /// <summary>
        /// Reloads only when both parameters hold DateTime values, replacing the same two data
        /// sources that PrepareWageSummary first bound. Any other parameter state leaves the
        /// current data in place.
        /// </summary>
        async Task ParameterChange(DxReport rpt)
        {
            if (rpt.Report.Parameters["DateFrom"].Value is DateTime dateFrom && rpt.Report.Parameters["DateTo"].Value is DateTime dateTo)
            {
                var data = await _timeService.DataByPayDateRange(dateFrom.ToLong(), dateTo.ToLong());
                rpt.UpdateDataSource("Employees", data.Item1);
                rpt.UpdateDataSource("Time", data.Item2);
            }
        }


        /// <summary>
        /// Follows the DTS summary pattern: data only with both PayDate ends, layout always.
        /// </summary>
        async Task<ReportBase?> PrepareUnionLaborSummary()
        {
            UnionLaborSummary por = Locator.Current.Resolve<UnionLaborSummary>();
            if (PayDate.HasBoth)
            {
                await por.LoadData(PayDate.From.Value, PayDate.To.Value);
            }
            await por.LoadReportDoc();
            return por;
        }

        async Task<ReportBase?> PrepareLaborSummary()
        {
            LaborSummaryReport por = Locator.Current.Resolve<LaborSummaryReport>();
            await por.LoadData(WIPDateTo);
            await por.LoadReportDoc();
            return por;
        }
        async Task<ReportBase?> PrepareWIP2()
        {
            WIP2SummaryReport por = Locator.Current.Resolve<WIP2SummaryReport>();
            await por.LoadData(WIPDateTo);
            await por.LoadReportDoc();
            return por;
        }
        /// <summary>
        /// Both exact dates are required; without them nothing is resolved and null is returned.
        /// </summary>
        async Task<ReportBase?> PrepareTC()
        {
            if (WEDate.Exact != null && PayDate.Exact != null)
            {
                TCReport por = Locator.Current.Resolve<TCReport>();
                await por.LoadData(WEDate.Exact.Value, PayDate.Exact.Value);
                await por.LoadReportDoc();
                return por;
            }

            return null;
        }
        public TabItem CurrentTab
        {
            get { return _currentTab; }
            set { Set(ref _currentTab, value); }
        }

        async Task<ReportBase?> PrepareWC()
        {
            if (WEDate.Exact != null && PayDate.Exact != null)
            {
                WCReport por = Locator.Current.Resolve<WCReport>();
                await por.LoadData(WEDate.Exact.Value, PayDate.Exact.Value);
                await por.LoadReportDoc();
                return por;
            }

            return null;
        }
        /// <summary>
        /// Needs only PayDate.From. With both ends set, From is used as it is; with From alone it
        /// is moved on by NextFriday, so a Monday From gives that week's Friday.
        /// </summary>
        async Task<ReportBase?> PrepareWCRecap()
        {
            if (PayDate.From != null)
            {
                WCReportRecap por = Locator.Current.Resolve<WCReportRecap>();
                await  por.LoadData(PayDate.HasBoth ? PayDate.From.Value : PayDate.From.Value.NextFriday());
                await por.LoadReportDoc();
                return por;
            }

            return null;
        }

        /// <summary>
        /// Both ranges are shifted by the same number of days, so the week-ending date and the pay
        /// date stay paired.
        /// </summary>
        public void PrevWeek()
        {
            ShiftDates(-7);
        }

        public void NextWeek()
        {
            ShiftDates(7);
        }

        void ShiftDates(double days)
        {
            WEDate.ShiftDates(days);
            PayDate.ShiftDates(days);
        }

        /// <summary>
        /// Unlike the DTS summary, this returns null when either end of PayDate is missing, so the
        /// report is skipped.
        /// </summary>
        async Task<ReportBase?> PrepareWCSummary()
        {
            if (PayDate.From != null && PayDate.To != null)
            {
                WCSummaryReport por = Locator.Current.Resolve<WCSummaryReport>();
                await por.LoadData(PayDate.From.Value, PayDate.To.Value);
                await por.LoadReportDoc();


                return por;
            }
            return null;

        }

        async Task<ReportBase?> PrepareWCSummaryDetail()
        {
            if (PayDate.From != null && PayDate.To != null)
            {
                WCSummaryDetailReport por = Locator.Current.Resolve<WCSummaryDetailReport>();
                await por.LoadData(PayDate.From.Value, PayDate.To.Value);
                await por.LoadReportDoc();
                return por;
            }
            return null;
        }

        /// <summary>
        /// Delegates to the data service, which fills the report's Time and Info sources.
        /// </summary>
        public Task LoadPayDateData(ReportAdv rpt, DateTime from, DateTime to)
        {
            return _prService.LoadPayDateData(rpt, from, to);
        }

        /// <summary>
        /// Built directly by its layout name with the locator instead of being resolved, then
        /// filled through LoadPayDateData.
        /// </summary>
        async Task<ReportBase?> PrepareWCSummaryDetailAudit()
        {
            if (PayDate.From != null && PayDate.To != null)
            {
                ReportAdv por = new ReportAdv("WorkmensCompSummaryDetailAudit", Locator);
                await LoadPayDateData(por, PayDate.From.Value, PayDate.To.Value);
                await por.LoadReportDoc();
                return por;
            }
            return null;
        }

        /// <summary>
        /// False when there is no current user; otherwise true only for administrators.
        /// </summary>
        public bool CanDesign
        {
            get
            {
                user? user = User();
                if (user == null) return false;
                return user.IsAdministrator();
            }
        }

        /// <summary>
        /// PrintType.Design also makes the wage summary open in design mode.
        /// </summary>
        public async Task Design()
        {
            await ProcessReports(rb => { rb?.Design(); }, PrintType.Design);
        }

        public async Task SaveToPdf()
        {
            await ProcessReports(rb => { rb?.SaveToPdfAndRelease(); }, PrintType.Pdf);
        }

        public async Task DesignWIP()
        {
            await ProcessReportsWIP(rb => { rb?.Design(); });
        }
        public async Task DesignWIP2()
        {
            await ProcessReportsWIP(rb => { rb?.Design(); });
        }

        public async Task SaveToPdfWIP()
        {
            await ProcessReportsWIP(rb => { rb?.SaveToPdfAndRelease(); });
        }
        /// <summary>
        /// Steps through the week-ending range and the pay range in parallel, one week per pass,
        /// stopping as soon as either passes its end, so the shorter range sets the count. A
        /// missing From falls back to To and a missing To to From; if both ends of a range are
        /// null, the .Value access throws before any export runs.
        /// </summary>
        async Task MultiExport<T>(DateRange weDate, DateRange payDate) where T : IReport
        {
            var from = weDate.From ?? weDate.To.Value;
            var to = weDate.To ?? from;
            var pfrom = payDate.From ?? payDate.To.Value;
            var pto = payDate.To ?? payDate.From.Value;
            while (from <= to && pfrom <= pto)
            {
                // A failing week only sets Status and the loop moves on to the next one. The
                // advance sits after the try, so a failure still moves from and pfrom on.
                try
                {
                    await Export<T>(from, pfrom);
                }
                catch (Exception ex)
                {
                    // The error text carries the week-ending date and the exception message.
                    Status = "Error: " + from.ToShortDateString() + " " + ex.Message;
                }
                from = from.NextWeek();
                pfrom = pfrom.NextWeek();
            }
        }

        /// <summary>
        /// A null date1 skips the export but still clears Status. date2 defaults to date1. A
        /// ReportGenerator is built for type T and writes its PDF into FolderPath. When a path
        /// comes back and OpenFile is set, the file is opened. Exceptions propagate to MultiExport,
        /// which sets the error text; the next week's Exporting message replaces it.
        /// </summary>
        async Task Export<T>(DateTime? date1, DateTime? date2) where T : IReport
        {
            if (date1 != null)
            {
                ReportGenerator rg = new ReportGenerator(typeof(T), Locator);
                rg.Date1 = date1.Value;
                rg.Date2 = date2 ?? date1.Value;
                Status = "Exporting " + rg.DisplayName;
                string? str = await rg.ExportPdf(FolderPath ?? string.Empty);
                if (str != null && OpenFile)
                {
                    // The open result is discarded; ShowIfNotOpened is chained on the call to
                    // handle a file that does not open.
                    _ = await Locator.Files().OpenAsync(str).ShowIfNotOpened(Locator);
                }
            }
            Status = "";
        }
        
    }

    /// <summary>
    /// Loads time cards for a pay-date range through a CacheRepository and attaches them, with the
    /// range, to a ReportAdv.
    /// </summary>
    public class PayrollReportDataService
    {
        public PayrollReportDataService(TimeCardService time, EmployeeService emp, TemplateService temp, ILocator loc)
        {
            _loc= loc;
            _time = time;
            _emps = emp;
            _temps = temp;
        }

        TimeCardService _time;
        EmployeeService _emps;
        TemplateService _temps;
        ILocator _loc;

        /// <summary>
        /// Loads the time cards first, because the employee request needs their ids. The employee
        /// and template loads are then started together and awaited. The cards are returned sorted
        /// by TimeIn, earliest first.
        /// </summary>
        public async Task<IEnumerable<timecard>> LoadPayDateData(int dateFrom, int dateTo)
        {
            CacheRepository rep = new CacheRepository(_loc.ErrorService(), _loc);

            var data = await rep.LoadAll(_time.TimeByPayDateRange(dateFrom, dateTo));
            // Distinct so each employee is requested once, however many cards they have.
            var eids = data.Select(c => c.EmployeeId).Distinct();
            // The employee and template tasks are started before either is awaited, so the two
            // loads overlap.
            var etask = rep.LoadAll(() => _emps.LoadAsync(eids));
            var tetask = rep.LoadAll(() => _time.Templates());
            var time = data.ToList();
            var emps = await etask;
            var temps = await tetask;

            var edict = emps.ToSafeDictionary(e => e.Id);
            var tempdict = temps.ToSafeDictionary(t => t.Id);

            return time.OrderBy(t => t.TimeIn);


        }

        /// <summary>
        /// Converts both dates with ToLong for the range query. The sorted cards become the Time
        /// source, and a WCInfo holding the requested from and to dates becomes the Info source.
        /// </summary>
        public async Task LoadPayDateData(ReportAdv rpt, DateTime from, DateTime to)
        {
            var data = await LoadPayDateData(from.ToLong(), to.ToLong());
            rpt.With("Time", data.ToList());
            var info = new WCInfo() { DateFrom = from, DateTo = to };
            rpt.With("Info", info);

        }
    }
}
