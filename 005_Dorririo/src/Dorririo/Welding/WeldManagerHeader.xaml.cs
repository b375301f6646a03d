using System.Windows.Controls;

namespace DorriRio.Welding;

/// <summary>
/// Interaction logic for WeldManagerHeader.xaml
/// </summary>
public partial class WeldManagerHeader : UserControl
{
    public WeldManagerHeader()
    {
        // InitializeComponent loads the XAML; named elements stay null until it runs.
        InitializeComponent();
    }
}
