using System.Windows.Controls;

namespace DorriRio.Shell;

/// <summary>
/// The save prompt shown when a screen with unsaved changes closes; its DataContext is the screen.
/// </summary>
public partial class AskToSaveView : UserControl
{
    public AskToSaveView()
    {
        InitializeComponent();
    }
}
