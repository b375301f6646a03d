/*
 * Code-behind for a Blazor page where an authorized user searches, edits and saves inventory rows
 * through an injected InventoryViewModel. Grid callbacks write an edited value onto an inventory
 * item, then have the view model recalculate that line and re-render. Saving, and opening remnant
 * details by double click, first commit the open grid edit through the shared _openEdits, and stop
 * if that commit fails. Lengths are shown and read with Length, and type, size and grade
 * suggestions are filtered from the view model's size cache.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Cards.Documents;
using Calteto.Tools;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class InventoryManager : InjectedViewModelComponentBase<InventoryViewModel>
{
    /// <summary>
    /// Holds every costdesig value, read once for the whole type.
    /// </summary>
    private static readonly costdesig[] CostDesigs = Enum.GetValues<costdesig>();
    [Inject] public required IDialogService Dialogs { get; set; }
    [Inject] public required NavigationManager Navigation { get; set; }

    /// <summary>
    /// Shared by Save and OnRowClick: both call CommitAsync on it and give up when the outcome is
    /// Failed.
    /// </summary>
    private readonly Components.Grid.SylanexOpenEdits _openEdits = new();
    private HashSet<inventory> _selected = new();

    protected override async Task OnInitializedAsync() => await VM.LoadAsync();

    /// <summary>
    /// A 1% width with a pixel minimum keeps the column as narrow as its content allows but never
    /// below the minimum; Col(80) gives "min-width:80px;width:1%;white-space:nowrap;".
    /// </summary>
    private static string Col(int width) => $"min-width:{width}px;width:1%;white-space:nowrap;";

    private Task FindInventory() => VM.FindInventoryAsync();

    private void ClearSearch() => VM.ClearSearchParameters();

    private void NewInventory() => VM.NewInventory();

    private Task GoBack() => VM.GoBackAsync();

    private Task GoForward() => VM.GoForwardAsync();

    private void CopyParts() => VM.CopySelected();

    private async Task Save()
    {
        // A failed commit cancels the save, so SaveAsync never runs in that case.
        if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
        await VM.SaveAsync();
    }

    private void OnSelected(HashSet<inventory> items) => _selected = items ?? new HashSet<inventory>();

    private void OnCurrentItem(inventory item) => VM.SelectedItem = item;

    private async Task OnRowClick(DataGridRowClickEventArgs<inventory> args)
    {
        VM.SelectedItem = args.Item;
        // Every click selects the row, but remnants open only on a plain double click: Detail
        // counts clicks, so Detail 2 or more with neither Ctrl nor Meta held passes.
        if (args.MouseEventArgs.CtrlKey || args.MouseEventArgs.MetaKey || args.MouseEventArgs.Detail < 2) return;
        if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
        await OpenRemnants(args.Item);
    }

    private async Task OpenRemnants(inventory item)
    {
        InventoryRemnantDetail detail = await VM.LoadRemnantDetailAsync(item);
        await Components.InventoryRemnantsDialog.ShowAsync(Dialogs, detail, VM);
    }

    private async Task OnSearchKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await VM.FindInventoryAsync();
    }

    private static string DateValue(DateTime? date) => date?.ToString("yyyy-MM-dd") ?? string.Empty;

    /// <summary>
    /// A single picked date sets both bounds, so the search covers that one day.
    /// </summary>
    private void OnDate(ChangeEventArgs e)
    {
        string? text = e.Value?.ToString();
        if (string.IsNullOrEmpty(text))
        {
            VM.DateStart = null;
            VM.DateEnd = null;
            return;
        }
        // Unparsable text leaves the previous bounds unchanged.
        if (DateTime.TryParse(text, out DateTime date))
        {
            VM.DateStart = date.Date;
            VM.DateEnd = date.Date;
        }
    }

    /// <summary>
    /// Zero shows as an empty cell rather than a formatted zero length.
    /// </summary>
    public static string LengthText(int length) => length == 0 ? string.Empty : Length.Format(length);

    public static string? ValidLength(string? text) =>
        string.IsNullOrWhiteSpace(text) || Length.TryParse(text, out _, false) ? null : "Enter a valid length.";

    public static void SetLength(inventory item, string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            item.length = 0;
            return;
        }
        // Text that fails to parse leaves the stored length unchanged.
        if (Length.TryParse(text, out Length length)) item.length = (int)length;
    }

    private Task<IEnumerable<string>> SearchTypes(string? value, CancellationToken token) =>
        PurchaseOrderCatalog.FilterMaterialTypes(VM.SizeCache, value);

    private Task<IEnumerable<string>> SearchSizes(string? type, string? value, CancellationToken token) =>
        PurchaseOrderCatalog.FilterSizes(VM.SizeCache, type, value);

    private Task<IEnumerable<string>> SearchGrades(string? type, string size, string? value, CancellationToken token) =>
        PurchaseOrderCatalog.FilterGrades(VM.SizeCache, type, size, value);

    /// <summary>
    /// Each setter below writes one field and then runs this, so every edit triggers a
    /// recalculation and a re-render.
    /// </summary>
    private async Task RecalcLine(inventory item)
    {
        await VM.RecalcAsync(item);
        RequestRender();
    }

    /// <summary>
    /// The cast drops any fraction, so 2.7 is stored as 2; WholeNumber reports such values.
    /// </summary>
    private Task SetQuan(inventory item, decimal value) { item.quan = (int)value; return RecalcLine(item); }

    private Task SetType(inventory item, string? value) { item.type = value ?? string.Empty; return RecalcLine(item); }

    private Task SetSize(inventory item, string? value) { item.size = value ?? string.Empty; return RecalcLine(item); }

    private Task SetGrade(inventory item, string? value) { item.grade = value ?? string.Empty; return RecalcLine(item); }

    private Task CommitLength(inventory item, string text) { SetLength(item, text); return RecalcLine(item); }

    private Task SetCostPer(inventory item, decimal value) { item.costper = value; return RecalcLine(item); }

    private Task SetCostDesig(inventory item, costdesig value) { item.costdesig = value; return RecalcLine(item); }

    private Task SetTotalCost(inventory item, decimal value) { item.totalcost = value; return RecalcLine(item); }

    private Task SetWeight(inventory item, decimal value) { item.SetEditedWeight(value); return RecalcLine(item); }

    private Task SetSquareFeet(inventory item, decimal? value) { item.squarefeet = value; return RecalcLine(item); }

    /// <summary>
    /// Null becomes an empty string before upper-casing.
    /// </summary>
    private static string Upper(string? text) => (text ?? string.Empty).ToUpperInvariant();

    /// <summary>
    /// Returns null when valid: 3 passes, while 3.5 or -1 return the message.
    /// </summary>
    private static string? WholeNumber(decimal value) =>
        value == decimal.Truncate(value) && value >= 0 ? null : "Enter a whole number.";
}
