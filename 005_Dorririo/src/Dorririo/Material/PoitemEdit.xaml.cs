/*
 * Code-behind for the PO item editor: it loads the XAML layout and subscribes to
 * DataContextChanged, and the handler reads the new context into a local.
 */
using Cards;
using Cards.Material;
using Microsoft.Identity.Client;
using System.Windows.Controls;


namespace DorriRio.Material
{
    /// <summary>
    /// Interaction logic for PoitemEdit.xaml
    /// </summary>
    public partial class PoitemEdit : UserControl
    {
        public PoitemEdit()
        {
            InitializeComponent();
            this.DataContextChanged += PoitemEdit_DataContextChanged;
        }

        private void PoitemEdit_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var mgr = e.NewValue;
        }
    }
}
