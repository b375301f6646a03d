/*
 * Code-behind for the billing import screen; it only loads its XAML.
 */
using System.Windows.Controls;
using System.Windows;


namespace DorriRio.Jobs
{
    public partial class ImportBillingView : UserControl
    {

        public ImportBillingView()
        {
            InitializeComponent();
        }

    }
}
