/*
 * Code-behind for the user manager control; it only loads its XAML.
 */
using Cards.Documents;
using Dorririo.ViewModels;
using System.Windows.Controls;

namespace DorriRio.Shell
{
    public partial class UserManagerView : UserControl
    {
        public UserManagerView()
        {
            InitializeComponent();
        }

    }
}
