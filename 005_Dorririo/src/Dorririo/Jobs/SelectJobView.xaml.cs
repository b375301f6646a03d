/*
 * Loads the XAML-defined layout of the job selection view.
 */
using System.Windows.Controls;

namespace DorriRio.Jobs
{   
    public partial class SelectJobView: UserControl
    {
        public SelectJobView()
        {
            InitializeComponent();
        }
    }
}
