using System.Windows.Controls;

namespace DorriRio.Welding;

/// <summary>
/// Interaction logic for WeldManagerItem.xaml
/// </summary>
public partial class WeldManagerItem : UserControl
{
    public WeldManagerItem()
    {
        // InitializeComponent loads the XAML; named elements stay null until it runs.
        InitializeComponent();
    }
}
