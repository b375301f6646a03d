/*
 * Backs a page listing work orders, handing loading, searching, filtering, saving and paging to
 * the injected view model and opening single orders in a new browser tab through the navigation
 * service. Typing filters locally, Enter runs a full search, and a grid row opens only on a plain
 * double-click.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/workorders")]
public partial class WorkOrderManager : InjectedViewModelComponentBase<WorkOrderViewModel>
{
    [Inject] public required INavigationService Nav { get; set; }

    private string SearchText
    {
        get => VM.SearchText;
        set
        {
            VM.SearchText = value;
            // Reapplying here makes each bound change of the search text re-filter at once, with
            // no Enter press needed.
            VM.ApplyFilter();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadOrders();
    }



    private async Task LoadOrders()
    {
        await VM.LoadAsync();
    }

    private async Task SearchOrders()
    {
        await VM.SearchAsync();
    }

    private void ClearFilters()
    {
        // Both values are reset before reapplying, so neither one still narrows the list.
        VM.SearchText = string.Empty;
        VM.CurrentFilter = string.Empty;
        VM.ApplyFilter();
    }

    private async Task OnSearchKeyUp(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
            await VM.SearchAsync();
    }

    private async Task NewWorkOrder()
    {
        var o = await VM.NewWorkOrderAsync();
        // When no order comes back, nothing is opened.
        if (o != null)
            await OpenWorkOrder(o);
    }

    private Task Save() => VM.SaveAsync();

    private Task ShowMore() => VM.ShowMoreAsync();

    private Task OpenWorkOrder(workorder wo)
    {
        // An order numbered 42 opens at /wo/42.
        Nav.OpenInNewTab($"/wo/{wo.number}");
        return Task.CompletedTask;
    }

    private Task OnRowClick(DataGridRowClickEventArgs<workorder> args)
    {
        // Detail is the click count. A Ctrl or Meta click, or a single click (Detail 1), is
        // ignored, so only a double-click without those keys opens the row.
        if (args.MouseEventArgs.CtrlKey
            || args.MouseEventArgs.MetaKey
            || args.MouseEventArgs.Detail < 2L)
            return Task.CompletedTask;

        return OpenWorkOrder(args.Item);
    }
}
