/*
 * Code-behind that only builds the view's XAML-defined content.
 */
using System.Windows.Controls;

namespace DorriRio.Shell
{
    public partial class TestMTypeMSizeView : UserControl
    {
        public TestMTypeMSizeView()
        {
            InitializeComponent();
        }
    }
}
