/*
 * Code-behind for a user control whose click handler hands the work to its view model: it asks the
 * DataContext to add to the standard requirements.
 */
using Cards.Documents;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
        public partial class JobRequirementsView : UserControl
        {
                public JobRequirementsView()
                {
                        InitializeComponent();
                }

                private void AddToStandard_Click(object sender, RoutedEventArgs e)
                {
                        // If the DataContext is not a JobInfoViewModel, the cast yields null and
                        // the click does nothing.
                        var vm = DataContext as JobInfoViewModel;
                        vm?.AddToStandardRequirements();
                }
        }
}
