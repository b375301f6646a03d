using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using DorriRio;
using DorriRio.Services;
using DorriRio.Shell;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace Cards.Material;

/// <summary>
/// Shipper screen (shipping notes to customers), on the pattern of <see cref="WorkOrderViewModel"/>.
/// </summary>
public class ShipperViewModel : OrderViewModel<shipper, shipperitem>
{
    private ShipperService _shipperService;
    private BusinessFunctionService _bService;
    private RelayCommandAction _showMoreCommand;
    IPagedQuery<shipper> pQuery;
    private GroupSync itemUpdates;
    private GroupSync orderUpdates;
    private bool _newpoenabled = true;

    public ShipperViewModel(ShipperService shipperService, IMTypeMSizeCache sizeCache, BusinessFunctionService customerService, Calteto.Tools.TMessenger messenger, Calteto.Repository.ILocator loc) : base(sizeCache, loc)
    {
        _caller = messenger;
        _shipperService = shipperService;
        _bService = customerService;
        _showMoreCommand = new RelayCommandAction(ShowMore);
        Busy(LoadCustomers);
    }

    public bool NewPOEnabled
    {
        get => _newpoenabled;
        set => Set(ref _newpoenabled, value);
    }

    private async Task LoadCustomers()
    {
        Repository.AcceptGlobalAddedItems<business>(c => true);
        await _bService.LoadCustomersIntoCache();
        RaisePropertyChanged(nameof(Prospects));
    }

    public async Task LoadShipper(long number)
    {
        var sq = Repository.StoreItems(await _shipperService.LoadShipper(number));
        CurrentOrder = sq.FirstOrDefault();
    }

    public void NewPo()
    {
        NewPOEnabled = false;
        Busy(NewShipperAsync);
        ReEnableNewPO();
    }

    private async Task ReEnableNewPO()
    {
        await Task.Delay(3000);
        NewPOEnabled = true;
    }

    private async Task NewShipperAsync()
    {
        var s = await _shipperService.NewShipper();
        if (s != null)
        {
            s.createdBy = User()?.DisplayName ?? string.Empty;
            Repository.StoreNew(s);
            CurrentOrder = s;
            RaisePropertyChanged(nameof(Orders));
        }
    }

    public void AddShipperItem()
    {
        if (CurrentOrder is not { } s)
            return;
        var p = new shipperitem();
        p.number = s.number;
        p.SetAsNew();
        p.orderedOn = s.date.GetValueOrDefault();
        p.sortNumber = s.Items(Locator).NextPartSort();
        StoreNewItem(p);
        SelectedItem = p;
    }

    /// <summary>The rows selected in the grid, or the single selected item when none are.</summary>
    public void DeleteShipperItems()
    {
        var items = EditViewSelected<shipperitem>().ToList();
        if (items.Count == 0 && SelectedItem is shipperitem c)
            items.Add(c);
        DeleteShipperItems(items);
    }

    public void DeleteShipperItems(IEnumerable<shipperitem> items)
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

    ShipperReport NewShipperReport()
    {
        if (CurrentOrder is not { } s)
            throw new InvalidOperationException("No shipper selected.");
        return new ShipperReport(s, s.Items(Locator), Locator);
    }

    public override async Task Print()
    {
        try
        {
            var rpt = NewShipperReport();
            await rpt.LoadReportDoc();
            rpt.PrintAndRelease();
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }
    }

    public override async Task Preview()
    {
        if (CurrentOrder != null)
        {
            var rpt = NewShipperReport();
            await rpt.LoadReportDoc();
            rpt.Preview(_caller!, $"Shipper#{CurrentOrder.number} Preview");
        }
    }

    public override async Task Design()
    {
        var rpt = NewShipperReport();
        await rpt.LoadReportDoc();
        rpt.Design();
    }

    public async Task SaveToPdf()
    {
        if (CurrentOrder != null)
        {
            var rpt = NewShipperReport();
            await rpt.LoadReportDoc();
            rpt.SaveToPdfAndRelease($"Shipper-{CurrentOrder.number}.pdf");
        }
    }

    public ICommand ShowMoreCommand => _showMoreCommand;

    public override void ShowMore()
    {
        Busy(ShowMoreAsync);
    }

    private async Task ShowMoreAsync()
    {
        // Rebuilt on first use or after a filter change; an empty filter pages through all shippers.
        if (pQuery == null || _filterChanged)
        {
            pQuery = CurrentFilter?.NotEmpty() == true ? _shipperService.PagedSearchQuery(CurrentFilter) : _shipperService.PagedQuery();
            _filterChanged = false;
        }
        Repository.StoreItems(await pQuery.ExecuteNext());
    }

    public override ObservableCollection<contact> Contacts => CurrentProspect?.Contacts;

    protected override void DeleteItems(IEnumerable deleteItems)
    {
        DeleteShipperItems(deleteItems.Cast<shipperitem>());
    }

    protected override async Task LoadOrderItems()
    {
        if (CurrentOrder is { } co)
        {
            try
            {
                await SetRecentHistory(co.Id);
                Repository.StoreItems(await _shipperService.LoadShipperItems(co.number));
            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }
        }
    }

    public override string FilterWatermark => "Enter Shipper# or Customer";

    public override string DisplayName => $"Shipper# {CurrentOrder?.number}";

    protected override void CurrentOrderChanged(shipper order)
    {
        Busy(OrderChanged, order);
    }

    async Task OrderChanged(shipper s)
    {
        var sr = await SignalR();
        await sr.RemoveGroupRegistration(itemUpdates);
        if (s != null)
        {
            itemUpdates = new GroupSync { GroupName = "Shipping", GroupId = s.number.ToString(), IncludeCompanyId = true };
            await sr.RegisterUpdatesFor(itemUpdates);
        }
    }

    protected override async Task DeleteRegistrations()
    {
        await (await SignalR()).RemoveGroupRegistration(orderUpdates);
    }

    protected override async Task RegisterForUpdates()
    {
        orderUpdates = new GroupSync { GroupName = "Shipping", IncludeCompanyId = true };
        await (await SignalR()).RegisterUpdatesFor(orderUpdates);
    }
}
