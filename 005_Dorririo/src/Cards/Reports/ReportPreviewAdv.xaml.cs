/*
 * A self-loading report viewer control. Setting ReportId discards any current report and starts a
 * load, and the viewer's own Loaded event starts one too. The ReportAdv is built only once
 * ReportId is set and the viewer has loaded, so either order works. Loading runs under Busy, which
 * raises IsBusy for at least about 300 ms; the report is then compiled and rendered on the
 * dispatcher and handed to the viewer. Design and Refresh recompile the report.
 */
using Calteto.Repository;
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Stimulsoft.Base;
using Stimulsoft.Report;
using Stimulsoft.Report.Viewer;
using Path = System.IO.Path;
using Cards.Services;
using System.Drawing.Imaging;
using Cards.Documents;
using Calteto.Tools;
using Stimulsoft.Report.Dictionary;

namespace Cards.Reports
{
    /// <summary>
    /// Interaction logic for ReportPreview.xaml
    /// </summary>
    public partial class ReportPreviewAdv : UserControl
    {
        public static readonly DependencyProperty IsBusyProperty 
            = DependencyProperty.Register("IsBusy", typeof(bool), typeof(ReportPreviewAdv), new PropertyMetadata(false));

        public static readonly DependencyProperty ReportDataProperty
            = DependencyProperty.Register("ReportData", typeof(object), typeof(ReportPreviewAdv), new PropertyMetadata(null));

        public static readonly DependencyProperty ReportInfoProperty
            = DependencyProperty.Register("ReportInfo", typeof(object), typeof(ReportPreviewAdv), new PropertyMetadata(null));

        public static readonly DependencyProperty ReportDataNameProperty
            = DependencyProperty.Register("ReportDataName", typeof(string), typeof(ReportPreviewAdv), new PropertyMetadata(null));

        /// <summary>
        /// Only ReportId has a change callback. ReportData, ReportInfo and ReportDataName are read
        /// when the report is built, so they must be set before ReportId or before the viewer
        /// loads; changing them later does not reload.
        /// </summary>
        public static readonly DependencyProperty ReportIdProperty
            = DependencyProperty.Register("ReportId", typeof(string), typeof(ReportPreviewAdv), new PropertyMetadata(null, ReportIdChanged));

        private ILocator Locator;
        /// <summary>
        /// Guards CompileReport so the report is compiled once per load; ReCompileReport clears it
        /// to force another pass.
        /// </summary>
        private bool reportCompiled = false;

        public ReportPreviewAdv(ILocator loc)
        {
            Locator = loc;
            InitializeComponent();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object ReportData
        {
            get { return GetValue(ReportDataProperty); }
            set { SetValue(ReportDataProperty, value); }
        }

        public object ReportInfo
        {
            get { return GetValue(ReportInfoProperty); }
            set { SetValue(ReportInfoProperty, value); }
        }

        public string ReportDataName
        {
            get { return (string)GetValue(ReportDataNameProperty); }
            set { SetValue(ReportDataNameProperty, value); }
        }

        public string ReportId
        {
            get { return (string)GetValue(ReportIdProperty); }
            set { SetValue(ReportIdProperty, value); }
        }

        private static void ReportIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ReportPreviewAdv ctrl)
            {
                ctrl._report = null;
                ctrl.reportCompiled = false;
                ctrl.LoadReport();
            }
        }

        ReportAdv _report;

        private void LoadReport()
        {
            // Busy is not awaited. Its own catch reports failures, so the caller continues at
            // once.
            Busy(async () => { await LoadReportAsync(); });
        }

        private void CompileReport()
        {
            if (!reportCompiled && _report != null)
            {
                var rpt = _report.StiReport();
                rpt.Compile();
                rpt.Render(false);
                reportCompiled = true;
                PreviewControl.Report = rpt;
            }
        }

        private void ReCompileReport()
        {
            reportCompiled = false;
            CompileReport();
        }

        private async Task LoadReportAsync()
        {
            try
            {
                if (ReportId != null)
                {
                    // The report is built only once. While the viewer is not yet loaded this step
                    // is skipped, and PreviewControl_Loaded starts the load again.
                    if (_report == null && PreviewControl.IsLoaded)
                    {
                        _report = new ReportAdv(ReportId, ReportData, ReportInfo,ReportDataName, Locator);
                        await _report.LoadReportDoc();
                    }


                    // Compiling and assigning the viewer's Report go through the control's
                    // Dispatcher, so they run on its UI thread. They are skipped if the control is
                    // not loaded.
                    Dispatcher.Invoke(() =>
                    {
                        if (IsLoaded)
                            CompileReport();
                    });
                }
            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }
        }

        bool IsControlLoaded { get; set; } = false;
        private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            IsControlLoaded = true;
            LoadReport();
        }

        #region busy functions
        /// <summary>
        /// Counts overlapping Busy calls so that IsBusy turns off only when the last one finishes.
        /// </summary>
        int busyCounter = 0;

        /// <summary>
        /// Starts the 300 ms delay before running the task and awaits it afterwards, so the busy
        /// state lasts at least that long even when the task finishes quickly. Errors go to
        /// Locator.SendError instead of propagating, and RemoveBusy always runs.
        /// </summary>
        protected async Task Busy(Func<Task> task)
        {
            try
            {
                AddBusy();
                var dly = Task.Delay(300);
                await task();
                await dly;
            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }

        public void AddBusy()
        {
            busyCounter++;
            IsBusy = true;
        }

        public void RemoveBusy()
        {
            // The guard keeps the counter from going below zero if RemoveBusy is called more often
            // than AddBusy.
            if (busyCounter > 0)
            {
                busyCounter--;
                if (busyCounter <= 0)
                    IsBusy = false;
            }
        }
        #endregion busy functions
        private void PreviewControl_PageDesign(object sender, RoutedEventArgs e)
        {
            Design();
        }

        private void PreviewControl_ParametersSubmitProcessing(object sender, ParametersSubmitProcessingEventArgs e)
        {
        }

        private void RadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Design();
        }

        /// <summary>
        /// Calls Design on the current report, then forces a fresh compile and render into the
        /// viewer. Nothing happens before a report is loaded.
        /// </summary>
        public void Design()
        {
            if (_report != null)
            {
                _report.Design();
                ReCompileReport();
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            ReCompileReport();
        }
    }
}
