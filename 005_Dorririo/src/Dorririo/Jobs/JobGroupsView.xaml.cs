/*
 * Code-behind for the job groups user control. Its constructor only loads the XAML.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using DevExpress.Spreadsheet;
using System.Data;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using System.Windows;
using System.Windows.Controls;
using DataTable = System.Data.DataTable;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobGroupsView.xaml
    /// </summary>
    public partial class JobGroupsView : UserControl
    {
        public JobGroupsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The children-expanded, edit-request and edit-committed manager handlers all have empty
        /// bodies, so these events run no code-behind logic.
        /// </summary>
        private void manager_ChildrenExpanded(object obj)
        {
        }

        private void manager_RequestEditItem(object obj)
        {
        }

        private void manager_EditCommited(object sender, Calteto.UI.Tools.EditCommittedEventArgs args)
        {
        }
    }
}
