using System.Windows.Controls;

namespace DorriRio.Shell
{
    public partial class TestMTypeMSizeView : UserControl
    {
        /// <summary>
        /// The markup declares no content, so this control shows nothing.
        /// </summary>
        public TestMTypeMSizeView()
        {
            InitializeComponent();
        }
    }
}
