/*
 * TabControl that selects its first tab on load when it has tabs and nothing is selected yet. The
 * check runs again on each Loaded event.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calteto.UI.Tools
{
    public class TTabControl : TabControl
    {
        public TTabControl()
            : base()
        {
            this.Loaded += TTabControl_Loaded;
        }

        private void TTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItem == null && this.Items.Count > 0)
            {
                this.SelectedIndex = 0;
            }
        }
    }
}
