/*
 * Purchase order screen on a generic order base. The base holds the current order and its lines,
 * paging, the report commands and the SignalR update groups; the subclass supplies how orders are
 * created, found, itemized and reported. Opening a number asks POService for the order, stores the
 * result in the repository and makes the first one current. New lines, whether added, pasted or
 * split, go through AddToCurrentOrder, which stamps the order number, date and next sort number
 * before storing them. Print, preview, design and PDF export all build the report through
 * LoadReport, which needs a current order.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using DorriRio;
using DorriRio.Services;
using DorriRio.Shell;
using Dorririo.UI.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace Cards.Material;

/// <summary>
/// Purchase order screen, on the pattern of <see cref="WorkOrderViewModel"/>. The hybrid tab hands it
/// to the Blazor purchase order page as its <see cref="IPurchaseOrderWorkbench"/>.
/// </summary>
public class PoViewModel : ItemOrderViewModel<purchaseorder, poitem>, IPurchaseOrderWorkbench
{
    private POService _poService;
    private BusinessFunctionService _bService;
    private InternalClipboardService _clipboard;
    /// <summary>
    /// Backing field of PoNotFound, set only by LoadPO and OpenByNumberAsync.
    /// </summary>
    private bool _poNotFound;

    public PoViewModel(POService poService, IMTypeMSizeCache sizeCache, BusinessFunctionService vendorService, InternalClipboardService clipboard, Calteto.Tools.TMessenger messenger, Calteto.Repository.ILocator loc)
        : base(poService, "PurchaseOrders", "PO", sizeCache, messenger, loc)
    {
        _poService = poService;
        _bService = vendorService;
        _clipboard = clipboard;
        // Runs LoadVendors through the busy wrapper without awaiting it, so the constructor
        // returns at once and Prospects fills in once the load has finished.
        Busy(LoadVendors);
    }

    public bool DesktopCommands => true;

    /// <summary>True after a number was opened that matches no purchase order.</summary>
    public bool PoNotFound
    {
        get => _poNotFound;
        private set => Set(ref _poNotFound, value);
    }

    private async Task LoadVendors()
    {
        // The predicate passes every business, so all globally added businesses are taken into
        // this repository, not a filtered subset.
        Repository.AcceptGlobalAddedItems<business>(c => true);
        await _bService.LoadVendorsIntoCache();
        // Raised after the load so bindings reread the vendor list.
        RaisePropertyChanged(nameof(Prospects));
    }

    public async Task LoadPO(long po)
    {
        // A null service result is stored as an empty list, so an unknown number leaves
        // CurrentOrder null and PoNotFound true.
        var poq = Repository.StoreItems(await _poService.GetPO(po) ?? []);
        CurrentOrder = poq.FirstOrDefault();
        PoNotFound = CurrentOrder is null;
    }

    /// <summary>A number that does not parse opens nothing and counts as not found.</summary>
    public async Task OpenByNumberAsync(string number)
    {
        // E.g. "1042" loads PO 1042, while "10a" or "" sets PoNotFound without calling the
        // service.
        if (long.TryParse(number, out var po))
            await LoadPO(po);
        else
            PoNotFound = true;
    }

    protected override Task<purchaseorder> NewOrder() => _poService.NewPurchaseOrder();

    public void AddPoItem() => AddItem();

    public void DeletePoItems() => DeleteSelectedItems();

    public void DeletePoItems(IEnumerable<poitem> items) => DeleteOrderItems(items);

    /// <summary>
    /// Copied as IMaterial so a paste can take them back either as PO lines or as other material.
    /// </summary>
    public void CopyPoItems(IEnumerable<poitem> items) => _clipboard.Copy<IMaterial>(items);

    /// <summary>A copied PO line is cloned whole; any other material becomes a new PO line.</summary>
    public void PastePoItems()
    {
        if (CurrentOrder is null)
            return;
        foreach (var item in _clipboard.Paste<IMaterial>())
        {
            // The poitem case must stay ahead of the IMaterial case, or the IMaterial case would
            // also catch PO lines.
            switch (item)
            {
                case poitem p:
                    AddToCurrentOrder(p.Copy());
                    break;
                case IMaterial m:
                    AddToCurrentOrder(material.Create<poitem>(m));
                    break;
            }
        }
    }

    public void CopyLineInfo()
    {
        if (SelectedItem is poitem p)
            Clipboard.SetText(PurchaseOrderDisplay.LineInfo(p));
    }

    public void SplitCurrentItem()
    {
        if (SelectedItem is poitem p)
        {
            // The callback gets the answer; an answer that does not parse as an integer changes
            // nothing.
            QuestionViewModel.Ask("How many do you want to keep on the selected item?", vm =>
            {
                if (int.TryParse(vm.Answer, out int amt))
                {
                    // The rest of the quantity goes on a new line of the order, as the page's split does.
                    AddToCurrentOrder(orderitem.Split(p, amt));
                }
            }, Locator);
        }
    }

    public void EditProspect()
    {
        // Only when the order has a vendor: the vendor editor opens with search hidden and that
        // vendor, cast to business, as its prospect.
        if (CurrentOrder?.Vendor(Locator) is { } vn)
        {
            var vm = Locator.Current.VendorsVM();
            var cvm = new ContactCommunicationEditor();
            cvm.SearchVisible = false;
            cvm.DataContext = vm;
            vm.Prospect = (business)vn;
            DialogViewModel.ShowViewOk(cvm, Locator);
        }
    }

    public void Email()
    {
        // Called before the email view opens; Email goes on whatever it finds.
        NotifyMissingVendorContact();
        var vm = Locator.Current.Resolve<EmailViewModel>(Guid.NewGuid().ToString());
        vm.EmailTo = CurrentOrder?.GetEmail(Locator) ?? string.Empty;
        vm.EmailFrom = User()?.Email ?? string.Empty;
        vm.Subject = DisplayName;
        // The screen stays busy until the email view closes: this AddBusy is matched by the
        // RemoveBusy in its Closed handler.
        AddBusy();
        vm.Closed += () => { RemoveBusy(); };
        vm.Show();
    }

    protected override async Task<ReportBase> LoadReport()
    {
        // Print catches this exception; Preview and SaveToPdf check for an order before calling.
        if (CurrentOrder is not { } po)
            throw new InvalidOperationException("No purchase order selected.");
        return await new PurchaseOrderReport(po, po.Items(Locator), Locator).Report();
    }

    protected override Task<IEnumerable<poitem>> LoadItems(long number) => _poService.LoadPOItems(number);

    public override string FilterWatermark => "Enter PO# or Vendor";

    /// <summary>
    /// E.g. "PO# 1042" with an order open.
    /// </summary>
    public override string DisplayName => CurrentOrder is null ? "Purchase Orders" : $"PO# {CurrentOrder.number}";

    /// <summary>
    /// Explicit members hand the Blazor page the base's collections as plain sequences.
    /// </summary>
    IEnumerable<purchaseorder> IPurchaseOrderWorkbench.Orders => Orders;
    IEnumerable<poitem> IPurchaseOrderWorkbench.CurrentOrderItems => CurrentOrderItems;
    IEnumerable<contact> IPurchaseOrderWorkbench.Contacts => Contacts;
    IEnumerable<business> IPurchaseOrderWorkbench.Prospects => Prospects;
    void IPurchaseOrderWorkbench.UpdateDates() => UpdateDates();
}

/// <summary>
/// What the purchase order and shipper screens share, on the pattern of <see cref="WorkOrderViewModel"/>:
/// new orders and lines, deleting lines, paging, the report commands and the update groups.
/// </summary>
public abstract class ItemOrderViewModel<TOrder, TItem> : OrderViewModel<TOrder, TItem>
    where TOrder : itemorderbase<TItem>
    where TItem : orderitem, new()
{
    private OrderServiceBase<TOrder> _orderService;
    private RelayCommandAction _showMoreCommand;
    /// <summary>
    /// Kept across ShowMore calls so each call fetches the next page; rebuilt when the filter
    /// changes.
    /// </summary>
    IPagedQuery<TOrder> pQuery;
    /// <summary>
    /// itemUpdates follows the current order's number; orderUpdates covers the whole order type.
    /// </summary>
    private GroupSync itemUpdates;
    private GroupSync orderUpdates;
    private bool _newpoenabled = true;
    readonly string _updatesGroup;
    readonly string _reportName;

    /// <param name="updatesGroup">The SignalR group of the order type.</param>
    /// <param name="reportName">Leads the preview title and the PDF file name, e.g. "PO".</param>
    protected ItemOrderViewModel(OrderServiceBase<TOrder> orderService, string updatesGroup, string reportName, IMTypeMSizeCache sizeCache, Calteto.Tools.TMessenger messenger, Calteto.Repository.ILocator loc) : base(sizeCache, loc)
    {
        // Used later by Preview as the messenger.
        _caller = messenger;
        _orderService = orderService;
        _updatesGroup = updatesGroup;
        _reportName = reportName;
        _showMoreCommand = new RelayCommandAction(ShowMore);
    }

    public bool NewPOEnabled
    {
        get => _newpoenabled;
        set => Set(ref _newpoenabled, value);
    }

    protected abstract Task<TOrder> NewOrder();

    protected abstract Task<IEnumerable<TItem>> LoadItems(long number);

    /// <summary>The report of the current order, its document loaded; throws when there is no order.</summary>
    protected abstract Task<ReportBase> LoadReport();

    public void NewPo()
    {
        // As on the work order screen: the button stays off for 3 seconds against repeated clicks.
        NewPOEnabled = false;
        // ReEnableNewPO runs without being awaited, so the button returns after the delay whether
        // or not the order was created by then.
        Busy(NewOrderAsync);
        ReEnableNewPO();
    }

    private async Task ReEnableNewPO()
    {
        await Task.Delay(3000);
        NewPOEnabled = true;
    }

    private async Task NewOrderAsync()
    {
        // A null order stores nothing and leaves the current order as it was.
        var o = await NewOrder();
        if (o != null)
        {
            o.createdBy = User()?.DisplayName ?? string.Empty;
            Repository.StoreNew(o);
            CurrentOrder = o;
            // Raised so the order list picks up the new order.
            RaisePropertyChanged(nameof(Orders));
        }
    }

    protected void AddItem()
    {
        if (CurrentOrder is null)
            return;
        var p = new TItem();
        // Marked new before AddToCurrentOrder stores it.
        p.SetAsNew();
        AddToCurrentOrder(p);
        SelectedItem = p;
    }

    /// <summary>Puts the line on the current order, dated as the order and sorted after its lines.</summary>
    protected void AddToCurrentOrder(TItem item)
    {
        var o = CurrentOrder;
        item.number = o.number;
        // An order without a date gives the line the default DateTime.
        item.orderedOn = o.date.GetValueOrDefault();
        item.sortNumber = o.Items(Locator).NextPartSort();
        StoreNewItem(item);
    }

    /// <summary>The rows selected in the grid, or the single selected item when none are.</summary>
    protected void DeleteSelectedItems()
    {
        var items = EditViewSelected<TItem>().ToList();
        // E.g. no grid rows selected but one line focused: only that line is deleted.
        if (items.Count == 0 && SelectedItem is TItem c)
            items.Add(c);
        DeleteOrderItems(items);
    }

    protected void DeleteOrderItems(IEnumerable<TItem> items)
    {
        var order = CurrentOrder;
        if (items == null || order is null)
            return;
        // Walks a list snapshot, so deletions cannot change the sequence mid-loop.
        foreach (var it in items.ToList())
        {
            // Lines not on the current order are skipped.
            if (order.Items(Locator).Contains(it))
                Repository.Delete(it);
        }
        Recalc();
    }

    protected override void DeleteItems(IEnumerable deleteItems)
    {
        // Cast is lazy; DeleteOrderItems enumerates it, and an element that is not a TItem throws
        // InvalidCastException there.
        DeleteOrderItems(deleteItems.Cast<TItem>());
    }

    public async Task DefaultShipTo()
    {
        if (CurrentOrder != null && await Locator.Current.GetCompany() is { } cm)
        {
            CurrentOrder.ShipTo = cm.Name;
            // The ship-to is set to the company's name and address, and will-call is cleared.
            CurrentOrder.ShipToAddress = cm.CloneAddress();
            CurrentOrder.willCall = false;
        }
    }

    public override async Task Print()
    {
        try
        {
            (await LoadReport()).PrintAndRelease();
        }
        catch (Exception ex)
        {
            // Any failure, including having no order, is reported instead of thrown.
            ReportError(ex);
        }
    }

    public override async Task Preview()
    {
        if (CurrentOrder != null)
            (await LoadReport()).Preview(_caller!, $"{_reportName}#{CurrentOrder.number} Preview");
    }

    public override async Task Design()
    {
        (await LoadReport()).Design();
    }

    public async Task SaveToPdf()
    {
        if (CurrentOrder != null)
            (await LoadReport()).SaveToPdfAndRelease($"{_reportName}-{CurrentOrder.number}.pdf");
    }

    public ICommand ShowMoreCommand => _showMoreCommand;

    public override void ShowMore()
    {
        Busy(ShowMoreAsync);
    }

    private async Task ShowMoreAsync()
    {
        // Rebuilt on first use or after a filter change; an empty filter pages through all orders.
        if (pQuery == null || _filterChanged)
        {
            pQuery = CurrentFilter?.NotEmpty() == true ? _orderService.PagedSearchQuery(CurrentFilter) : _orderService.PagedQuery();
            _filterChanged = false;
        }
        // Each call adds the next page of orders to the repository.
        Repository.StoreItems(await pQuery.ExecuteNext());
    }

    public override ObservableCollection<contact> Contacts => CurrentProspect?.Contacts;

    protected override async Task LoadOrderItems()
    {
        if (CurrentOrder is { } co)
        {
            try
            {
                // Recent history is set before the lines load; a failure in either goes to
                // SendError instead of being thrown.
                await SetRecentHistory(co.Id);
                Repository.StoreItems(await LoadItems(co.number));
            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }
        }
    }

    protected override void CurrentOrderChanged(TOrder order)
    {
        Busy(OrderChanged, order);
    }

    async Task OrderChanged(TOrder s)
    {
        var sr = await SignalR();
        // Updates for the old order are dropped before any are registered for the new one, even
        // when the new order is null.
        await sr.RemoveGroupRegistration(itemUpdates);
        if (s != null)
        {
            // The group id is the order number, e.g. group "PurchaseOrders", id "1042".
            itemUpdates = new GroupSync { GroupName = _updatesGroup, GroupId = s.number.ToString(), IncludeCompanyId = true };
            await sr.RegisterUpdatesFor(itemUpdates);
        }
    }

    protected override async Task DeleteRegistrations()
    {
        await (await SignalR()).RemoveGroupRegistration(orderUpdates);
    }

    protected override async Task RegisterForUpdates()
    {
        // No GroupId, so this registration covers the whole order type; DeleteRegistrations
        // removes it.
        orderUpdates = new GroupSync { GroupName = _updatesGroup, IncludeCompanyId = true };
        await (await SignalR()).RegisterUpdatesFor(orderUpdates);
    }
}
