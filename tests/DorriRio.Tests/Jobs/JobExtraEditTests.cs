using System.Reflection;
using Cards.Documents;
using Dorririo.UI.Jobs;

namespace DorriRio.Tests.Jobs;

/// <summary>The job extra editor's session (008): a bid change and the price types it stages.</summary>
public class JobExtraEditTests
{
    /// <summary>The extras screen, of which the session only asks a bid's prices.</summary>
    public class Screen : DispatchProxy
    {
        public IReadOnlyList<bidPrice> Bid { get; set; } = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == nameof(IJobExtrasScreen.PreviewBidPricesAsync)
                ? Task.FromResult(Bid)
                : throw new NotSupportedException(method.Name);
    }

    [Fact]
    public async Task A_bid_change_keeps_the_accepted_rows_and_stages_the_price_types_of_the_new_ones()
    {
        var extra = new jobExtra { BidNo = "B-1" };
        extra.Prices.Add(new jobExtraPrice { bidPriceId = "p1", Name = "Base", price = 1000m, PriceType = ExtraPriceType.ACCEPTED });
        extra.Prices.Add(new jobExtraPrice { bidPriceId = "p2", Name = "Alternate", price = 300m, PriceType = ExtraPriceType.NOTACCEPTED });
        var screen = DispatchProxy.Create<IJobExtrasScreen, Screen>();
        ((Screen)(object)screen).Bid = [new bidPrice { Id = "n1", Name = "Stairs", price = 500m }];
        var session = JobExtraEditSession.Open(extra, screen);

        // The accepted row stays; the new bid's price comes in not accepted, so it counts for nothing yet.
        Assert.True(await session.ChangeBidNoAsync("B-2"));
        Assert.Equal(["p1", "n1"], session.Rows.Select(r => r.bidPriceId));
        Assert.Equal(ExtraPriceType.NOTACCEPTED, session.Rows[1].PriceType);
        Assert.Equal(1000m, session.ShownPrice);
        Assert.True(session.ShownAccepted);

        // A credit counts as accepted and takes its amount off; with no accepted row left the extra is not accepted.
        session.SetPriceType(session.Rows[1], ExtraPriceType.CREDIT);
        Assert.Equal(500m, session.ShownPrice);
        session.SetPriceType(session.Rows[0], ExtraPriceType.NOTACCEPTED);
        Assert.Equal(-500m, session.ShownPrice);
        Assert.True(session.ShownAccepted);
        session.SetPriceType(session.Rows[1], ExtraPriceType.NOTACCEPTED);
        Assert.False(session.ShownAccepted);
        // The edits are staged: the extra's own rows are as they were.
        Assert.Equal(ExtraPriceType.ACCEPTED, extra.Prices[0].PriceType);
    }
}
