using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
    public partial class FindShipperItemsView : UserControl
    {
        /// <summary>
        /// The menu items and edit controls have no handlers or bindings here. Only the grid binds
        /// to the view model.
        /// </summary>
        public FindShipperItemsView()
        {
            InitializeComponent();
        }
    }
}
