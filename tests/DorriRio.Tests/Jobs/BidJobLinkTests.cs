using Calteto.Repository;
using Cards.Documents;

namespace DorriRio.Tests.Jobs;

/// <summary>
/// The links Job Manager and Job Info put on a bid when it is made for a job and then taken in as
/// one of the job's extras, and the test Job Info's bid list uses to find a job's bids.
/// </summary>
public class BidJobLinkTests
{
    [Fact]
    public void A_bid_made_for_a_job_and_taken_in_as_its_extra_keeps_one_link_naming_the_price()
    {
        var b = new bid { number = "B-100" };
        b.SetNewId();

        BidJobLink.LinkBidToJob(b, "job~1", "26-014");
        BidJobLink.TieBidToJobPrice(b, "job~1", "26-014", "jobExtra~7", "CO-2");

        var link = Assert.Single(b.jobLinks);
        Assert.Equal(("job~1", "26-014", "jobExtra~7", "CO-2"), (link.jobId, link.jobNumber, link.jobPriceId, link.jobPriceNumber));
        Assert.True(BidJobLink.IsListedOnJob(b, "26-014", "job~1", ""));
        Assert.False(BidJobLink.IsListedOnJob(b, "26-015", "job~2", ""));
    }

    [Fact]
    public void A_bid_is_listed_on_a_job_by_its_own_job_number_when_it_carries_a_prefix()
    {
        var b = new bid { jobNumber = "JP26-014" };

        Assert.True(BidJobLink.IsListedOnJob(b, "26-014", "job~1", ""));
        Assert.False(BidJobLink.IsListedOnJob(b, "26-140", "job~1", ""));
    }
}
