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
public class PoViewModel : OrderViewModel<purchaseorder, poitem>, IPurchaseOrderWorkbench
{
    private POService _poService;
    private BusinessFunctionService _bService;
    private InternalClipboardService _clipboard;
    private RelayCommandAction _showMoreCommand;
    IPagedQuery<purchaseorder> pQuery;
    private GroupSync itemUpdates;
    private GroupSync orderUpdates;
    private bool _newpoenabled = true;
    private bool _poNotFound;

    public PoViewModel(POService poService, IMTypeMSizeCache sizeCache, BusinessFunctionService vendorService, InternalClipboardService clipboard, Calteto.Tools.TMessenger messenger, Calteto.Repository.ILocator loc) : base(sizeCache, loc)
    {
        _caller = messenger;
        _poService = poService;
        _bService = vendorService;
        _clipboard = clipboard;
        _showMoreCommand = new RelayCommandAction(ShowMore);
        Busy(LoadVendors);
    }

    public bool DesktopCommands => true;

    public bool NewPOEnabled
    {
        get => _newpoenabled;
        set => Set(ref _newpoenabled, value);
    }

    /// <summary>True after a number was opened that matches no purchase order.</summary>
    public bool PoNotFound
    {
        get => _poNotFound;
        private set => Set(ref _poNotFound, value);
    }

    private async Task LoadVendors()
    {
        Repository.AcceptGlobalAddedItems<business>(c => true);
        await _bService.LoadVendorsIntoCache();
        RaisePropertyChanged(nameof(Prospects));
    }

    public async Task LoadPO(long po)
    {
        var poq = Repository.StoreItems(await _poService.GetPO(po) ?? []);
        CurrentOrder = poq.FirstOrDefault();
        PoNotFound = CurrentOrder is null;
    }

    /// <summary>A number that does not parse opens nothing and counts as not found.</summary>
    public async Task OpenByNumberAsync(string number)
    {
        if (long.TryParse(number, out var po))
            await LoadPO(po);
        else
            PoNotFound = true;
    }

    public void NewPo()
    {
        // As on the work order screen: the button stays off for 3 seconds against repeated clicks.
        NewPOEnabled = false;
        Busy(NewPoAsync);
        ReEnableNewPO();
    }

    private async Task ReEnableNewPO()
    {
        await Task.Delay(3000);
        NewPOEnabled = true;
    }

    private async Task NewPoAsync()
    {
        var po = await _poService.NewPurchaseOrder();
        if (po != null)
        {
            po.createdBy = User()?.DisplayName ?? string.Empty;
            Repository.StoreNew(po);
            CurrentOrder = po;
            RaisePropertyChanged(nameof(Orders));
        }
    }

    public void AddPoItem()
    {
        if (CurrentOrder is not { } po)
            return;
        var p = new poitem();
        p.number = po.number;
        p.SetAsNew();
        p.orderedOn = po.date.GetValueOrDefault();
        p.sortNumber = po.Items(Locator).NextPartSort();
        StoreNewItem(p);
        SelectedItem = p;
    }

    /// <summary>The rows selected in the grid, or the single selected item when none are.</summary>
    public void DeletePoItems()
    {
        var items = EditViewSelected<poitem>().ToList();
        if (items.Count == 0 && SelectedItem is poitem c)
            items.Add(c);
        DeletePoItems(items);
    }

    public void DeletePoItems(IEnumerable<poitem> items)
    {
        var order = CurrentOrder;
        if (items == null || order is null)
            return;
        foreach (var it in items.ToList())
        {
            if (order.Items(Locator).Contains(it))
                Repository.Delete(it);
        }
        Recalc();
    }

    public void CopyPoItems(IEnumerable<poitem> items) => _clipboard.Copy<IMaterial>(items);

    /// <summary>A copied PO line is cloned whole; any other material becomes a new PO line.</summary>
    public void PastePoItems()
    {
        if (CurrentOrder is null)
            return;
        foreach (var item in _clipboard.Paste<IMaterial>())
        {
            switch (item)
            {
                case poitem p:
                    AddCopied(p.Copy());
                    break;
                case IMaterial m:
                    AddCopied(material.Create<poitem>(m));
                    break;
            }
        }
    }

    void AddCopied(poitem item)
    {
        var po = CurrentOrder;
        item.number = po.number;
        item.orderedOn = po.date.GetValueOrDefault();
        item.sortNumber = po.Items(Locator).NextPartSort();
        StoreNewItem(item);
    }

    public void CopyLineInfo()
    {
        if (SelectedItem is poitem p)
            Clipboard.SetText(PurchaseOrderDisplay.LineInfo(p));
    }

    public void SplitCurrentItem()
    {
        // An answer that is not an integer leaves the item unchanged.
        if (SelectedItem is poitem p)
        {
            QuestionViewModel.Ask("How many do you want to keep on the selected item?", vm =>
            {
                if (int.TryParse(vm.Answer, out int amt))
                {
                    p.quan = amt;
                    material.Create<poitem>(p);
                }
            }, Locator);
        }
    }

    public void EditProspect()
    {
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
        NotifyMissingVendorContact();
        var vm = Locator.Current.Resolve<EmailViewModel>(Guid.NewGuid().ToString());
        vm.EmailTo = CurrentOrder?.GetEmail(Locator) ?? string.Empty;
        vm.EmailFrom = User()?.Email ?? string.Empty;
        vm.Subject = DisplayName;
        AddBusy();
        vm.Closed += () => { RemoveBusy(); };
        vm.Show();
    }

    /// <summary>Ships to the company's own name and a copy of its address, and turns off will call.</summary>
    public async Task DefaultShipTo()
    {
        if (CurrentOrder != null && await Locator.Current.GetCompany() is { } cm)
        {
            CurrentOrder.ShipTo = cm.Name;
            CurrentOrder.ShipToAddress = cm.CloneAddress();
            CurrentOrder.willCall = false;
        }
    }

    Task<ReportAdv> NewPOReport()
    {
        if (CurrentOrder is not { } po)
            throw new InvalidOperationException("No purchase order selected.");
        return new PurchaseOrderReport(po, po.Items(Locator), Locator).Report();
    }

    public override async Task Print()
    {
        try
        {
            (await NewPOReport()).PrintAndRelease();
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }
    }

    public override async Task Preview()
    {
        if (CurrentOrder != null)
            (await NewPOReport()).Preview(_caller!, $"PO#{CurrentOrder.number} Preview");
    }

    public override async Task Design()
    {
        (await NewPOReport()).Design();
    }

    public async Task SaveToPdf()
    {
        if (CurrentOrder != null)
            (await NewPOReport()).SaveToPdfAndRelease($"PO-{CurrentOrder.number}.pdf");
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
            pQuery = CurrentFilter?.NotEmpty() == true ? _poService.PagedSearchQuery(CurrentFilter) : _poService.PagedQuery();
            _filterChanged = false;
        }
        Repository.StoreItems(await pQuery.ExecuteNext());
    }

    public override ObservableCollection<contact> Contacts => CurrentProspect?.Contacts;

    protected override void DeleteItems(IEnumerable deleteItems)
    {
        DeletePoItems(deleteItems.Cast<poitem>());
    }

    protected override async Task LoadOrderItems()
    {
        if (CurrentOrder is { } co)
        {
            try
            {
                await SetRecentHistory(co.Id);
                Repository.StoreItems(await _poService.LoadPOItems(co.number));
            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }
        }
    }

    public override string FilterWatermark => "Enter PO# or Vendor";

    public override string DisplayName => $"PO# {CurrentOrder?.number}";

    protected override void CurrentOrderChanged(purchaseorder order)
    {
        Busy(OrderChanged, order);
    }

    async Task OrderChanged(purchaseorder s)
    {
        var sr = await SignalR();
        await sr.RemoveGroupRegistration(itemUpdates);
        if (s != null)
        {
            itemUpdates = new GroupSync { GroupName = "PurchaseOrders", GroupId = s.number.ToString(), IncludeCompanyId = true };
            await sr.RegisterUpdatesFor(itemUpdates);
        }
    }

    protected override async Task DeleteRegistrations()
    {
        await (await SignalR()).RemoveGroupRegistration(orderUpdates);
    }

    protected override async Task RegisterForUpdates()
    {
        orderUpdates = new GroupSync { GroupName = "PurchaseOrders", IncludeCompanyId = true };
        await (await SignalR()).RegisterUpdatesFor(orderUpdates);
    }

    IEnumerable<purchaseorder> IPurchaseOrderWorkbench.Orders => Orders;
    IEnumerable<poitem> IPurchaseOrderWorkbench.CurrentOrderItems => CurrentOrderItems;
    IEnumerable<contact> IPurchaseOrderWorkbench.Contacts => Contacts;
    IEnumerable<business> IPurchaseOrderWorkbench.Prospects => Prospects;
    void IPurchaseOrderWorkbench.UpdateDates() => UpdateDates();
}
