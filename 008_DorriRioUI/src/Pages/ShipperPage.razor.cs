/*
 * Page behind the shipper route that loads a shipper by the number in the URL and edits it through
 * the injected view model. Loading happens only when the route number differs from the order
 * already held, and the grid selection is kept locally for deleting items.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/shipper/{shipperno}")]
public partial class ShipperPage : InjectedViewModelComponentBase<ShipperViewModel>
{
    [Parameter]
    public string? Shipperno { get; set; }

    private string CustomerName
    {
        // Returns an empty string when no order or prospect is loaded.
        get => VM.CurrentOrder?.prospect?.Name ?? string.Empty;
        set {
            // Edits are dropped when no order is loaded.
            if (VM.CurrentOrder == null)
                return;
            // Creates the prospect link on the first edit so the name has somewhere to go.
            VM.CurrentOrder.prospect ??= new Cards.Documents.businessLink();
            VM.CurrentOrder.prospect.Name = value;
        }
    }

    private HashSet<shipperitem> _selectedItems = new();

    protected override async Task OnInitializedAsync()
    {
        // A missing or non-numeric route value skips loading and keeps the current order.
        if (long.TryParse(Shipperno, out var number))
        {
            // A null CurrentOrder compares unequal to any number, so a first visit always loads.
            if (VM.CurrentOrder?.number != number)
                await VM.LoadShipperByNumberAsync(number);
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        if (long.TryParse(Shipperno, out var number))
        {
            // Catches route changes on the same component, e.g. going from /shipper/12 to
            // /shipper/13 reloads because 12 != 13.
            if (VM.CurrentOrder?.number != number)
                await VM.LoadShipperByNumberAsync(number);
        }
    }

    private Task Save() => VM.SaveAsync();
    private void AddItem() => VM.AddShipperItem();
    private void OnSelectedChanged(HashSet<shipperitem> selected) => _selectedItems = selected;
    private void DeleteSelected()
    {
        var toDelete = _selectedItems.ForDelete(null, VM.CurrentItems).ToList();
        // Nothing is deleted when the selection yields no items.
        if (toDelete.Count == 0) return;
        VM.DeleteShipperItems(toDelete);
        _selectedItems = MudDataGridSelection.KeepRemaining(toDelete, VM.CurrentItems, null);
    }
}
