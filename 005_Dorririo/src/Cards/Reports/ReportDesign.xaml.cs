/*
 * Code-behind for the report designer view. Once the designer control loads, it shows the Report
 * of a ReportDesignViewModel DataContext, and it does nothing for any other DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Stimulsoft.Report;

namespace Cards.Reports
{
    /// <summary>
    /// Interaction logic for ReportDesign.xaml
    /// </summary>
    public partial class ReportDesign : UserControl
    {
        public ReportDesign()
        {
            InitializeComponent();
        }

        private void DesignControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ReportDesignViewModel rpt)
            {
                DesignControl.Report = rpt.Report;
            }
        }
    }
}
