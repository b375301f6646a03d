using System.Windows.Controls;

namespace DorriRio.Welding;

/// <summary>
/// Interaction logic for WPSManagerView.xaml
/// </summary>
public partial class WPSManagerView : UserControl
{
    public WPSManagerView()
    {
        // InitializeComponent loads the XAML; named elements stay null until it runs.
        InitializeComponent();
    }
}
