/*
 * Checks the bid summary lines: Profit is a percentage of the subtotal, SalesTax is a percentage
 * of only the taxable lines, and Total adds them up. Each line reads the other lines through the
 * repository the locator gives, so all lines are stored before any is calculated.
 */
using Calteto.Repository;
using Cards.Documents;
using DorriRio.Tests.Repository;

namespace DorriRio.Tests.Bids;

public class BidSummaryLineTests
{
    [Fact]
    public void Profit_is_charged_on_the_subtotal_tax_on_the_taxable_lines_and_the_total_adds_them_up()
    {
        var loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService());
        var b = new bid();
        b.SetNewId();
        bidItem Line(BidItemType type, double cost = 0, double percentage = 0)
        {
            var line = new bidItem { bidId = b.Id, IsSummary = true, ItemType = type, CostPer = cost, Percentage = percentage };
            line.SetNewId();
            return line;
        }
        var material = Line(BidItemType.Material);
        // Material gets its Cost set directly rather than a CostPer, and it is left out of the
        // calculation loop below.
        material.Cost = 1000;                                    // the steel, not taxable unless flagged
        var item = Line(BidItemType.Item, cost: 200);            // an Item line is taxable
        var profit = Line(BidItemType.Profit, percentage: 0.10);
        var tax = Line(BidItemType.SalesTax, percentage: 0.08);
        var total = Line(BidItemType.Total);
        loc.Repository().StoreItems(new TDocument[] { b, material, item, profit, tax, total });

        // The order matters because each later line reads the costs of the earlier ones: item,
        // then profit on the subtotal, then tax, then the total.
        foreach (var line in new[] { item, profit, tax, total })
            line.Calculate(loc);

        Assert.Equal(200, item.Cost);
        Assert.Equal(120, profit.Cost, 6);                        // 10% of 1000 + 200
        Assert.Equal(16, tax.Cost, 6);                            // 8% of the Item line only
        // 1000 + 200 + 120 + 16 = 1336.
        Assert.Equal(1336, total.Cost, 6);
    }
}
