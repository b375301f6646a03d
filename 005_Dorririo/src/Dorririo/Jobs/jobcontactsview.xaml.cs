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

    private void SortButton_SortRequest(object sender, ListSortDirection? direction, bool shift, SortType sortType)
    {
    }
}
