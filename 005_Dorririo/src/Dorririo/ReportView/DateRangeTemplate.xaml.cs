using System.Windows;
using System.Windows.Controls;

namespace DorriRio.ReportView
{
    /// <summary>
    /// Interaction logic for DateRangeTemplate.xaml
    /// </summary>
    public partial class DateRangeTemplate : UserControl
    {
        /// <summary>
        /// Created by ReportParametersView for DATERANGE parameters, with the ReportParameter as
        /// DataContext.
        /// </summary>
        public DateRangeTemplate() => InitializeComponent();
    }
}
