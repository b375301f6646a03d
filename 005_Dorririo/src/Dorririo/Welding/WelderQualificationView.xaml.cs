using System.Windows.Controls;

namespace DorriRio.Welding;

/// <summary>
/// Interaction logic for WelderQualificationView.xaml
/// </summary>
public partial class WelderQualificationView : UserControl
{
    public WelderQualificationView()
    {
        // InitializeComponent loads the XAML; named elements stay null until it runs.
        InitializeComponent();
    }
}
