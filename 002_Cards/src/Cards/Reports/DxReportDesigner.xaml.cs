/*
 * Hosts a report designer control that edits a DxReport's layout, with save commands that upload
 * the layout to the report service. Setting Report loads that report's XtraReport into the
 * designer. The custom command set reads the report back from the view when the user saves.
 */
using Cards.Documents;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.UI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Reports
{
    /// <summary>
    /// Interaction logic for DxReportDesigner.xaml
    /// </summary>
    public partial class DxReportDesigner : UserControl
    {

        /// <summary>
        /// The report being edited. The save commands read it through Report to get the Id and info
        /// record they store.
        /// </summary>
        DxReport? _report;

        public DxReportDesigner(ILocator loc)
        {
            InitializeComponent();
            // Replaces the designer's default commands so that saving goes through the report
            // service.
            designer.Commands = new CustomDesignerCommands(this, loc);
        }

        public XtraReport? DocumentSource
        {
            get
            {
                return designer.DocumentSource as XtraReport;
            }
            set
            {
                designer.DocumentSource = value;
            }
        }

        public DxReport? Report
        {
            get { return _report; }
            set
            {
                _report = value;
                // The designer's document is switched to this report's XtraReport, so Report
                // should be assigned after Build has loaded the layout.
                DocumentSource = _report.Report;
            }
        }
    }

    public class CustomDesignerCommands : ReportDesignerCommands
    {
        DxReportDesigner _view;
        ILocator loc;

        public CustomDesignerCommands(DxReportDesigner view, ILocator loc)
        {
            _view = view;
            this.loc = loc;
        }

        /// <summary>
        /// This override has an empty body, so the designer's Save As command does nothing.
        /// </summary>
        protected override void SaveDocumentAs()
        {
        }

        /// <summary>
        /// Uploads the active designer document's layout under the report's Id, then saves its info
        /// record. Nothing happens when no report is attached. Any exception goes to the error
        /// service rather than escaping this async void handler.
        /// </summary>
        protected async override void SaveDocument()
        {
            try
            {
                var rpt = _view.Report;
                if (rpt != null)
                {
                    await _view.designer.ActiveDocument.SaveOnline(rpt.Id, loc);
                    await rpt.SaveReportInfo(loc);
                }
            }
            catch (Exception ex)
            {
                await ErrorServiceFactory.Current.SendAsync(ex);
            }
        }
    }
}
