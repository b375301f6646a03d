/*
 * Code-behind for a grid view of nesting parts and nesting results, whose handlers pass work to
 * the JobTakeoffViewModel found in DataContext. The preview, PDF and print handlers call
 * GetMockNest to build a separate jobNest from the current nest plus only the selected result
 * groups, then hand it to the view model. The copy handlers turn selected or all result groups
 * into materials or summary items, pass them to the view model, and post a status message through
 * the messenger resolved from the locator.
 */
using Cards.Documents;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Tools;
using Dorririo.ViewModels;

namespace DorriRio.Jobs;

public partial class JobNestView : UserControl
{
    public JobNestView()
    {
        InitializeComponent();
    }


    void PriceEditEnded(object sender, DevExpress.Xpf.Grid.RowEventArgs e)
    {
        var vm = DataContext as JobTakeoffViewModel;
    }
    void CheckChanged(object sender, EventArgs e)
    {
        var vm = DataContext as JobTakeoffViewModel;
    }

    void DeleteSelectedParts_Click(object sender, RoutedEventArgs e)
    {
        if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel vm)
        {
            // OfType skips selected rows that are not NestingItem; the query is deferred, so it is
            // evaluated when DeleteNestParts enumerates it.
            var list = nestPartsGrid.SelectedItems.OfType<NestingItem>();

            vm.DeleteNestParts(list);
        }
    }

    async void PreviewSelectedResults(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as JobTakeoffViewModel;
        if (vm != null && nestResultsGrid.SelectedItems.Count > 0)
        {
            var mock = await GetMockNest(vm);
            await vm.PreviewNest(mock);
        }
    }


    /// <summary>
    /// Fills a new jobNest from the view model's current nest and size cache, then sets its results
    /// to the selected NestingResultGroup rows, so output covers only the selection and the current
    /// nest itself is left alone.
    /// </summary>
    async Task<jobNest> GetMockNest(JobTakeoffViewModel vm)
    {
        var res = nestResultsGrid.SelectedItems.OfType<NestingResultGroup>();
        var nest = vm.CurrentNest;

        var mock = new jobNest();
        await mock.Populate(nest, vm.SizeCache);
        mock.SetResults(res);
        return mock;
    }


    void CopyResults_Click(object sender, RoutedEventArgs e)
    {
        if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel vm)
        {
            ILocator loc = vm.Locator;
            // With a selection only those groups are copied; with none, every grouped result of
            // the current nest is copied.
            if (nestResultsGrid.SelectedItems.Count > 0)
            {
                List<IMaterial> items = nestResultsGrid.SelectedItems.OfType<NestingResultGroup>().Select(n => n.ToMaterial(loc)).ToList();
                vm.CopyMaterial(items);
                // The status message uses the Locator property, which reads DataContext as
                // IHaveLocator, not the vm.Locator used for the materials.
                SendStatusUpdate("Selected Results Copied", Locator);
                return;
            }
            else
            {
                var items = vm.CurrentNest.GroupedResults.Select(n => n.ToMaterial(loc));
                vm.CopyMaterial(items);
                SendStatusUpdate("All Results Copied", Locator);

            }
        }
    }

    /// <summary>
    /// The null-forgiving cast throws a NullReferenceException when DataContext does not implement
    /// IHaveLocator.
    /// </summary>
    ILocator Locator => (DataContext as IHaveLocator)!.Locator;

    /// <summary>
    /// A null message falls back to "Copied"; the text is sent as a StatusUpdateMessage through the
    /// TMessenger resolved from the given locator.
    /// </summary>
    static void SendStatusUpdate(string? message, ILocator loc)
    {
        string s = message ?? "Copied";
        var messenger = loc.Resolve<TMessenger>();
        messenger.Send(new StatusUpdateMessage()
        {
            Description = s
        });
    }

    async void SaveToPdfSelectedResults(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as JobTakeoffViewModel;
        if (vm != null && nestResultsGrid.SelectedItems.Count > 0)
        {
            var mock = await GetMockNest(vm);
            await vm.SaveNestToPdf(mock);
        }
    }

    async void PrintSelectedResults(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as JobTakeoffViewModel;
        if (vm != null && nestResultsGrid.SelectedItems.Count > 0)
        {
            var mock = await GetMockNest(vm);
            await vm.PrintNest(mock);
        }
    }

    void CopySelectedResults_Click(object sender, RoutedEventArgs e)
    {
        if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel vm && nestResultsGrid.SelectedItems.Count > 0)
        {
            // SelectMany flattens each selected group's Items into one list, so the summary lists
            // individual items rather than groups.
            var items = nestResultsGrid.SelectedItems.OfType<NestingResultGroup>().SelectMany(n => n.Items).ToList();
            vm.CopySummary(items);
            SendStatusUpdate("Selected Results Summary Copied", Locator);
        }

    }

    void ClearSelectedResults_Click(object sender, RoutedEventArgs e)
    {
        // Only clears the grid selection; the view model's nest data is not changed.
        nestResultsGrid.SelectedItems.Clear();
    }
}
