/*
 * Code-behind for the labor grid view. Its toolbar handlers pass the grid's rows to the bound view
 * model for preview, printing, saving to PDF or report design. Every handler follows the same
 * steps and does nothing when the data context is not a JobLaborViewModel.
 */
using DevExpress.Xpf.Grid;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static DevExpress.Xpf.Docking.VisualElements.GroupLayoutElement;

namespace DorriRio;
/// <summary>
/// Interaction logic for JobLaborView.xaml
/// </summary>
public partial class JobLaborView : UserControl
{
    public JobLaborView()
    {
        InitializeComponent();
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {

    }

    private void JobLaborViewPreview_Click(object sender, RoutedEventArgs e)
    {
        // Takes every row in the items source, not only highlighted rows. A null or non-enumerable
        // source becomes an empty sequence, so the view model never receives null.
        var gc = dgLabor.ItemsSource as System.Collections.IEnumerable
                 ?? Enumerable.Empty<object>();
        // OfType<object> drops null entries from the source.
        var selected = gc.OfType<object>();

        if (this.DataContext is JobLaborViewModel vm)
            vm.Preview(selected);

    }

    private void JobLaborViewPrint_Click(object sender, RoutedEventArgs e)
    {
        var gc = dgLabor.ItemsSource as System.Collections.IEnumerable
                 ?? Enumerable.Empty<object>();
        var selected = gc.OfType<object>();

        if (this.DataContext is JobLaborViewModel vm)
            vm.Print(selected);
    }

    private void JobLaborViewSave_Click(object sender, RoutedEventArgs e)
    {
        var gc = dgLabor.ItemsSource as System.Collections.IEnumerable
                 ?? Enumerable.Empty<object>();
        var selected = gc.OfType<object>();

        if (this.DataContext is JobLaborViewModel vm)
            vm.SaveToPdf(selected);
    }

    private void JobLaborViewDesign_Click(object sender, RoutedEventArgs e)
    {
        var gc = dgLabor.ItemsSource as System.Collections.IEnumerable
                 ?? Enumerable.Empty<object>();
        var selected = gc.OfType<object>();

        if (this.DataContext is JobLaborViewModel vm)
            vm.Design(selected);
    }
}
