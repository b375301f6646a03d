/*
 * Shows a report preview whose document and save behavior come from a view model supplied through
 * DataContext. When a view model arrives, the view builds a cached, memory-backed report source
 * from it and starts generating pages. The preview control's Save command is replaced by the
 * model's SaveAction.
 */
using DevExpress.XtraPrinting.Caching;
using DevExpress.XtraReports.UI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Cards.Reports
{
    /// <summary>
    /// Interaction logic for DxReportPreviewView.xaml
    /// </summary>
    public partial class DxReportPreviewView : UserControl
    {
        public DxReportPreviewView()
        {
            InitializeComponent();
            // All setup waits for DataContext. Until a view model is assigned, the preview control
            // has no document.
            DataContextChanged += DxReportPreviewView_DataContextChanged;
        }

        void DxReportPreviewView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Values that do not implement IReportPreviewViewModel, including null, are ignored
            // and the current document is kept.
            if (e.NewValue is IReportPreviewViewModel vm)
            {
                // so that the save button can save pdf on the utils enclosing tab grouping
                previewControl.SaveAction = vm.SaveAction;

                //https://supportcenter.devexpress.com/ticket/details/t960378/error-when-using-xtrapreview-mdidocument-when-there-are-multiple-preview-windows
                var storage = new MemoryDocumentStorage();
                // Each view model gets its own in-memory storage, so separate preview windows do
                // not share cached pages.
                var rs = new CachedReportSource(vm.DocumentSource, storage);
                this.previewControl.DocumentSource = rs;
                // begin async
                rs.CreateDocumentAsync();
            }
        }
    }

    /// <summary>
    /// Preview control whose Save command runs an injected action instead of the default save. When
    /// SaveAction is null, Save does nothing.
    /// </summary>
    public class CardsDxPreviewControl : DevExpress.Xpf.Printing.DocumentPreviewControl
    {
        public Action? SaveAction { get; set; }

        public override void Save()
        {
            this.SaveAction?.Invoke();
        }
    }

    public class ReportPreviewViewModel : IReportPreviewViewModel
    {
        public string DisplayName
        {
            get; set;
        }

        public DxReport Report { get; set; }

        public DevExpress.XtraReports.UI.XtraReport DocumentSource
        {
            get
            {
                // Read through Report on every access, so Report must be set before the view reads
                // DocumentSource.
                return Report.Report;
            }
        }

        public Action SaveAction { get; set; }

        /// <summary>
        /// Completes immediately and does nothing.
        /// </summary>
        public Task Preview()
        {
            return Task.FromResult(0);
        }

    }
}
