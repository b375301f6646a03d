using System.Windows.Controls;

namespace DorriRio.Tasks;

/// <summary>
/// The editor of one work scope (WorkScopeViewModel); Save binds by name.
/// </summary>
public partial class WorkScopeView : UserControl
{
    public WorkScopeView()
    {
        InitializeComponent();
    }
}
