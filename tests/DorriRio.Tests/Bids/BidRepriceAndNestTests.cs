/*
 * Runs the bid recalculation, nest posting and nest repricing against an in-memory repository
 * locator. Each test starts with one bid, one base price and one group, so every part hangs under
 * the same group. Each test builds parts with Part, runs BidRecalculation.PrepareAsync through
 * Recalculate, and reads the totals the recalculation writes back onto the documents. The nesting
 * test posts a SimpleNest result, then the stock, then sets a stock price and reprices before
 * recalculating, so the nest's cost reaches the part's calculation.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Nesting;
using DorriRio.Tests.Documents;
using DorriRio.Tests.Repository;

namespace DorriRio.Tests.Bids;

/// <summary>
/// The bid editor's reprice and nesting jobs through the bid rules they run (011, and the nesting
/// engine and posting of DorriRio.Core). The editor's grouping of the reprice rows and its
/// NestEngineEX.DoNesting live in the WPF project and can't run here.
/// </summary>
public class BidRepriceAndNestTests
{
    /// <summary>
    /// Five feet is 60 inches times 32, which is 1920, and twenty feet is 240 times 32, which is
    /// 7680, so four five-foot parts exactly fill one twenty-foot bar.
    /// </summary>
    const int TwoFeet = 24 * 32, FiveFeet = 60 * 32, TwentyFeet = 240 * 32;   // lengths in 32nds of an inch

    readonly ILocator _loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService());
    /// <summary>
    /// Field initializers run before the constructor body, so _bid already has its id when the
    /// constructor parents the price and the group under it.
    /// </summary>
    readonly bid _bid = New(new bid());
    readonly bidPrice _price;
    readonly bidGroup _group;

    public BidRepriceAndNestTests()
    {
        // The price is parented to the bid and the group to the price, which gives the bid, price,
        // group, part chain that Recalculate passes in that order.
        _price = New(new bidPrice { bidId = _bid.Id, parentId = _bid.Id, IncludeInBase = true });
        _group = New(new bidGroup { bidId = _bid.Id, parentId = _price.Id, quan = 1 });
    }

    /// <summary>
    /// Gives a fresh document its id and returns the same instance, so construction and id
    /// assignment fit in one expression.
    /// </summary>
    static T New<T>(T doc) where T : TDocument
    {
        doc.SetNewId();
        return doc;
    }

    /// <summary>
    /// Every part is priced each (costdesig.EA) at the given cost and is parented to the shared
    /// group, whose quan is 1.
    /// </summary>
    bidPart Part(string type, string size, int quanPer, int length, decimal each) =>
        New(new bidPart { bidId = _bid.Id, parentId = _group.Id, type = type, size = size, quanPer = quanPer, length = length, costdesig = costdesig.EA, costper = each });

    /// <summary>
    /// Prepend puts the group, then the price, then the bid in front, so the list always starts
    /// bid, price, group, ahead of the items passed; an empty catalog goes in as the size cache.
    /// </summary>
    Task<BidRecalculationOutcome> Recalculate(params TDocument[] items) =>
        BidRecalculation.PrepareAsync(items.Prepend(_group).Prepend(_price).Prepend(_bid).ToList(), _bid, EmptyCatalog.Create(), _loc);

    [Fact]
    public void A_nest_view_model_built_by_the_container_reads_the_nest_it_is_given()
    {
        var nest = New(new bidNest { bidId = _bid.Id, priceId = _price.Id });

        var vm = new bidNestVM(_loc);   // the container's constructor, then ResolveVM's SetDocument
        vm.SetDocument(nest);

        Assert.Equal((_bid.Id, _price.Id), (vm.bidId, vm.priceId));
    }

    [Fact]
    public async Task Repricing_one_material_type_and_size_per_foot_reprices_only_its_parts()
    {
        var plate = Part("PL", "1/4x4", quanPer: 3, length: FiveFeet, each: 10m);
        var moreplate = Part("PL", "1/4x4", quanPer: 1, length: TwoFeet, each: 10m);
        var angle = Part("L", "2x2", quanPer: 2, length: FiveFeet, each: 25m);
        await Recalculate(plate, moreplate, angle);
        // Worked: 3 x 10 + 1 x 10 + 2 x 25 = 90, each part costing its each price times quanPer.
        Assert.Equal(90m, _bid.grandtotal);

        // Picks parts by type and size the way a reprice of one material row would, so the angle
        // keeps its each price of 25.
        foreach (var p in new[] { plate, moreplate, angle }.Where(p => (p.type, p.size) == ("PL", "1/4x4")))
            p.Reprice(4m, costdesig.FT);
        await Recalculate(plate, moreplate, angle);

        Assert.Equal((60m, 8m, 50m), (plate.totalcost, moreplate.totalcost, angle.totalcost));   // 3 x 5 ft, 1 x 2 ft at 4.00
        // 60 + 8 + 50 = 118.
        Assert.Equal(118m, _bid.grandtotal);
    }

    [Fact]
    public async Task Nested_parts_are_cut_from_stock_lengths_and_costed_at_the_stock_price()
    {
        var plate = Part("PL", "1/4x4", quanPer: 4, length: FiveFeet, each: 10m);
        await Recalculate(plate);
        // The nest is active and sits under the same group as the plate it nests.
        var nest = New(new bidNest { bidId = _bid.Id, parentId = _group.Id, IsActive = true });
        nest.AddPart(NestingItem.Create(plate));
        var stock = new[] { new NestingItem(TwentyFeet, 2) { type = "PL", size = "1/4x4" } };
        var cache = EmptyCatalog.Create();

        // The zero third argument adds nothing between parts, so the four 1920 lengths fill the
        // 7680 bar with nothing left.
        await nest.PostResults(new[] { OptimizingEngine.SimpleNest(nest.Parts, stock, 0, true, true) }, true, cache);
        nest.PostStock(stock);
        // The price for this key and stock length is read only after PostStock has run.
        var price = nest.GetPrice(plate.key, TwentyFeet);
        (price.costdesig, price.costper) = (costdesig.FT, 3m);
        // Reprice has to run before Recalculate for the 3.00 per foot to reach the plate's
        // calculation.
        await nest.Reprice(cache);
        await Recalculate(plate, nest);

        var bar = Assert.Single(nest.Results);                        // 4 x 5 ft fill one 20 ft bar
        Assert.Equal(TwentyFeet, bar.length);
        Assert.True(nest.FullyNested(plate));
        Assert.Empty(nest.UnNestedParts);
        Assert.Equal(60m, nest.NestedParts(plate).Sum(p => p.totalcost));   // 4 x 5 ft at 3.00
        // The nested cost is split between the Fob and Install calculations, so their sum is
        // compared with the nest's 60.
        Assert.Equal(60m, plate.Calculation.Fob.NestedMaterial + plate.Calculation.Install.NestedMaterial);
    }
}
