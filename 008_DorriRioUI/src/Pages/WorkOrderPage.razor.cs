/*
 * Loads a work order into the view model when the numeric Wono route parameter differs from the
 * order already held, and lets the user edit the vendor name, save, add items and delete
 * grid-selected items. The view model's current order is the shared state, and the grid selection
 * is tracked locally between clicks.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;
using Cards.Documents;
using MudBlazor;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class WorkOrderPage : InjectedViewModelComponentBase<WorkOrderViewModel>
{
    private const string SaveIcon = "<path fill=\"#2735F5\" d=\"M4.05,18.525 L4.05,20.925 L19.65,20.925 L19.65,18.525 z M6.225,0 L9.225,0 L9.225,6.075 L6.225,6.075 z M0,0 L3.975,0 L3.975,7.35 L19.65,7.35 L19.65,0 L23.775,0 L23.775,24 L0,24 z\" />";
    private const string AddIcon = "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";
    private const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";

    [Parameter]
    public string? Wono { get; set; }

    private string VendorName
    {
        get => VM.CurrentOrder?.prospect?.Name ?? string.Empty;
        // Does nothing when no order is loaded, and creates a businessLink first if the order has
        // no prospect, so the name always has somewhere to go.
        set { if (VM.CurrentOrder is not { } wo) return; (wo.prospect ?? (wo.prospect = new businessLink())).Name = value; }
    }

    private HashSet<workorderitem> _selectedItems = new();

    protected override async Task OnInitializedAsync()
    {
        // A Wono that doesn't parse skips loading, and so does one matching the current order's
        // number, which avoids refetching an order that is already shown.
        if (long.TryParse(Wono, out var n) && VM.CurrentOrder?.number != n)
            await VM.LoadWorkOrderByNumberAsync(n);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Repeats the check when parameters change, so navigating from number 5 to number 7 on the
        // same page loads order 7.
        if (long.TryParse(Wono, out var n) && VM.CurrentOrder?.number != n)
            await VM.LoadWorkOrderByNumberAsync(n);
    }

    private Task Save() => VM.SaveAsync();
    private void AddItem() => VM.AddWorkOrderItem();

    private void OnSelectedChanged(HashSet<workorderitem> selected) => _selectedItems = selected;

    private void DeleteSelected()
    {
        var toDelete = MudDataGridSelection.ForDelete(_selectedItems, items: VM.CurrentItems).ToList();
        // An empty result ends the method before the view model is touched.
        if (toDelete.Count == 0) return;
        VM.DeleteWorkOrderItems(toDelete);
        // The selection is rebuilt from the deleted rows and the items left after deletion.
        _selectedItems = MudDataGridSelection.KeepRemaining(toDelete, items: VM.CurrentItems);
    }
}
