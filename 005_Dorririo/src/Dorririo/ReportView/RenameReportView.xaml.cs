/*
 * A dialog body for renaming a report. The edited name lives in a dependency property so the
 * markup can bind to it; RenameReport fills it with the current name and reads it back after the
 * user confirms.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.ReportView
{
    /// <summary>
    /// Interaction logic for RenameReportView.xaml
    /// </summary>
    public partial class RenameReportView : UserControl
    {
        public static readonly DependencyProperty ReportNameProperty = DependencyProperty.Register(
            nameof(ReportName), typeof(string), typeof(RenameReportView));

        public RenameReportView()
        {
            InitializeComponent();
        }

        public string ReportName
        {
            get { return (string)GetValue(ReportNameProperty); }
            set { SetValue(ReportNameProperty, value); }
        }
    }
}
