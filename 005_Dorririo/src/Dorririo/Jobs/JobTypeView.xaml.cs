/*
 * Code-behind for a job type view that only loads its XAML content.
 */
using System.Windows.Controls;

namespace DorriRio.Jobs;

public partial class JobTypeView : UserControl
{
    public JobTypeView()
    {
        InitializeComponent();
    }
}
