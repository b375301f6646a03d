/*
 * Code-behind for the permission testing control; it only initializes its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Shell
{
    public partial class PermissionTestView : UserControl
    {
        public PermissionTestView()
        {
            InitializeComponent();
        }
    }
}
