/*
 * Shows a shipper list to authorized users and leaves loading, searching, filtering, paging and
 * saving to the injected view model. Setting SearchText filters the list at once with ApplyFilter,
 * while Enter runs SearchAsync. Creating a shipper, or double-clicking a row without Ctrl or Meta,
 * opens that shipper's page in a new tab by its number.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class ShipperManager : InjectedViewModelComponentBase<ShipperManagerViewModel> {
    [Inject] public required INavigationService Nav { get; set; }

    /// <summary>
    /// The setter reapplies the filter on each change, so the list follows the text without a
    /// search call.
    /// </summary>
    private string SearchText {
        get => VM.SearchText;
        set {
            VM.SearchText = value;
            VM.ApplyFilter();
        }
    }

    protected override async Task OnInitializedAsync() {
        await LoadOrders();
    }

    private async Task LoadOrders() {
        await VM.LoadAsync();
    }

    private async Task SearchOrders() {
        await VM.SearchAsync();
    }

    /// <summary>
    /// Both values are emptied before ApplyFilter, so the filter runs with nothing to match.
    /// </summary>
    private void ClearFilters() {
        VM.SearchText = string.Empty;
        VM.CurrentFilter = string.Empty;
        VM.ApplyFilter();
    }

    private async Task OnSearchKeyUp(KeyboardEventArgs e) {
        if (e.Key == "Enter") {
            await VM.SearchAsync();
        }
    }

    private async Task NewShipper() {
        shipper? o = await VM.NewShipperAsync();
        // A null result means no shipper was created, so no tab opens.
        if (o is not null) {
            await OpenShipper(o);
        }
    }

    private Task Save() {
        return VM.SaveAsync();
    }

    private Task ShowMore() {
        return VM.ShowMoreAsync();
    }

    private Task OpenShipper(shipper shipper) {
        Nav.OpenInNewTab($"/shipper/{shipper.number}");
        return Task.CompletedTask;
    }
    private Task OnRowClick(DataGridRowClickEventArgs<shipper> args) {
        // Detail counts clicks: a plain click with Detail 2 opens the shipper, and one with Ctrl
        // or Meta held does nothing.
        if (!args.MouseEventArgs.CtrlKey
            && !args.MouseEventArgs.MetaKey
            && args.MouseEventArgs.Detail >= 2) {
            return OpenShipper(args.Item);
        }

        return Task.CompletedTask;
    }
}
