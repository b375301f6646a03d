using System.Windows.Controls;

namespace DorriRio.WebViews;

/// <summary>
/// Interaction logic for WebPageView.xaml
/// </summary>
public partial class WebPageView : UserControl
{
    public WebPageView()
    {
        // InitializeComponent loads the XAML; named elements stay null until it runs.
        InitializeComponent();
    }
}
