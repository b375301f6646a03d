/*
 * Code-behind for a user control; its constructor does no work.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Shell.Login;

public partial class MicrosoftLoginView : UserControl
{
    public MicrosoftLoginView()
    {
    }
}
