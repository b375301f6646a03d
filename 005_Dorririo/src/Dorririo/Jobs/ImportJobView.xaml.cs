/*
 * Code-behind for the job import screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DorriRio.Jobs
{
    public partial class ImportJobView : UserControl
    {

        public ImportJobView()
        {
            InitializeComponent();
        }

    }
}
