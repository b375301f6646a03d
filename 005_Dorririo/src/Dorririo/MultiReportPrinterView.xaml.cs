using System.Windows.Controls;

namespace DorriRio
{
    /// <summary>
    /// The payroll reports screen; its controls bind by name to MultiReportPrinterViewModel.
    /// </summary>
    public partial class MultiReportPrinterView : UserControl
    {
        public MultiReportPrinterView() => InitializeComponent();
    }
}
