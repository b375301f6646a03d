using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Material
{
    /// <summary>
    /// Interaction logic for SalesTaxView.xaml
    /// </summary>
    public partial class SalesTaxView : UserControl
    {
        /// <summary>
        /// Tax-rate editor. Its XAML names the AddRate, RemoveRate and SaveRates menu items and a
        /// rates grid.
        /// </summary>
        public SalesTaxView()
        {
            InitializeComponent();
        }
    }
}
