/*
 * Code-behind for the home view; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DorriRio
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
