/*
 * A view model for a purchase order screen: it pages through orders from a query, opens one by
 * number or creates a new one, loads and edits its line items, and saves everything through a
 * repository that the locator supplies under a key unique to this instance. Setting CurrentOrder
 * starts an item load tagged with a version number, and a load whose version is no longer current
 * drops its results. Long operations run inside the busy service, whose change event is forwarded
 * to OnChange. Changing the filter resets the list session and fetches the first page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using ClipboardService = Calteto.Blazor.ClipboardService;

namespace Dorririo.UI.ViewModels;

public sealed class PurchaseOrderWorkbench : IPurchaseOrderWorkbench, IShellCloseable, IDisposable
{
    private readonly POService _orders;
    private readonly BusinessFunctionService _vendors;
    private readonly IMTypeMSizeCache _sizes;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private readonly IInternalClipboardService _clipboard;
    private readonly ClipboardService _textClipboard;
    /// <summary>
    /// The key is random per instance, so each workbench asks the locator for a repository under a
    /// key no other workbench uses.
    /// </summary>
    private readonly string _repositoryId = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Holds the listed orders, the active filter and a generation number that ShowMoreAsync checks
    /// before accepting a page.
    /// </summary>
    private readonly PurchaseOrderListSession _listed = new();
    /// <summary>
    /// Line items of the current order. LoadItemsAsync fills it, and the add, paste, split and
    /// delete methods change it.
    /// </summary>
    private readonly ObservableCollection<poitem> _items = [];

    private purchaseorder _current;
    private string _filter;
    /// <summary>
    /// Incremented on every CurrentOrder change. If A is selected (version 1) and then B (version
    /// 2) before A's items arrive, A's load sees 1 != 2 and discards its results.
    /// </summary>
    private int _loadVersion;
    /// <summary>
    /// Set by the UI through AttachEditCommit. It stays null until then.
    /// </summary>
    private Func<Task<FocusedCommitOutcome>> _commitEdit;
    /// <summary>
    /// Cleared while NewPoAsync runs and for three seconds afterwards.
    /// </summary>
    private bool _newEnabled = true;

    public PurchaseOrderWorkbench(POService orders, BusinessFunctionService vendors, IMTypeMSizeCache sizes, BusyService busy,
        ISnackbar snackbar, ILocator locator, IInternalClipboardService clipboard, ClipboardService textClipboard)
    {
        _orders = orders;
        _vendors = vendors;
        _sizes = sizes;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _clipboard = clipboard;
        _textClipboard = textClipboard;
        // Forwards busy-state changes so the UI re-reads IsBusy. Dispose removes this handler.
        _busy.OnChange += Notify;
    }

    public event Action OnChange;

    public bool DesktopCommands => false;
    public bool IsBusy => _busy.IsBusy;
    public bool NewPOEnabled => _newEnabled;
    /// <summary>
    /// Read-only when no order is open or the user may not edit purchase orders.
    /// </summary>
    public bool IsReadOnly => CurrentOrder is null || !ManagerSaveLogic.CanEditPurchaseOrders(_locator);
    public bool IsEditable => !IsReadOnly;
    public string FilterWatermark => "Enter PO# or Vendor";
    public bool PoNotFound { get; private set; }
    public IMTypeMSizeCache SizeCache => _sizes;
    public object SelectedItem { get; set; }

    public IEnumerable<purchaseorder> Orders => _listed.Orders;

    private IRepository Repository => _locator.Repository(_repositoryId);

    public string CurrentFilter
    {
        get => _filter;
        set
        {
            // An unchanged filter is ignored, and so is one the session rejects, so neither
            // triggers a new query.
            if (string.Equals(_filter, value, StringComparison.Ordinal))
            {
                return;
            }

            _filter = value;
            if (!_listed.SetFilter(value))
            {
                return;
            }

            Notify();
            // Fetches the first page for the new filter.
            ShowMore();
        }
    }

    public purchaseorder CurrentOrder
    {
        get => _current;
        set
        {
            // Compared by reference, so assigning the same object does not reload its items.
            if (ReferenceEquals(_current, value))
            {
                return;
            }

            _current = value;
            // The version is bumped before the load starts. Notify fires at once, before the items
            // arrive. Assigning null also bumps the version and clears the items.
            var version = ++_loadVersion;
            _ = LoadItemsAsync(value, version);
            Notify();
        }
    }

    public IEnumerable<poitem> CurrentOrderItems => CurrentOrder is null ? null : _items;
    public IEnumerable<contact> Contacts => CurrentProspect?.Contacts;
    public IEnumerable<business> Prospects =>
        Repository.Items<business>().Where(static vendor => vendor.IsVendor);

    public business CurrentProspect
    {
        // Matches the vendor by the order's prospect id. When there is no match, a new business is
        // returned so bindings never see null.
        get => Prospects.FirstOrDefault(vendor => vendor.Id == CurrentOrder?.prospect?.Id)
            ?? new business();
        set
        {
            if (CurrentOrder is null || value is null)
            {
                return;
            }

            CurrentOrder.prospect = (businessLink)value;
            Notify();
        }
    }

    public contact CurrentContact
    {
        get
        {
            var id = CurrentOrder?.contact?.Id;
            // Returns null when the order has no contact; otherwise it searches only the current
            // prospect's contacts.
            return id is null ? null : Contacts?.FirstOrDefault(contact => contact.Id == id);
        }
        set
        {
            if (CurrentOrder is null || value is null)
            {
                return;
            }

            CurrentOrder.contact = new contactLink(value);
            Notify();
        }
    }

    public void ShowMore() => _ = ShowMoreAsync();

    public async Task OpenByNumberAsync(string number)
    {
        // Input such as "abc", "0" or "-3" is reported as not found without calling the service.
        if (!long.TryParse(number, out var parsed) || parsed <= 0)
        {
            PoNotFound = true;
            CurrentOrder = null;
            Notify();
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // A null service result counts as empty. The fetched order is stored in the
                // repository and the stored instance is used.
                var order = Repository.StoreItems<purchaseorder>(
                    await _orders.GetPO(parsed) ?? []).FirstOrDefault();
                if (order is null)
                {
                    PoNotFound = true;
                    CurrentOrder = null;
                    return;
                }

                PoNotFound = false;
                // Puts the opened order at the top of the list.
                _listed.InsertFirst(order);
                CurrentOrder = order;
            }
            catch (Exception ex)
            {
                PoNotFound = true;
                CurrentOrder = null;
                _snackbar.Add($"Could not open PO {number}: {ex.Message}", Severity.Error);
            }
        });
        // Runs after the busy scope ends, so the UI sees the final IsBusy and PoNotFound together.
        Notify();
    }

    public void ClearOrderList()
    {
        // The repository drops orders it no longer needs, then the list keeps only orders whose
        // ids are still stored.
        Repository.ClearUnnecessary<purchaseorder>();
        var ids = Repository.Items<purchaseorder>().Select(static order => order.Id)
            .ToHashSet(StringComparer.Ordinal);
        _listed.KeepIds(ids);
        Notify();
    }

    public void NewPo() => _ = NewPoAsync();
    public Task Save() => SaveAsync();

    public Task Print() => Task.CompletedTask;
    public Task Preview() => Task.CompletedTask;
    public Task Design() => Task.CompletedTask;
    public Task SaveToPdf() => Task.CompletedTask;
    public void Email() { }
    public void EditProspect() { }

    public async Task DefaultShipTo()
    {
        if (CurrentOrder is null)
        {
            return;
        }

        var company = await IDocumentAutoLocatorEX.GetCompany(_locator);
        if (company is null)
        {
            return;
        }

        // Ships to the company's own name and address, so will-call is turned off.
        CurrentOrder.ShipTo = company.Name;
        CurrentOrder.ShipToAddress = company.CloneAddress();
        CurrentOrder.willCall = false;
        Notify();
    }

    public async Task Recalc(object item = null)
    {
        // Only materials are validated and re-costed. Totals are recomputed on every call.
        if (item is IMaterial material)
        {
            await SizeCache.ValidatePurchaseOrderLine(material);
            await material.UpdateWeightSFCostAsync(_locator);
        }

        if (CurrentOrder is not null)
        {
            CurrentOrder.ReCalc(_items);
        }

        Notify();
    }

    public void CalcTaxRate()
    {
        if (CurrentOrder is not null)
        {
            CurrentOrder.CalcTaxRate(_items);
        }

        Notify();
    }

    public void UpdateDates()
    {
        if (CurrentOrder is null)
        {
            return;
        }

        // A missing order date becomes default(DateTime) for every line.
        var date = CurrentOrder.date.GetValueOrDefault();
        foreach (var item in _items)
        {
            item.orderedOn = date;
        }
        Notify();
    }

    public void AddPoItem()
    {
        if (CurrentOrder is null || !IsEditable)
        {
            return;
        }

        var item = new poitem();
        item.SetAsNew();
        item.number = CurrentOrder.number;
        // Unlike pasted lines, a new line falls back to the current time when the order has no
        // date.
        item.orderedOn = CurrentOrder.date ?? DateTime.Now;
        // Takes the next sort number after the order's existing lines.
        item.sortNumber = OrderEX.Items<poitem>(CurrentOrder, _locator).NextPartSort();
        // Storing the item in the repository is what lets the save include it. _items only feeds
        // the grid.
        Repository.StoreNew(item);
        _items.Add(item);
        SelectedItem = item;
        Notify();
    }

    public void DeletePoItems(IEnumerable<poitem> items)
    {
        if (!IsEditable)
        {
            return;
        }

        // Iterates a snapshot, so the caller may pass _items itself while lines are removed from
        // it. Lines that do not belong to the current order are skipped.
        foreach (var item in items.ToList())
        {
            if (CurrentOrder is not null && OrderEX.Items<poitem>(CurrentOrder, _locator).Contains(item))
            {
                Repository.Delete(item);
                _items.Remove(item);
            }
        }

        // Totals are recomputed once, after all deletions.
        CurrentOrder?.ReCalc(_items);
        Notify();
    }

    public void CopyPoItems(IEnumerable<poitem> items) => _clipboard.Copy<IMaterial>(items);

    public void PastePoItems()
    {
        if (CurrentOrder is null || !IsEditable)
        {
            return;
        }

        // Copied poitem lines are duplicated as they are. Other materials are converted into new
        // poitem lines. Anything else is ignored.
        foreach (var clipboardItem in _clipboard.Paste<IMaterial>())
        {
            switch (clipboardItem)
            {
                case poitem item:
                    AddCopied(item.Copy());
                    break;
                case IMaterial material:
                    AddCopied(Cards.Documents.material.Create<poitem>(material));
                    break;
            }
        }

        Notify();
    }

    public void MovePartPrevious(poitem item)
    {
        if (CurrentOrder is not null)
        {
            OrderEX.Items<poitem>(CurrentOrder, _locator).MovePartPrevious(item);
        }

        Notify();
    }

    public void MovePartNext(poitem item)
    {
        if (CurrentOrder is not null)
        {
            OrderEX.Items<poitem>(CurrentOrder, _locator).MovePartNext(item);
        }

        Notify();
    }

    public void CopyLineInfo()
    {
        if (SelectedItem is not poitem item)
        {
            return;
        }

        _ = _textClipboard.CopyToClipboardAsync(PurchaseOrderDisplay.LineInfo(item));
    }

    public void SplitCurrentItem()
    {
        // Needs a selected line with a quantity above 1. Half of quan goes to the new line, so a
        // quantity of 4 splits into 2 and 2.
        if (SelectedItem is not poitem item || item.quan <= 1 || CurrentOrder is null)
        {
            return;
        }

        AddCopied(orderitem.Split(item, item.quan / 2));
        // Recalculates the original line and the order totals without waiting.
        _ = Recalc(item);
    }

    /// <summary>
    /// Unsaved-change detection and saving on close both work against this workbench's repository.
    /// </summary>
    bool IShellCloseable.HasUnsavedChanges => ShellDocumentClose.HasUnsavedChanges(Repository);
    string IShellCloseable.DisplayName => CurrentOrder is null
        ? "Purchase Orders"
        : $"PO# {CurrentOrder.number}";
    Task<bool> IShellCloseable.SaveAsync() => ShellDocumentClose.SaveAsync(Repository, SaveAsync);

    public void AttachEditCommit(Func<Task<FocusedCommitOutcome>> commit) => _commitEdit = commit;

    /// <summary>
    /// With no edit attached, the open edit is reported as committed.
    /// </summary>
    public Task<FocusedCommitOutcome> CommitOpenEditAsync() =>
        _commitEdit?.Invoke() ?? Task.FromResult(FocusedCommitOutcome.Committed);

    void IShellCloseable.DiscardChanges()
    {
    }

    public void Dispose() => _busy.OnChange -= Notify;

    private async Task ShowMoreAsync()
    {
        // The generation is captured before any await. If the filter changes meanwhile, the page
        // fetched here is not accepted.
        var generation = _listed.Generation;
        await _busy.While(async () =>
        {
            try
            {
                // Vendors are loaded before orders. A vendor failure is only logged and the order
                // page is still fetched.
                Repository.AcceptGlobalAddedItems<business>(static _ => true);
                await _vendors.LoadVendorsIntoCache();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Purchase order vendors were not loaded: {ex.Message}");
            }

            // A blank filter pages through all orders; otherwise a search query is paged. A null
            // query means nothing is fetched.
            var query = _listed.PageFor(generation,
                filter => string.IsNullOrWhiteSpace(filter)
                    ? _orders.PagedQuery()
                    : _orders.PagedSearchQuery(filter));
            if (query is null)
            {
                return;
            }

            var orders = (await query.ExecuteNext())?.ToList();
            // The list takes the store's instances: an order it already held stays its copy.
            if (orders is not null && generation == _listed.Generation)
            {
                _listed.Accept(generation, Repository.StoreItems(orders));
            }
        });
        Notify();
    }

    private async Task NewPoAsync()
    {
        if (!ManagerSaveLogic.CanEditPurchaseOrders(_locator))
        {
            _snackbar.Add("You are not authorized to create purchase orders.", Severity.Warning);
            return;
        }

        // The New button stays disabled until the finally block, which also runs after a null
        // order or an exception.
        _newEnabled = false;
        Notify();
        try
        {
            var order = await _orders.NewPurchaseOrder();
            if (order is null)
            {
                return;
            }

            order.createdBy = _locator.Current.CurrentUser()?.DisplayName ?? string.Empty;
            Repository.StoreNew(order);
            // Runs after StoreNew. Tax errors are logged inside ApplyCompanyTaxAsync, so the new
            // order still opens.
            await ApplyCompanyTaxAsync(order);
            _listed.InsertFirst(order);
            CurrentOrder = order;
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Could not create a purchase order: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Keeps New disabled for three seconds after each attempt.
            await Task.Delay(3000);
            _newEnabled = true;
            Notify();
        }
    }

    private async Task SaveAsync()
    {
        if (!ManagerSaveLogic.CanEditPurchaseOrders(_locator))
        {
            _snackbar.Add("You are not authorized to save purchase orders.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // Saves every pending change in the repository, including orders and their lines.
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

    private async Task LoadItemsAsync(purchaseorder order, int version)
    {
        // Runs before the first await, so the previous order's lines disappear as soon as the
        // selection changes.
        _items.Clear();
        if (order is null)
        {
            Notify();
            return;
        }

        await _busy.While(async () =>
        {
            var loaded = await _orders.LoadPOItems(order.number);
            // Checked after the await: a newer selection makes this load return without storing
            // anything.
            if (version != _loadVersion)
            {
                return;
            }

            Repository.StoreItems(loaded);
            // Lines are taken from the repository's view of this order, not from the raw loaded
            // list.
            foreach (var item in OrderEX.Items<poitem>(order, _locator))
            {
                _items.Add(item);
            }
        });
        // A stale load does not raise OnChange.
        if (version == _loadVersion)
        {
            Notify();
        }
    }

    private async Task ApplyCompanyTaxAsync(purchaseorder order)
    {
        try
        {
            // Any exception from resolving the service, reading the company or calling the rate
            // lookup is logged, and TaxRate keeps its value. A null rate also leaves TaxRate
            // unchanged.
            var service = _locator.Current.Resolve<IOnlineTaxRateService>();
            var company = await IDocumentAutoLocatorEX.GetCompany(_locator);
            var rate = await service.TaxRates(company.CloneAddress());
            if (rate is not null)
            {
                order.TaxRate = rate.Rate;
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Purchase order tax rate was not applied: {ex.Message}");
        }
    }

    private void AddCopied(poitem item)
    {
        if (CurrentOrder is null)
        {
            return;
        }

        // Moves the line onto the current order with the order's date (default when missing) and
        // the next sort number. Callers raise OnChange themselves.
        item.number = CurrentOrder.number;
        item.orderedOn = CurrentOrder.date.GetValueOrDefault();
        item.sortNumber = OrderEX.Items<poitem>(CurrentOrder, _locator).NextPartSort();
        Repository.StoreNew(item);
        _items.Add(item);
    }

    private void Notify() => OnChange?.Invoke();
}
