using System.Collections.Immutable;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using global::Cards.Documents;
using global::Cards.Services;
using global::Calteto.Blazor;
using global::Calteto.Repository;
using MudBlazor;

namespace Dorririo.UI.ViewModels;

/// <summary>Per-page model for the PO detail view. Holds the page's scoped
/// <see cref="Repository"/> and its <see cref="IMTypeMSizeCache"/>; exposes the
/// order, its items and the vendors, and the add, delete and save commands.</summary>
public class PoViewModel : IDisposable, IShellCloseable
{
    private readonly POService _poService;
    private readonly BusinessFunctionService _vendorService;
    private readonly IMTypeMSizeCache _sizeCache;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    public event Action? OnChange;

    /// <summary>
    /// A new id per page model gives each PO page its own repository, so two open POs never share
    /// pending edits or unsaved-change state.
    /// </summary>
    private readonly string _shellRepositoryId = Guid.NewGuid().ToString("N");

    public PoViewModel(
        POService poService,
        BusinessFunctionService vendorService,
        IMTypeMSizeCache sizeCache,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _poService = poService;
        _vendorService = vendorService;
        _sizeCache = sizeCache;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // BusyService raises OnChange while busy starts and ends; it is detached in Dispose so a
        // closed page stops rendering.
        _busy.OnChange += Notify;
    }

    /// <summary>Exposes the page's <see cref="ILocator"/> to the view.</summary>
    public ILocator Locator => _locator;

    /// <summary>Exposes the page's scoped repository to the view.</summary>
    public IRepository Repository => _locator.Repository(_shellRepositoryId);

    /// <summary>Exposes <see cref="BusyService.IsBusy"/> for rendering and
    /// command guards.</summary>
    public bool IsBusy => _busy.IsBusy;

    /// <summary>Exposes the page's <see cref="IMTypeMSizeCache"/> to the
    /// editable grid for size dropdowns.</summary>
    public IMTypeMSizeCache SizeCache => _sizeCache;

    /// <summary>The PO being shown; null when no PO matches.</summary>
    public purchaseorder? CurrentOrder { get; set; }

    /// <summary>The items on <see cref="CurrentOrder"/>; empty when none
    /// are loaded.</summary>
    public IReadOnlyList<poitem> CurrentItems => CurrentOrder?.Items(_locator).ToList() ?? [];

    /// <summary>Every business flagged as a vendor, sorted by name.</summary>
    public IEnumerable<business> Vendors =>
        Repository.Items<business>()
            .Where(b => b.IsVendor)
            .OrderBy(b => b.name);

    /// <summary>Loads the PO by number and its items, wrapped in
    /// <see cref="BusyService.While(Func{Task})"/>. Catches
    /// <see cref="Exception"/> from the service and shows a snackbar
    /// on failure.</summary>
    public async System.Threading.Tasks.Task LoadPoByNumberAsync(long poNumber)
    {
        // Errors are caught inside the busy scope, so the busy state always ends and Notify below
        // still runs after a failed load.
        await _busy.While(async () =>
        {
            try
            {
                // Pre-load the vendor list for the vendor select.
                await _vendorService.LoadVendorsIntoCache();
                var result = await _poService.GetPO(poNumber);
                // The whole result is stored, but only the first order is shown; an empty result
                // leaves CurrentOrder null and no items are loaded.
                Repository.StoreItems(result);
                CurrentOrder = result.FirstOrDefault();
                if (CurrentOrder is not null)
                {
                    // Items are loaded by the order's own number rather than the requested one.
                    await LoadPoItemsAsync(CurrentOrder.number);
                }
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading PO #{poNumber}: {ex.Message}",
                    Severity.Error);
            }
        });
        Notify();
    }

    /// <summary>Loads a PO's items and stores them in the page's
    /// <see cref="Repository"/>.</summary>
    public async System.Threading.Tasks.Task LoadPoItemsAsync(long poNumber)
    {
        var result = await _poService.LoadPOItems(poNumber);
        Repository.StoreItems(result);
        Notify();
    }

    /// <summary>Adds a fresh, empty <see cref="poitem"/> to <see cref="CurrentOrder"/>.
    /// The new item is not saved until <see cref="SaveAsync"/>
    /// commits the repository.</summary>
    public void AddPoItem()
    {
        if (CurrentOrder is null)
        {
            return;
        }

        var newItem = new poitem();
        // The item is marked new before it is stored, so saving inserts it instead of updating it.
        newItem.SetAsNew();
        newItem.number = CurrentOrder.number;
        // The order date is used when set; otherwise the line gets the local time at the moment it
        // is added.
        newItem.orderedOn = CurrentOrder.date ?? DateTime.Now;
        newItem.sortNumber = CurrentOrder.Items(_locator).NextPartSort();
        Repository.StoreNew(newItem);
        Notify();
    }

    /// <summary>Removes each selected item from the underlying
    /// <see cref="Repository"/> and recalculates the order's totals. The
    /// deletion is persisted only when <see cref="SaveAsync"/> commits. A
    /// no-op when <paramref name="items"/> is null or empty. Each item that
    /// cannot be deleted is reported with its own snackbar.</summary>
    public void DeletePoItems(IEnumerable<poitem> items)
    {
        if (items is null || !items.Any())
        {
            return;
        }

        // The items are copied first because deleting from the repository can change a sequence
        // that is read lazily from it.
        foreach (var item in items.ToList())
        {
            var label = string.IsNullOrWhiteSpace(item.mark) ? item.description : item.mark;
            try
            {
                // Skip items that are not on the current order.
                if (CurrentOrder is null
                    || !CurrentOrder.Items(_locator).Contains(item))
                {
                    // Items that are not on this order are skipped silently, with no snackbar.
                    continue;
                }
                Repository.Delete(item);
                // The order's items are read again after Delete; an item that is still listed
                // means the delete had no effect.
                if (CurrentOrder.Items(_locator).Contains(item))
                {
                    _snackbar.Add($"Could not delete {label}.", Severity.Error);
                }
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Could not delete {label}: {ex.Message}", Severity.Error);
            }
        }
        // Totals are recalculated once, after all deletions, even when every item was skipped.
        CurrentOrder?.ReCalc(CurrentOrder.Items(_locator));
        Notify();
    }

    /// <summary>Transitions <see cref="IsBusy"/> around
    /// <c>Repository.Save()</c> and reports the result. A notice is
    /// added on success, "Save failed: {message}" on failure.</summary>
    public async System.Threading.Tasks.Task SaveAsync()
    {
        // Permission check before saving.
        if (!ManagerSaveLogic.CanEditPurchaseOrders(_locator))
        {
            _snackbar.Add("You are not authorized to save purchase orders.",
                Severity.Warning);
            return;
        }

        // Denied saves return before the busy scope, so IsBusy never changes for them.
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(Repository);
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });
        Notify();
    }

    /// <summary>
    /// The shell asks this before closing the tab; the answer comes from this page's own scoped
    /// repository.
    /// </summary>
    bool IShellCloseable.HasUnsavedChanges => ShellDocumentClose.HasUnsavedChanges(Repository);

    string IShellCloseable.DisplayName =>
        CurrentOrder is null ? "Purchase Order" : $"PO# {CurrentOrder.number}";

    Task<bool> IShellCloseable.SaveAsync() => ShellDocumentClose.SaveAsync(Repository, SaveAsync);

    /// <summary>
    /// Nothing is reverted here; pending changes stay in the scoped repository.
    /// </summary>
    void IShellCloseable.DiscardChanges()
    {
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
