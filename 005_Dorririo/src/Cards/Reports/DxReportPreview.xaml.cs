/*
 * Presents a DxReport in its own tab. Preview sends an OpenTabMessage through the caller, when
 * there is one, and the report's underlying XtraReport is exposed as DocumentSource for the view.
 * SaveAction exports the report to PDF using the title and the initial path.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Tools;
using DorriRio;
using Cards.Micro;

namespace Cards.Reports
{
    [View(typeof(DxReportPreviewView))]
    public class DxReportPreviewViewModel : CardsViewModelBase, IReportPreviewViewModel
    {
        public override bool ReleasesCacheOnClose => true;
        public override bool DropsRepositoryOnClose => true;
        private string _title;
        private string _initialPath;
        DxReport rpt;

        public DxReportPreviewViewModel(TMessenger caller, DxReport report, ILocator loc, string title, string initalPath) : base(loc)
        {
            rpt = report;
            _title = title;
            _caller = caller;
            _initialPath = initalPath;

            // The lambda reads _title and _initialPath when it is invoked, not when it is built,
            // so later changes to those fields affect the export.
            SaveAction = () => report.SaveToPdf(_title, _initialPath, Locator);
        }

        public override string DisplayName { get { return _title; } }

        public async Task Preview()
        {
            _caller?.Send(new OpenTabMessage(this));
            await Task.Delay(20);
        }

        public DxReport Report
        {
            get { return rpt; }
        }

        public DevExpress.XtraReports.UI.XtraReport DocumentSource { get => rpt.Report; }

        public Action SaveAction { get; set; }
    }
}
