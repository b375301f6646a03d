/*
 * Serves as the shared view model for an order screen, where one order is chosen from a
 * repository-backed list and its items are edited. Setting CurrentOrder bumps a version counter
 * and starts an asynchronous reload: the subclass loads the items, bindings are refreshed, a
 * per-order VM is built and CurrentOrderChanged is called. Any step can be dropped if a newer
 * selection has arrived. The item set is cached per order and disposed when the order changes.
 * Subclasses supply item loading, paging through ShowMore, contacts and printing, while CacheSync
 * stores incoming orders, items and businesses that fit the current view.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using CommunityToolkit.Mvvm.Input;
using DorriRio;
using DorriRio.Interfaces;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace Cards.Material;

/// <summary>
/// TOrder must hold items of type TItem, and each item must be a document with a sort number so it
/// can be stored and reordered.
/// </summary>
public abstract class OrderViewModel<TOrder, TItem>(IMTypeMSizeCache sizeCache, ILocator loc)
    : CardsSyncViewModelBase(loc), IOrderViewModel, IHaveSizeCacheViewModel
    where TOrder : class, IItemOrderBase<TItem>
    where TItem : class, IOrderItem, IDocument, ISortNumber
{
    string _currentFilter;
    protected long lastOrder;
    /// <summary>
    /// Reset to 0 whenever the filter text changes, just before ShowMore runs again.
    /// </summary>
    protected long lastOrderFiltered;
    protected bool _filterChanged;
    protected TOrder _currentOrder;
    /// <summary>
    /// Incremented on every assignment to CurrentOrder; SetCurrentOrder keeps its own copy and
    /// stops once the two differ.
    /// </summary>
    int _currentOrderVersion;
    DocumentSet<TOrder> _orders;
    DocumentSet<TItem> _orderItems;
    /// <summary>
    /// Records which order _orderItems was built for, compared by reference because TOrder is
    /// constrained to class.
    /// </summary>
    TOrder _orderItemsFor;
    protected IItemOrderBaseVM<TItem> _currentOrderVM;
    protected IMTypeMSizeCache _sizeCache = sizeCache;
    protected abstract Task LoadOrderItems();
    ObservableCollection<string> mtypeAliases = [];

    /// <summary>
    /// A single object can match more than one test. Orders are kept only if they pass the current
    /// filter, and items only if their number equals the current order's number, so unrelated items
    /// are not stored.
    /// </summary>
    protected override void CacheSync(object obj)
    {
        if (obj is TOrder order && PassFilter(CurrentFilter, order))
        {
            Repository.StoreItem(order);
        }
        if (obj is TItem item && CurrentOrder is not null && item.number == CurrentOrder.number)
        {
            Repository.StoreItem(item);
        }
        if (obj is business prospect)
        {
            Repository.StoreItem(prospect);
        }
    }

    public bool PassFilter(string filter, TOrder order)
    {
        return OrderFilter.Matches(order, filter);
    }

    public ObservableCollection<string> MSizeAliases(string type)
    {
        return _sizeCache.MSizeAliases(type);
    }

    public ObservableCollection<string> MSizeGrades(string type, string size)
    {
        return _sizeCache.MSizeGrades(type, size);
    }

    /// <summary>
    /// FillMTypeAliases is not awaited, so the returned collection may still hold the previous
    /// contents and fills in once the cache lookup completes.
    /// </summary>
    public IEnumerable<string> MTypeAliases()
    {
        FillMTypeAliases();
        return mtypeAliases;
    }

    /// <summary>
    /// Derives the tax rate from the taxes entered on the current order and its items.
    /// </summary>
    public void CalcTaxRate()
    {
        // Both the order and its item set must exist; otherwise nothing is recalculated.
        var items = CurrentOrder is not null ? CurrentOrderItems : null;
        if (items is not null)
            CurrentOrder.CalcTaxRate(items);
    }

    internal void UpdateDates()
    {
        InternalUpdateDates(CurrentOrder);
    }

    internal void InternalUpdateDates(TOrder order)
    {
        if (order is not null)
        {
            var cor = order;
            // Only the current order's items are reachable here, so other orders are skipped; a
            // null order date stamps each item with default(DateTime).
            if (cor == CurrentOrder)
            {
                var items = CurrentOrderItems;
                if (items is not null)
                {
                    foreach (var item in items)
                        item.orderedOn = cor.date.GetValueOrDefault();
                }
            }
        }
    }

    protected async Task FillMTypeAliases()
    {
        var mtypes = await _sizeCache.GetMTypeAliases();

        // Duplicates are removed first, then the rest are sorted with StringNumericComparer.
        var materials = mtypes
           .Distinct()
           .OrderBy(k => k, new Calteto.Tools.StringNumericComparer())
           .ToList();

        // Clearing first keeps repeated calls from duplicating entries; the AncillaryFields names
        // are appended after the sorted materials, unsorted.
        mtypeAliases.Clear();
        mtypeAliases.AddRange(materials);
        mtypeAliases.AddRange(AncillaryFields.Names);
    }

    public void MovePartPrevious(TItem item)
    {
        if (item is not null && CurrentOrderItems is not null)
        {
            CurrentOrderItems.MovePartPrevious(item);
        }
    }

    public void MovePartNext(TItem item)
    {
        if (item is not null && CurrentOrderItems is not null)
        {
            CurrentOrderItems.MovePartNext(item);
        }
    }

    public string CurrentFilter
    {
        get
        {
            return _currentFilter;
        }
        set
        {
            // Set returns true only for a real change, so setting the same text again neither
            // restarts paging nor calls ShowMore.
            if (Set(ref _currentFilter, value))
            {
                _filterChanged = true;
                lastOrderFiltered = 0;
                ShowMore();
            }
        }
    }

    public TOrder CurrentOrder
    {
        get
        {
            return _currentOrder;
        }
        set
        {
            // Change notifications fire only when the reference differs, but the version bump and
            // reload run on every assignment, so reassigning the same order reloads its items.
            var changed = _currentOrder != value;
            _currentOrder = value;
            var version = ++_currentOrderVersion;
            if (changed)
            {
                RaisePropertyChanged("CurrentOrder");
                RaisePropertyChanged("IsReadOnly");
                RaisePropertyChanged("IsEditable");
                RaisePropertyChanged("DisplayName");
            }
            Busy(SetCurrentOrder, value, version);
        }
    }

    public IItemOrderBaseVM<TItem> CurrentOrderVM
    {
        get { return _currentOrderVM; }
    }

    /// <summary>
    /// After the current order has been loaded,
    /// subclass gets this call
    /// </summary>
    protected virtual void CurrentOrderChanged(TOrder order)
    {
    }

    protected void StoreNewItem(TItem p)
    {
        Repository.StoreNew(p);
    }

    /// <summary>
    /// The version is checked at entry, after the yield and after the item load. If A (version 1)
    /// is picked and then B (version 2) before A's items finish loading, A's run returns without
    /// building a VM and leaves that to B's run.
    /// </summary>
    async Task SetCurrentOrder(TOrder value, int version)
    {
        if (version != _currentOrderVersion)
            return;

        AddBusy();
        try
        {
            // Yielding lets the setter return first, so rapid further selections can bump the
            // version before any loading starts.
            await Task.Yield();
            if (version != _currentOrderVersion)
                return;

            CurrentOrderChanging(value);

            await OnOrderChanged();
            if (version != _currentOrderVersion)
                return;

            // This uses _currentOrder, which equals value here because the version still matches.
            _currentOrderVM = CreateCurrentOrderVM();

            RaisePropertyChanged("CurrentOrderVM");
            RaisePropertyChanged("DisplayName");

            CurrentOrderChanged(value);
        }
        finally
        {
            RemoveBusy();
        }
    }

    /// <summary>
    /// The VM is chosen by the order's runtime type; the as cast gives null if that VM does not fit
    /// TItem, and any other order type also gives null.
    /// </summary>
    private IItemOrderBaseVM<TItem> CreateCurrentOrderVM()
    {
        switch (_currentOrder)
        {
            case purchaseorder po:
                return new purchaseorderVM(po, Locator) as IItemOrderBaseVM<TItem>;

            case workorder wo:
                return new workorderVM(wo, Locator) as IItemOrderBaseVM<TItem>;

            case shipper os:
                return new shipperVM(os, Locator) as IItemOrderBaseVM<TItem>;

            default:
                return null;
        }
    }

    protected virtual void CurrentOrderChanging(TOrder currentOrder)
    {
    }

    /// <summary>
    /// Items are loaded before edit state, prospect and contact bindings are refreshed, so those
    /// bindings read the newly loaded order.
    /// </summary>
    protected async Task OnOrderChanged()
    {
        AddBusy();
        await this.Busy(LoadOrderItems);
        ActivateCurrentOrder();
        RaisePropertyChanged("IsReadOnly");
        RaisePropertyChanged("IsEditable");
        RaisePropertyChanged("CurrentProspect");
        RaisePropertyChanged("Contacts");
        RaisePropertyChanged("CurrentContact");
        NotifyMissingVendorContact();
        RemoveBusy();
    }

    /// <summary>
    /// Warns when the order still lists a contact that is not on its vendor.
    /// </summary>
    protected void NotifyMissingVendorContact()
    {
        // The property pattern matches only a non-null message, so no alert is shown when the
        // contact is fine or no order is set.
        if (CurrentOrder?.MissingVendorContactMessage(Locator) is { } message)
            DorriRio.Shell.DialogService.Alert(message, "Vendor contact");
    }

    public abstract void ShowMore();

    /// <summary>
    /// Material items have their size validated before weight and cost are updated, and then the
    /// order totals are recomputed from all items.
    /// </summary>
    public virtual async Task Recalc(object item = null)
    {
        if (item is IMaterial mat)
        {
            await mat.ValidateSize(SizeCache);
            await mat.UpdateWeightSFCostAsync(Locator);
        }
        var items = CurrentOrder is not null ? CurrentOrderItems : null;
        if (items is not null)
            CurrentOrder.ReCalc(items);
    }

    public ReadOnlyObservableCollection<TOrder> Orders
    {
        get
        {
            return _orders ??= Repository.DocumentSet<TOrder>();
        }
    }

    /// <summary>
    /// The item set is rebuilt only when the current order changes. Asking twice for order A
    /// returns the same set; switching to B disposes A's set and creates B's; a null order disposes
    /// the set and returns null.
    /// </summary>
    public DocumentSet<TItem> CurrentOrderItems
    {
        get
        {
            var current = CurrentOrder;
            if (current is null)
            {
                DisposeOrderItems();
                return null;
            }

            if (_orderItems is not null && _orderItemsFor == current)
                return _orderItems;

            DisposeOrderItems();
            _orderItemsFor = current;
            _orderItems = current.Items<TItem>(Locator);
            return _orderItems;
        }
    }

    /// <summary>
    /// Fields are nulled after disposal so the lazy getters would build fresh sets rather than
    /// return disposed ones.
    /// </summary>
    public override void Dispose()
    {
        _orders?.Dispose();
        _orders = null;
        DisposeOrderItems();
        base.Dispose();
    }

    void DisposeOrderItems()
    {
        _orderItems?.Dispose();
        _orderItems = null;
        _orderItemsFor = default;
    }

    public virtual void ClearOrderList()
    {
        Repository.ClearUnnecessary<TOrder>();
    }

    RelayCommand _clearorderlistCommand;
    public RelayCommand ClearOrderListCommand
    {
        get
        {
            return _clearorderlistCommand ??= new RelayCommand(ClearOrderList);
        }
    }

    void ActivateCurrentOrder()
    {
    }

    public virtual string FilterWatermark
    {
        get
        {
            return "Enter Order# or Vendor";
        }
    }

    public contact CurrentContact
    {
        get
        {
            var id = CurrentOrder?.contact?.Id;
            // The contact is looked up by Id in the subclass's Contacts; if there is no order or
            // contact link, the result is null.
            return id is not null ? this.Contacts?.FirstOrDefault(v => v.Id == id) : null;
        }
        set
        {
            // Assignments are ignored while busy, which keeps list bindings that reset during a
            // load from overwriting the order's contact.
            if (CurrentOrder is not null && NotBusy && value is not null)
            {
                CurrentOrder.contact = new contactLink(value);
                RaisePropertyChanged("CurrentContact");
            }
        }
    }

    public business CurrentProspect
    {
        get
        {
            // Never returns null: an empty business is returned when no prospect matches,
            // including when there is no current order.
            return Prospects?.FirstOrDefault(v => v.Id == CurrentOrder?.prospect?.Id) ?? new business();
        }
        set
        {
            if (CurrentOrder is not null)
            {
                CurrentOrder.prospect = (businessLink)value;
                // Contacts is raised as well, so bindings re-read it after the prospect changes.
                RaisePropertyChanged("Contacts");
                RaisePropertyChanged("CurrentProspect");
            }
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return CurrentOrder is null || !CanEdit;
        }
    }

    public bool IsEditable
    {
        get
        {
            return !IsReadOnly;
        }
    }

    public abstract ObservableCollection<contact> Contacts { get; }

    DocumentSet<business> _prospects;
    public DocumentSet<business> Prospects
    {
        get
        {
            // The query is built once, but ProspectFilter reads CurrentOrder each time it is
            // evaluated.
            return _prospects ??= Locator.RefreshQuery<business>(ProspectFilter);
        }
    }

    /// <summary>
    /// The order's own business type is used first. Without one, purchase and work orders allow
    /// vendors, shippers allow customers, and any other order type allows every business.
    /// </summary>
    bool ProspectFilter(business b)
    {
        var bt = CurrentOrder?.BusinessType();
        if (bt is not null)
        {
            return bt switch
            {
                BusinessType.Customer => b.IsCustomer,
                BusinessType.Vendor => b.IsVendor,
                BusinessType.CustomerAndVendor => b.IsCustomer || b.IsVendor,
                _ => true,
            };
        }
        else if (typeof(TOrder) == typeof(purchaseorder))
        {
            return b.IsVendor;
        }
        else if (typeof(TOrder) == typeof(workorder))
        {
            return b.IsVendor;
        }
        else if (typeof(TOrder) == typeof(shipper))
        {
            return b.IsCustomer;
        }
        return true;
    }

    public abstract Task Print();

    public abstract Task Preview();

    public abstract Task Design();

    public IMTypeMSizeCache SizeCache => _sizeCache;

    public override bool ReleasesCacheOnClose => true;

    public override bool DropsRepositoryOnClose => true;

    public void EnterShowMore()
    {
        ShowMore();
    }

}
