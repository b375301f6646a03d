/*
 * Code-behind of the status row view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DorriRio.Shell
{
    public partial class ShellStatusView : UserControl
    {
        public ShellStatusView()
        {
            InitializeComponent();
        }
    }
}
