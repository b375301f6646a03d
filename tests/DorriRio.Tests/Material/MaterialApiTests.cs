/*
 * Tests the material screens' calls through SignedInServicesTests: each test gets services signed
 * in to a new company, saves its own documents with Saved and then queries them. They cover
 * searching the material type and size cache, finding inventory, writing the catalog to a local
 * file, inheriting the nestable setting, and numbering and totalling purchase orders. The cache is
 * refreshed after saving, before it is searched, so that it sees documents saved moments earlier.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Services;
using DorriRio.Tests.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Material;

/// <summary>
/// The material screens' own calls (the material sizes filter, the purchase order screen) against the API
/// replacement, each test in a company of its own.
/// </summary>
[Collection(ApiTests.Collection)]
public class MaterialApiTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    [Fact]
    public async Task Sizes_filter_by_type_alias_and_by_size_text_across_types()
    {
        var beam = await Saved(new mtype { Aliases = { "W", "Beam" } });
        var angle = await Saved(new mtype { Aliases = { "L" } });
        // Sizes point at their type through mtypeId, so a search by type alias reaches them.
        await Saved(new msize { mtypeId = beam.Id, Aliases = { "W8x10" } });
        await Saved(new msize { mtypeId = beam.Id, Aliases = { "W10x12" } });
        await Saved(new msize { mtypeId = angle.Id, Aliases = { "L2x2x1/4" } });
        var cache = Get<IMTypeMSizeCache>();
        // The cache holds its own copy, so it must be refreshed to see the sizes just saved.
        await cache.Refresh();

        // Names are sorted with Order, so "W10x12" comes before "W8x10" because '1' sorts before
        // '8'.
        static string[] Names(IEnumerable<IDocument> sizes) => sizes.OfType<msize>().Select(s => s.FirstAlias!).Order().ToArray();
        // "beam" finds the type aliased "Beam" in a different case and returns both of its sizes.
        Assert.Equal(new[] { "W10x12", "W8x10" }, Names(await cache.FindMSizes("beam", "")));
        Assert.Equal(new[] { "W10x12" }, Names(await cache.FindMSizes("W", "10x")));
        // An empty type searches every type. "X1" matches "x1" in all three aliases, so the size
        // text is matched without regard to case.
        Assert.Equal(new[] { "L2x2x1/4", "W10x12", "W8x10" }, Names(await cache.FindMSizes("", "X1")));
        Assert.Empty(await cache.FindMSizes("Channel", "8"));
        // With both filters empty the search returns nothing, not the whole catalog.
        Assert.Empty(await cache.FindMSizes("", ""));
    }

    /// <summary>The Inventory screen's Find: pieces on hand by PO, job and heat; a cut piece is no longer on hand.</summary>
    [Fact]
    public async Task Inventory_is_found_by_po_job_and_heat_and_cut_pieces_are_left_out()
    {
        var onPo = await Saved(new inventory { number = 512, job = "21-100", heatnumber = "H1" });
        var other = await Saved(new inventory { number = 513, job = "21-200", heatnumber = "H2" });
        // This piece has the same PO, job and heat as the first one but has a cutOn date, and
        // every search below is expected to leave it out.
        await Saved(new inventory { number = 512, job = "21-100", heatnumber = "H1", cutOn = DateTime.Today });
        var inventory = Get<InventoryService>();

        async Task<string[]> Found(MaterialQueryParameters p) => (await inventory.FindInventory(p)).Select(i => i.Id).ToArray();
        // The PO number is passed as the text "512" and matched against the numeric number field.
        Assert.Equal(new[] { onPo.Id }, await Found(new MaterialQueryParameters { Number = "512", Pinned = true }));
        Assert.Equal(new[] { other.Id }, await Found(new MaterialQueryParameters { Job = "21-200", Pinned = true }));
        Assert.Equal(new[] { onPo.Id }, await Found(new MaterialQueryParameters { HeatNumber = "H1" }));
    }

    [Fact]
    public async Task The_catalog_started_at_sign_in_is_refreshed_from_the_server_and_kept_in_mtypecache_json()
    {
        var beam = await Saved(new mtype { Aliases = { "W" } });
        var size = await Saved(new msize { mtypeId = beam.Id, Aliases = { "w8x10" } });
        // A unique temporary path keeps runs apart, and the finally block removes the file.
        var path = Path.Combine(Path.GetTempPath(), $"mtypecache-{Guid.NewGuid():N}.json");
        try
        {
            var store = new LocalMTypeCacheService(path);
            var cache = Get<IMTypeMSizeCache>();
            // Refreshes the cache from the server and then writes it to the store, together with
            // the current company.
            await new MaterialCatalogCoordinator(store, Get<ActiveData>()).RefreshAndStoreAsync(cache);

            // The alias was saved as "w8x10", so FindMSize matches without regard to case.
            Assert.Equal(size.Id, (await cache.FindMSize("W", "W8x10"))?.Id);
            var kept = await store.ReadAsync();
            Assert.Equal(Get<ActiveData>().CompanyId, kept?.CompanyId);
            Assert.Equal(new[] { size.Id }, kept!.Msizes.Select(s => s.Id));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task A_size_without_its_own_nestable_setting_nests_as_its_type()
    {
        var plate = await Saved(new mtype { Aliases = { "PL" }, nestable = Nestable.TWO_DIMENSION });
        await Saved(new msize { mtypeId = plate.Id, Aliases = { "PL8x10" } });
        var cache = Get<IMTypeMSizeCache>();
        await cache.Refresh();

        var mat = new material { type = "PL", size = "PL8x10" };
        // The size has no nestable setting of its own, so ValidateSize gives the material the
        // TWO_DIMENSION setting of its type PL.
        await cache.ValidateSize(mat);
        Assert.Equal(Nestable.TWO_DIMENSION, mat.Nestable);
    }

    [Fact]
    public void A_catalog_kept_before_any_load_does_not_claim_to_be_current()
    {
        // A cache that has never loaded reports DateTime.MinValue as its time stamp, so anything
        // comparing that stamp sees it as older than any real load.
        Assert.Equal(DateTime.MinValue, Get<IMTypeMSizeCache>().ToStorage().TimeStamp);
    }

    [Fact]
    public async Task New_purchase_orders_count_on_and_their_loaded_items_total_with_tax_and_freight()
    {
        var pos = Get<POService>();
        var first = await pos.NewPurchaseOrder();
        var po = await pos.NewPurchaseOrder();
        // New purchase orders take consecutive numbers.
        Assert.Equal(first.number + 1, po.number);

        var taxable = new poitem { number = po.number, job = "21-200", taxable = true };
        taxable.SetTotalCost(100m);
        var exempt = new poitem { number = po.number, job = "21-100", taxable = false };
        exempt.SetTotalCost(50m);
        await pos.SaveDocument(taxable);
        await pos.SaveDocument(exempt);
        // An item on the other purchase order, which LoadPOItems must leave out.
        await pos.SaveDocument(new poitem { number = first.number, taxable = true });

        var loaded = Assert.Single(await pos.GetPO(po.number));
        var items = (await pos.LoadPOItems(po.number)).ToList();
        loaded.TaxRate = 0.08m;
        loaded.Freight = 12.5m;
        // Tax applies only to the taxable item: 100 × 0.08 = 8. The total is 100 + 50 + 8 + 12.5 =
        // 170.5.
        loaded.ReCalc(items);

        Assert.Equal(2, items.Count);
        Assert.Equal((8m, 170.5m), (loaded.Tax, loaded.Total));
        // JobNumbers comes out in ascending order even though the 21-200 item was saved first.
        Assert.Equal(new[] { "21-100", "21-200" }, loaded.JobNumbers);
    }
}
