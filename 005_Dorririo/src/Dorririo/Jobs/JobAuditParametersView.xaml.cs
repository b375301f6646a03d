/*
 * Code-behind for the job audit parameters control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobAuditParametersView.xaml
    /// </summary>
    public partial class JobAuditParametersView : UserControl
    {
        public JobAuditParametersView()
        {
            InitializeComponent();
        }

    }
}
