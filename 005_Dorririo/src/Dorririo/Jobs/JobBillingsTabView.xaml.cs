/*
 * Code-behind for the job billings tab. When a list edit is committed, it asks the bound
 * JobInfoViewModel's job to recalculate its price. Rows dropped on the list are passed to
 * DropAttach as attachments.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Calteto.UI.Tools;
using Calteto.Documents;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobBillingsTabView.xaml
    /// </summary>
    public partial class JobBillingsTabView : UserControl, IAttachmentView
    {
        public JobBillingsTabView()
        {
            InitializeComponent();
        }

        private void List_EditCommited(object sender, EditCommittedEventArgs args)
        {
            JobInfoViewModel vm = DataContext as JobInfoViewModel;
            if (vm != null)
            {
                // If the DataContext is not a JobInfoViewModel, or the job is null, nothing is
                // recalculated.
                vm.Job?.RecalcJobPrice();
            }
        }

        private void RowDroped(object sender, RowDropEventArgs e)
        {
            this.DropAttach(e);
        }
    }
}
