/*
 * Code-behind for the save-as view. The export button forwards to the view model's ExportMRT when
 * the DataContext is a ReportSaveAsViewModel, and does nothing otherwise.
 */
using System.Windows.Controls;

namespace Cards.Reports
{
    /// <summary>
    /// Interaction logic for ReportSaveAsView.xaml
    /// </summary>
    public partial class ReportSaveAsView : UserControl
    {
        public ReportSaveAsView()
        {
            InitializeComponent();
        }

        private void ExportMRT_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is ReportSaveAsViewModel rsvm)
            {
                rsvm.ExportMRT();
            }
        }
    }
}
