/*
 * Builds the data sources of the Summary report for a bid with a Fob material of 100 and two
 * prices, one active and one not, then checks what reaches the "Bid" and "Prices" sources. With
 * the arguments given, only the nonzero summary lines remain, each price carries HideEmpty, and no
 * "Company" source appears.
 */
using Calteto.Repository;
using Cards.Documents;
using DorriRio.Bids;
using DorriRio.Tests.Repository;
using Dorririo.UI.Services;

namespace DorriRio.Tests.Bids;

/// <summary>The data the stored "Summary" layout prints, from 008's BidReportBuilder (the web's and the desktop editor's).</summary>
public class BidSummaryReportTests
{
    [Fact]
    public void The_summary_prints_the_bid_with_its_active_prices_and_hides_zero_lines_when_asked()
    {
        var loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService());
        var b = new bid { number = "B-1", name = "Rails" };
        b.SetNewId();
        b.Calculation = new BidCalculation();
        b.Calculation.Fob.Material = 100m;
        bidPrice Price(string name, bool active)
        {
            var p = new bidPrice { bidId = b.Id, Name = name, IsActive = active };
            p.SetNewId();
            return p;
        }
        loc.Repository().StoreItems(new TDocument[] { b, Price("Base", true), Price("Old", false) });

        // The sources are keyed by their Source name so each can be read by name below; the true
        // argument is the request to hide zero lines that the test name refers to.
        var sources = BidReportBuilder.GetDataSources(BidReportKind.Summary, b, loc, true, null).ToDictionary(s => s.Source, s => s.Data);

        var summary = Assert.IsType<BidSummaryData>(sources["Bid"]);
        Assert.Equal("Material", Assert.Single(summary.Lines).Name);      // the zero lines are left out
        // Only the active "Base" price comes through, because "Old" is inactive.
        var price = Assert.Single(Assert.IsAssignableFrom<IEnumerable<BidPriceData>>(sources["Prices"]));
        Assert.True(price.HideEmpty);
        Assert.False(sources.ContainsKey("Company"));
    }
}
