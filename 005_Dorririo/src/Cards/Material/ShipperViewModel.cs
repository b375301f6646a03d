/*
 * View model for shipper documents, built on the shared ItemOrderViewModel for shippers and their
 * items. The constructor starts loading customers in the background through Busy, so Prospects is
 * refreshed once the cache is filled. LoadShipper stores the loaded shipper in the repository and
 * makes it the current order. Adding and deleting items, loading items and creating a new order
 * all go to the base class or ShipperService. The report path builds a ShipperReport over the
 * current shipper and its items.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using DorriRio;
using DorriRio.Services;
using DorriRio.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace Cards.Material;

/// <summary>
/// Shipper screen (shipping notes to customers), on the pattern of <see cref="WorkOrderViewModel"/>.
/// </summary>
public class ShipperViewModel : ItemOrderViewModel<shipper, shipperitem>
{
    private ShipperService _shipperService;
    private BusinessFunctionService _bService;

    public ShipperViewModel(ShipperService shipperService, IMTypeMSizeCache sizeCache, BusinessFunctionService customerService, Calteto.Tools.TMessenger messenger, Calteto.Repository.ILocator loc)
        : base(shipperService, "Shipping", "Shipper", sizeCache, messenger, loc)
    {
        _shipperService = shipperService;
        _bService = customerService;
        // The customer load runs under Busy from the constructor, so the screen shows busy until
        // the cache is filled.
        Busy(LoadCustomers);
    }

    private async Task LoadCustomers()
    {
        // The predicate accepts every item, so every business added globally is taken into this
        // repository.
        Repository.AcceptGlobalAddedItems<business>(c => true);
        await _bService.LoadCustomersIntoCache();
        // Prospects is raised only after the customer cache has loaded, so bindings re-read it
        // with the customers present.
        RaisePropertyChanged(nameof(Prospects));
    }

    public async Task LoadShipper(long number)
    {
        // The loaded shipper is stored first, and the stored copy becomes the current order; if
        // the service returns nothing, CurrentOrder becomes null.
        var sq = Repository.StoreItems(await _shipperService.LoadShipper(number));
        CurrentOrder = sq.FirstOrDefault();
    }

    protected override Task<shipper> NewOrder() => _shipperService.NewShipper();

    public void AddShipperItem() => AddItem();

    public void DeleteShipperItems() => DeleteSelectedItems();

    public void DeleteShipperItems(IEnumerable<shipperitem> items) => DeleteOrderItems(items);

    protected override async Task<ReportBase> LoadReport()
    {
        // A report needs a current shipper; without one this throws instead of printing an empty
        // report.
        if (CurrentOrder is not { } s)
            throw new InvalidOperationException("No shipper selected.");
        // The report gets the shipper and the items that the shipper resolves through the Locator.
        var rpt = new ShipperReport(s, s.Items(Locator), Locator);
        // The layout is loaded before the report is returned, so callers receive a ready report.
        await rpt.LoadReportDoc();
        return rpt;
    }

    protected override Task<IEnumerable<shipperitem>> LoadItems(long number) => _shipperService.LoadShipperItems(number);

    public override string FilterWatermark => "Enter Shipper# or Customer";

    public override string DisplayName => $"Shipper# {CurrentOrder?.number}";
}
