using System.Windows.Controls;

namespace DorriRio.ReportView
{
    /// <summary>
    /// Interaction logic for DateTemplate.xaml
    /// </summary>
    public partial class DateTemplate : UserControl
    {
        /// <summary>
        /// Created by ReportParametersView for DATE parameters, with the ReportParameter as
        /// DataContext.
        /// </summary>
        public DateTemplate() => InitializeComponent();
    }
}
