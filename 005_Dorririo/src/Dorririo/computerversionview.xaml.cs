/*
 * Code-behind for the computer version list. The Delete button gathers the rows selected in
 * VersionList and passes them to the view model's DeleteSelectedAsync. It then turns the result
 * into alerts for an empty selection, a partial or total failure, or an exception.
 */
using Cards.Documents;
using DorriRio.Shell;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio;

public partial class ComputerVersionView : UserControl
{
    public ComputerVersionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This handler is async void, so the try/catch below is where delete exceptions get reported.
    /// </summary>
    async void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ComputerVersionViewModel vm)
        {
            return;
        }

        // When there is no Selection, an empty list is passed, which DeleteSelectedAsync reports
        // as nothing selected.
        var selected = VersionList.Selection?.GetSelectedItems<ComputerVersion>().ToList()
            ?? new List<ComputerVersion>();
        try
        {
            var result = await vm.DeleteSelectedAsync(selected);
            if (result.NoneSelected)
            {
                DialogService.Alert("Select one or more computers to delete.");
                return;
            }

            if (result.Failed > 0)
            {
                DialogService.Alert(result.Deleted == 0 ? "Could not delete the selected computers." : "Some computers could not be deleted.");
            }
        }
        catch (Exception)
        {
            DialogService.Alert("Could not delete the selected computers.");
        }
    }
}
