/*
 * Code-behind for the drawings view; it only loads its XAML.
 */
using System.Windows.Controls;


namespace DorriRio.Jobs
{
    public partial class DrawingsView : UserControl
    {
        public DrawingsView()
        {
            InitializeComponent();
        }
    }
}
