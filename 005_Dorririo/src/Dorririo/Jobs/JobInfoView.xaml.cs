/*
 * Code-behind for the job info view: besides loading its XAML, it forwards a rates view's
 * recalculation request to the JobInfoViewModel bound as DataContext. The cast uses "as" with a
 * null-conditional call, so a missing or differently typed DataContext makes the request do
 * nothing.
 */
using Cards.Documents;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using System.Windows;
using System.Windows.Controls;
using Cards.Services;
using Cards.Reports;
using CommunityToolkit.Mvvm.Messaging;
using DevExpress.Spreadsheet;
using Cards.Services.Services;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobInfoView.xaml
    /// </summary>
    public partial class JobInfoView : BaseUserControl
    {
        public JobInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An edited job rate recalculates the job.
        /// </summary>
        private void RatesView_RecalcRequest(object sender, System.EventArgs e)
        {
            (DataContext as JobInfoViewModel)?.RecalcJob();
        }
    }
}
