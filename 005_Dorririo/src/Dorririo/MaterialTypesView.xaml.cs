/*
 * Builds the XAML-defined material types control; its dgMtypes grid is what MaterialTypesViewModel
 * opens for editing when a new type is added.
 */
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio
{
    public partial class MaterialTypesView : UserControl
    {
        public MaterialTypesView()
        {
            InitializeComponent();
        }

        private void EditableListBox_ItemEditEnded(object sender, EditItemEventArgs e)
        {
        }

        private void EditableListBox_ItemEditEnded_1(object sender, EditItemEventArgs e)
        {
        }
    }
}
