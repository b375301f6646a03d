using System.Linq;
using System.Windows.Controls;
using Cards.Documents;

namespace DorriRio.Jobs;

/// <summary>
/// View for a job's billings. Fills the AR aging grid when its tab is selected.
/// </summary>
public partial class JobBillingsView : UserControl
{
    public JobBillingsView()
    {
        InitializeComponent();
    }

    // Selecting the AR Aging tab rebuilds the aging grid. SelectionChanged
    // events bubbling up from nested selectors are ignored.
    private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Events from nested selectors bubble up with another Source, so only this tab control's
        // own selection changes rebuild the grid.
        if (e.Source != sender) return;
        if (sender is not TabControl tabControl) return;
        if (tabControl.SelectedItem is not TabItem tab) return;
        // Matched on the header text, so renaming "AR Aging" in the XAML stops the grid from
        // filling.
        if (tab.Header as string != "AR Aging") return;
        if (DataContext is not JobInfoViewModel vm) return;

        // Null billings become an empty list; customer name and job number may pass through as
        // null.
        AgingGrid.ItemsSource = QuickbooksArAging.Build(
            vm.Billings ?? Enumerable.Empty<jobBilling>(),
            vm.Job?.customer?.Name,
            vm.Job?.number,
            QuickbooksArAging.UtcDate);
    }
}
