/*
 * Splits a mixed list of bid items into price, group and part subsets and keeps one selection set
 * per subset in step with a cascaded view model. A grid selection change stores the new set and
 * passes it to the view model. Each parameter update rebuilds all three sets from the view model's
 * selected IDs.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.Components;

public partial class BidTakeoffDataGrid
{
    private HashSet<bidPrice> _selectedPrices = [];
    private HashSet<bidGroup> _selectedGroups = [];
    private HashSet<bidPart> _selectedParts = [];

    [CascadingParameter] public BidTakeoffViewModel VM { get; set; } = null!;

    [Parameter] public IEnumerable<IBidItem> Items { get; set; } = Enumerable.Empty<IBidItem>();
    [Parameter] public IDocument? CurrentItem { get; set; }
    [Parameter] public bool CanEdit { get; set; }

    private IEnumerable<bidPrice> PriceItems => Items.OfType<bidPrice>();
    private IEnumerable<bidGroup> GroupItems => Items.OfType<bidGroup>();
    private IEnumerable<bidPart> PartItems => Items.OfType<bidPart>();

    /// <summary>
    /// Runs on every parameter update, so selections made elsewhere through the view model reappear
    /// in the grids.
    /// </summary>
    protected override void OnParametersSet()
    {
        SyncGridSelectionFromVm();
    }

    private void SetPriceFob(bidPrice item, bool value)
    {
        // The flag is set before recalculation starts, so the recalculation sees the new value.
        item.fob = value;
        VM.RecalcCurrentBidAsync(); // fire-and-forget
    }

    private void OnPriceSelectionChanged(HashSet<bidPrice> selected)
    {
        _selectedPrices = selected;
        VM.SetTakeoffSelection(_selectedPrices);
    }

    private void OnGroupSelectionChanged(HashSet<bidGroup> selected)
    {
        _selectedGroups = selected;
        VM.SetTakeoffSelection(_selectedGroups);
    }

    private void OnPartSelectionChanged(HashSet<bidPart> selected)
    {
        _selectedParts = selected;
        VM.SetTakeoffSelection(_selectedParts);
    }

    private void SyncGridSelectionFromVm()
    {
        // Example: with ids {A, B}, a price A and a part B in Items, one price and one part are
        // selected and groups end up empty.
        var ids = VM.SelectedTakeoffItemIds;

        _selectedPrices = PriceItems.Where(i => ids.Contains(i.Id)).ToHashSet();
        _selectedGroups = GroupItems.Where(i => ids.Contains(i.Id)).ToHashSet();
        _selectedParts = PartItems.Where(i => ids.Contains(i.Id)).ToHashSet();
    }
}
