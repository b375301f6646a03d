using Cards;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for AssembliesView.xaml
    /// </summary>
    public partial class AssembliesView : UserControl
    {
        /// <summary>
        /// The XAML for this view defines only an empty Grid.
        /// </summary>
        public AssembliesView()
        {
            InitializeComponent();
        }

    }
}
