/*
 * Loads the XAML-defined layout of the QuickBooks sync view.
 */
using System.Windows.Controls;

namespace DorriRio.Jobs;

public partial class QuickbooksSyncView : UserControl
{
    public QuickbooksSyncView()
    {
        InitializeComponent();
    }
}
