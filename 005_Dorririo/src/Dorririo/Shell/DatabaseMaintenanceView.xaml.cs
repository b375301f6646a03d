/*
 * Code-behind for a maintenance view in which a text box wired to the change handler scrolls to
 * its end, so the newest text stays visible.
 */
using System.Windows.Controls;

namespace DorriRio.Shell
{
    /// <summary>
    /// Interaction logic for DatabaseMaintenanceView.xaml
    /// </summary>
    public partial class DatabaseMaintenanceView : UserControl
    {
        public DatabaseMaintenanceView()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox tb) tb.ScrollToEnd();
        }
    }
}
