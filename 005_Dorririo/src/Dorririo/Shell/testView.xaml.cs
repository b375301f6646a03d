using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;

namespace DorriRio.Shell;

/// <summary>
///     Interaction logic for testView.xaml
/// </summary>
public partial class testView : UserControl
{
    /// <summary>
    /// Code-behind only builds the visual tree; the menu item carries no handler here.
    /// </summary>
    public testView()
    {
        InitializeComponent();
    }
}
