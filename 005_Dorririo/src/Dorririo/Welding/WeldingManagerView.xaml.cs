using System.Windows.Controls;

namespace DorriRio.Welding;

/// <summary>
/// Interaction logic for WeldingManagerView.xaml
/// </summary>
public partial class WeldingManagerView : UserControl
{
    public WeldingManagerView()
    {
        // InitializeComponent loads the XAML; named elements stay null until it runs.
        InitializeComponent();
    }
}
