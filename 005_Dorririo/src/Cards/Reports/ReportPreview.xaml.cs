/*
 * Code-behind for the SReportPreview view, which hosts a report viewer that takes its report from
 * an SReportPreviewViewModel.
 */
using System.ComponentModel.Design;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using Stimulsoft.Base;
using Stimulsoft.Report;
using Stimulsoft.Report.Viewer;
using Calteto.Repository;
using Calteto.Tools;
using Cards.Services;

namespace Cards.Reports
{
    /// <summary>
    /// Interaction logic for ReportPreview.xaml
    /// </summary>
    public partial class SReportPreview : UserControl
    {
        public SReportPreview()
        {
            InitializeComponent();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// The viewer gets its report only when it loads with an SReportPreviewViewModel as its
        /// DataContext. A DataContext set after loading is not picked up here.
        /// </summary>
        private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is SReportPreviewViewModel rpt)
            {
                PreviewControl.Report = rpt.Report;
            }
        }

        private void SaveToPdf(object sender, RoutedEventArgs e)
        {
            if (DataContext is SReportPreviewViewModel rpt)
            {
                var filename = rpt.ReportBase.FileName;
            }
        }
    }
}
