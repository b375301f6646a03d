/*
 * WPF user control that builds its XAML-defined content, then sets up bindings.
 */
using System.Windows.Controls;

namespace DorriRio;

public partial class Shell2View : UserControl
{
    public Shell2View()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so named XAML elements already exist here.
        InitBindings();
    }

    void InitBindings()
    {
    }
}
