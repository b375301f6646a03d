/*
 * Builds the XAML-defined material sizes control and, each time it loads, tags the dgMtypes grid
 * with the fixed automation id MaterialSizes.Grid for UI automation lookups.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio
{
    public partial class MaterialSizesView : UserControl
    {
        public MaterialSizesView()
        {
            InitializeComponent();
            Loaded += (_, _) =>
            {
                AutomationProperties.SetAutomationId(dgMtypes, "MaterialSizes.Grid");
            };
        }

        private void EditableListBox_ItemEditEnded(object sender, EditItemEventArgs e)
        {
            var viewModel = DataContext as MaterialSizesViewModel;
        }
    }
}
