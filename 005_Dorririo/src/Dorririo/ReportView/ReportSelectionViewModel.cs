/*
 * Backs the report list. The constructor starts loading the automatic reports in the background,
 * and each loaded, new or copied report becomes a selector that is added to the list and attached
 * to a lazily built menu under its group. The commands act on CurrentReport, and opening commands
 * first check for missing parameters.
 */
using Cards.Documents;
using Cards.Services;
using Dorririo.ViewModels.Abstractions;
using DorriRio.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.ReportView
{
    public class ReportSelectionViewModel : CardsViewModelBase
    {
        private ObservableCollection<IReportSelector> _reports;
        private ReportSelectorModel _currentReport;
        private ReportService _service;

        public override bool ReleasesCacheOnClose => true;

        public override bool DropsRepositoryOnClose => true;

        /// <summary>
        /// Sums what each report selector and the menu report as released. The list is copied
        /// before looping, and a menu that was never built adds zero.
        /// </summary>
        public override int ReleaseExtraCaches()
        {
            int released = 0;
            foreach (var selector in _reports.OfType<ReportSelectorModel>().ToList())
                released += selector.ReleaseCache();
            released += _menuData?.ReleaseCache() ?? 0;
            return released;
        }

        /// <summary>
        /// Built on the first AddReport call, so no menu exists until a report is added.
        /// </summary>
        private ReportMenuData MenuData => _menuData ??= new ReportMenuData(Locator);

        private ReportMenuData _menuData;

        public ReportSelectionViewModel(TMessenger caller, ReportService _reportService, ILocator loc)
            :base(loc)
        {
            _caller = caller;
            _reports = new ObservableCollection<IReportSelector>();
            _service = _reportService;
            // The load task is discarded, so the constructor returns before any reports arrive.
            // Failures are handled inside LoadReports.
            _ = LoadReports();
        }

        public override string DisplayName => "Reports";

        /// <summary>
        /// Builds the report list.
        /// </summary>
        private async Task LoadReports()
        {
            var loaded = new List<ReportInfo>();
            try
            {
                IEnumerable<ReportInfo> found;
                string skipNotice = null;
                // The scope collects unreadable rows skipped during the load. The service turns
                // them into warning text, which is sent as a 30-second error status only when it
                // is not null.
                using (var skip = UnreadableRowScope.Begin())
                {
                    found = await _service.LoadAutomaticReports();
                    skipNotice = ReportService.UnreadableReportsWarning(skip.Skipped);
                    if (skipNotice is not null)
                        _caller?.Send(new StatusUpdateMessage { Description = "WARNING: " + skipNotice, Duration = new TimeSpan(0, 0, 30), Error = true });
                }
                loaded.AddRange(found);
            }
            catch (Exception ex)
            {
                // On failure loaded stays empty, so no report is added. The user sees a 30-second
                // status and the exception also goes to Locator.SendError.
                _caller?.Send(new StatusUpdateMessage { Description = "ERROR: " + ReportService.LoadFailureMessage(ex), Duration = new TimeSpan(0, 0, 30), Error = true });
                await Locator.SendError(ex);
            }

            foreach (var r in loaded)
            {
                AddReport(r);
            }
        }

        private void AddReport(ReportInfo r)
        {
            // Each selector gets this view model's messenger before it is grouped in the menu and
            // shown in the list.
            var selector = new ReportSelectorModel(r, Locator)
            {
                Messenger = _caller
            };
            MenuData.Attach(selector, selector.ReportGroup);
            _reports.Add(selector);
        }

        public void NewBillingReport()
        {
            // A new report gets two separate fresh GUIDs, one inside its id and one as its class.
            // It starts in the Billing group with automatic loading; NewJobReport differs only in
            // name and group.
            var r = new ReportInfo()
            {
                Id = $"ReportDoc~{Guid.NewGuid()}",
                ReportClass = Guid.NewGuid().ToString(),
                Name = "New Billing Report",
                ReportLoading = ReportLoadingType.Automatic,
                ReportGroup = "Billing"
            };
            AddReport(r);
        }

        public void NewJobReport()
        {
            var r = new ReportInfo()
            {
                Id = $"ReportDoc~{Guid.NewGuid()}",
                ReportClass = Guid.NewGuid().ToString(),
                Name = "New Job Report",
                ReportLoading = ReportLoadingType.Automatic,
                ReportGroup = "Job"
            };
            AddReport(r);
        }

        public IEnumerable<IReportSelector> Reports => _reports;

        public ReportSelectorModel CurrentReport
        {
            get
            {
                return _currentReport;
            }
            set
            {
                Set(ref _currentReport, value);
            }
        }

        public void CopyReport() => Busy(CopyReportAsync);

        public async Task CopyReportAsync()
        {
            // CurrentReport is read once, so the copy stays tied to the report selected when the
            // command began, even if the selection changes during the await. Nothing happens when
            // no report is selected.
            var selectedReport = CurrentReport;
            if (selectedReport is not null)
            {
                var r = await selectedReport.Copy();
                AddReport(r);
            }
        }

        public void RenameReport()
        {
            var selectedReport = CurrentReport;
            if (selectedReport is not null)
            {
                // The dialog starts with the current name. Only on confirmation does Rename run
                // under Busy, with the name as edited in the dialog.
                var rn = new RenameReportView() { ReportName = selectedReport.DisplayName };
                DialogViewModel.Confirm(rn, Locator, () => Busy(selectedReport.Rename, rn.ReportName));
            }
        }

        /// <summary>
        /// Returns the selected report, or null when nothing is selected or when the report gives a
        /// missing-parameters notice for this kind of opening; in that case the notice is shown as
        /// an alert first.
        /// </summary>
        private IReportSelector ReportToOpen(ReportOpenKind kind)
        {
            var selectedReport = CurrentReport;
            if (selectedReport is null) return null;
            var notice = selectedReport.MissingParametersMessage(kind);
            if (notice is not null)
            {
                DialogService.Alert(notice, "Reports");
                return null;
            }
            return selectedReport;
        }

        public void PreviewCurrent()
        {
            // Preview receives the messenger and saving to PDF receives the report's display name.
            // Print and design take no argument.
            if (ReportToOpen(ReportOpenKind.Preview) is { } x)
                Busy(c => x.Preview(c), _caller);
        }

        public void PrintCurrent()
        {
            if (ReportToOpen(ReportOpenKind.Print) is { } x)
                Busy(x.Print);
        }

        public void SaveToPdfCurrent()
        {
            if (ReportToOpen(ReportOpenKind.Pdf) is { } x)
                Busy(t => x.SaveToPdf(t), x.DisplayName);
        }

        public void DesignCurrent()
        {
            if (ReportToOpen(ReportOpenKind.Design) is { } x)
                Busy(x.Design);
        }
    }
}
