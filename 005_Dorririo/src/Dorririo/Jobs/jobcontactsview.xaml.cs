using System.ComponentModel;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Jobs;

/// <summary>
/// View for a job's contacts.
/// </summary>
public partial class JobContactsView : UserControl
{
    public JobContactsView()
    {
        InitializeComponent();
    }

    // The context menu is outside the view's tree, so its items call the view model here.
    private void NewJobContact_Click(object sender, System.Windows.RoutedEventArgs e) => (DataContext as JobInfoViewModel)?.NewJobContact();

    private void RemoveJobContact_Click(object sender, System.Windows.RoutedEventArgs e) => (DataContext as JobInfoViewModel)?.RemoveJobContact();

    private void SortButton_SortRequest(object sender, ListSortDirection? direction, bool shift, SortType sortType)
    {
    }
}
