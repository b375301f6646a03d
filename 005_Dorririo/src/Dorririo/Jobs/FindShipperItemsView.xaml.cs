using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
    public partial class FindShipperItemsView : UserControl
    {
        /// <summary>
        /// No handlers here: the menu items bind by name, the edit controls to the search
        /// parameters and the grid to the items.
        /// </summary>
        public FindShipperItemsView()
        {
            InitializeComponent();
        }
    }
}
