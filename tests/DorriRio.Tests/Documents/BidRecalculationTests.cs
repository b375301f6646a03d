/*
 * Tests BidRecalculation.PrepareAsync over a small bid tree built in memory: prices under the bid,
 * groups under prices or other groups, parts under groups, and links that name another item. The
 * tree is joined only through parentId, so each parent gets its id before its children are made.
 * The catalogue is EmptyCatalog, so parts are priced at the cost typed on them. The asserts then
 * trace quantities and totals up the tree.
 */
using System.Reflection;
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Repository;

namespace DorriRio.Tests.Documents;

// Test double of the material catalogue: an empty catalogue, so parts keep the costs typed on them.
public class EmptyCatalog : DispatchProxy
{
    /// <summary>
    /// DispatchProxy routes every call on the returned IMTypeMSizeCache to Invoke below.
    /// </summary>
    public static IMTypeMSizeCache Create() => Create<IMTypeMSizeCache, EmptyCatalog>();

    /// <summary>
    /// Answers by method name. The loading and size methods complete at once, FindMSize finds
    /// nothing and the aliases are empty. Any other member throws NotSupportedException, so a
    /// recalculation that calls one fails the test.
    /// </summary>
    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "Loading" or "ValidateSize" or "SetMSize" => Task.CompletedTask,
        "FindMSize" => Task.FromResult<msize?>(null),
        "GetMTypeAliases" => Task.FromResult<IEnumerable<string>>([]),
        _ => throw new NotSupportedException(method.Name),
    };
}

public class BidRecalculationTests
{
    readonly ILocator _loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService());
    readonly bid _bid = New(new bid());

    static T New<T>(T doc) where T : TDocument
    {
        doc.SetNewId();
        return doc;
    }

    bidPrice Price(bool inBase = true, bidPriceType? type = null) =>
        New(new bidPrice { bidId = _bid.Id, parentId = _bid.Id, IncludeInBase = inBase, PriceType = type });

    bidGroup Group(ICalculation parent, int quan) => New(new bidGroup { bidId = _bid.Id, parentId = parent.Id, quan = quan });

    /// <summary>
    /// EA prices the part per each, so its total cost is its rolled-up quantity times costper.
    /// </summary>
    bidPart Part(ICalculation parent, int quanPer, decimal each) =>
        New(new bidPart { bidId = _bid.Id, parentId = parent.Id, quanPer = quanPer, costdesig = costdesig.EA, costper = each });

    /// <summary>
    /// The bid itself is put first in the list, ahead of the items under it.
    /// </summary>
    Task<BidRecalculationOutcome> Recalculate(params TDocument[] items) =>
        BidRecalculation.PrepareAsync(items.Prepend(_bid).ToList(), _bid, EmptyCatalog.Create(), _loc);

    [Fact]
    public async Task Recalculating_a_bid_prices_its_parts_and_rolls_the_totals_up_through_groups_and_prices()
    {
        var price = Price();
        var group = Group(price, quan: 3);
        var part = Part(group, quanPer: 2, each: 50m);

        var outcome = await Recalculate(price, group, part);

        Assert.True(outcome.Succeeded);
        // Quantity multiplies down the tree: quanPer 2 times the group's quan 3 gives 6, and 6 ×
        // 50 gives 300.
        Assert.Equal(6, part.quan);               // 2 per group, 3 groups
        Assert.Equal(300m, part.totalcost);
        Assert.Equal((300m, 300m, 300m), (group.grandtotal, price.grandtotal, _bid.grandtotal));
        // Nothing was priced before, so the outcome reports a move from 0 to 300.
        Assert.Equal((0m, 300m), (outcome.TotalBefore, outcome.TotalAfter));
        Assert.Contains(part, outcome.Changed);
    }

    [Fact]
    public async Task Siblings_add_up_and_nested_group_quantities_multiply()
    {
        var price = Price();
        var outer = Group(price, quan: 2);
        var inner = Group(outer, quan: 5);
        var bolts = Part(inner, quanPer: 4, each: 1.50m);
        var plate = Part(outer, quanPer: 1, each: 100m);

        await Recalculate(price, outer, inner, bolts, plate);

        // Trace: bolts 4 × 5 × 2 = 40 at 1.50 cost 60. The plate is 1 × 2 = 2 at 100, giving 200,
        // so the bid totals 260.
        Assert.Equal(40, bolts.quan);             // 4 x 5 x 2
        Assert.Equal(60m, bolts.totalcost);
        Assert.Equal(260m, _bid.grandtotal);      // 60 + 2 x 100
    }

    [Fact]
    public async Task A_price_left_out_of_the_base_is_priced_but_not_added_to_the_bid()
    {
        var basePrice = Price();
        var alternate = Price(inBase: false);
        var baseGroup = Group(basePrice, 1);
        var alternateGroup = Group(alternate, 1);

        // Each price has one group with one part: 100 under the base price and 40 under the
        // alternate.
        await Recalculate(basePrice, alternate, baseGroup, alternateGroup, Part(baseGroup, 1, 100m), Part(alternateGroup, 1, 40m));

        Assert.Equal(40m, alternate.grandtotal);
        Assert.Equal(100m, _bid.grandtotal);
    }

    [Fact]
    public async Task A_link_adds_the_linked_total_times_its_multiplier()
    {
        var price = Price();
        var group = Group(price, 1);
        var link = New(new bidItemLink { bidId = _bid.Id, parentId = price.Id, linkId = group.Id, multiplier = 2m });

        // The group's 100 is counted once under the price directly and twice more through the
        // link's multiplier.
        await Recalculate(price, group, link, Part(group, 1, 100m));

        Assert.Equal(300m, _bid.grandtotal);      // 100 + 2 x 100
    }

    [Fact]
    public async Task A_manual_price_is_shown_instead_of_the_computed_one()
    {
        var price = Price();
        var group = Group(price, 1);

        await Recalculate(price, group, Part(group, 1, 100m));
        // The manual price is set after recalculation, so the computed price keeps 100 while
        // DisplayPrice shows 90.
        price.manualPrice = 90m;

        Assert.Equal((100m, 90m), (price.price, price.DisplayPrice));
    }

    [Fact]
    public void Combining_two_summaries_keeps_their_adjustments_in_the_total()
    {
        // The & operator merges two summaries, and the merged Total is 5 + 7.
        var combined = new RecalcSummary { Adjustment = 5m } & new RecalcSummary { Adjustment = 7m };

        Assert.Equal(12m, combined.Total);
    }

    [Fact]
    public void A_nest_totals_the_price_of_every_stock_it_uses()
    {
        var nest = new bidNest();
        foreach (var cost in new[] { 100m, 50m })
        {
            var stock = new NestedStock(240, 1);
            stock.SetTotalCost(cost);
            nest.Results.Add(stock);
        }

        // Stock costs 100 and 50 add up to a subtotal of 150.
        Assert.Equal(150m, nest.Recalculate().SubTotal);
    }
}
