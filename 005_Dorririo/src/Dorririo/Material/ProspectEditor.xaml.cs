/*
 * Code-behind for the prospect editor: it loads the XAML layout, and the OpenAllMenu click handler
 * has an empty body.
 */
using Cards;
using Cards.Material;
using System.Windows.Controls;

namespace DorriRio.Material
{
    /// <summary>
    /// Interaction logic for ProspectEditor.xaml
    /// </summary>
    public partial class ProspectEditor : UserControl
    {
        public ProspectEditor()
        {
            InitializeComponent();
        }

        private void OpenAllMenu_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
