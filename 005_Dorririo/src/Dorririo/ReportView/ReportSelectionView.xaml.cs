/*
 * Code-behind for the report list view; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.ReportView
{
    public partial class ReportSelectionView : UserControl
    {
        public ReportSelectionView() => InitializeComponent();
    }
}
