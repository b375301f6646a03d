/*
 * Checks the request and reply handling of ShipperService, ImportChangeOrderService,
 * StreetService, JobExtraService and TimeTicketService over the same RecordingApi and FakeTokens
 * setup as the job tests. Each test sets Answer and calls the service, then reads back the URL and
 * JSON body that were sent. It then asserts how the service filtered, deduplicated or typed the
 * reply, and when it made no request at all. The base URL is swapped in the constructor and
 * restored in Dispose, and the ApiTests collection keeps that static setting from clashing with
 * other classes.
 */
using System.Net;
using System.Text.Json.Nodes;
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Services;

/// <summary>
/// One call of each service written for the jobs that use it, over the recording handler.
/// </summary>
[Collection(ApiTests.Collection)]
public class NamedServicesTests : IDisposable
{
    const string Base = "http://api-under-test.invalid/api/";
    readonly RecordingApi api = new();
    readonly FakeTokens tokens;
    readonly ILocator locator = new ScopedLocator(new ServiceCollection().BuildServiceProvider());

    public NamedServicesTests()
    {
        BaseHttpService2.SetBaseURL(Base);
        tokens = new FakeTokens(api);
    }

    public void Dispose() => BaseHttpService2.SetBaseURL(Cards.Services.ApiBaseUrl.Production);

    static JsonNode Body(Request r) => JsonNode.Parse(r.Body!)!;

    [Fact]
    public async Task Shipper_items_are_found_by_shipper_number()
    {
        // The answer includes a poitem row that the service has to drop.
        api.Answer = _ => RecordingApi.Json("""[{"id":"shipperitem~1","docType":"shipperitem","number":120,"mark":"B1"},{"id":"poitem~2","docType":"poitem"}]""");
        var shippers = new ShipperService(tokens, locator, new FunctionsService(tokens, locator), new SearchService(tokens, locator));

        var items = await shippers.LoadShipperItems(120);

        Assert.Equal("B1", Assert.Single(items).mark);
        var sent = Assert.Single(api.Requests);
        Assert.Equal(Base + "FindShipperItems", sent.Url);
        // The shipper number is passed as an int but sent in the body as the string 120.
        Assert.Equal("120", (string?)Body(sent)["Number"]);
    }

    [Fact]
    public async Task Shipper_search_pages_on_with_the_servers_token_and_keeps_one_row_per_id()
    {
        // The first page repeats shipper~1 and includes a job row; the second page has a null
        // token and no more results.
        var pages = new Queue<string>([
            """{"Items":[{"id":"shipper~1","docType":"shipper","number":7},{"id":"shipper~1","docType":"shipper","number":7},{"id":"job~3","docType":"job"}],"HasMoreResults":true,"ContinuationToken":"t1"}""",
            """{"Items":[{"id":"shipper~2","docType":"shipper","number":8}],"HasMoreResults":false,"ContinuationToken":null}"""]);
        api.Answer = _ => RecordingApi.Json(pages.Dequeue());
        var shippers = new ShipperService(tokens, locator, new FunctionsService(tokens, locator), new SearchService(tokens, locator));
        var search = shippers.PagedSearchQuery("21-300");

        // The duplicate id is collapsed to one row and the job row is dropped.
        Assert.Equal(new[] { "shipper~1" }, (await search.ExecuteNext()).Select(s => s.Id));
        Assert.Equal(new[] { "shipper~2" }, (await search.ExecuteNext()).Select(s => s.Id));
        // No request is made for the third call, which is why the count below is 2.
        Assert.Empty(await search.ExecuteNext());

        Assert.Equal(2, api.Requests.Count);
        Assert.All(api.Requests, r => Assert.Equal(Base + "HomeSearch", r.Url));
        // The search posts to HomeSearch with the text and a Types list limited to shipper.
        Assert.Equal(("21-300", "shipper"), ((string?)Body(api.Requests[0])["SearchText"], (string?)Body(api.Requests[0])["Types"]![0]));
        Assert.Equal("t1", (string?)Body(api.Requests[1])["ContinuationToken"]);
    }

    [Fact]
    public async Task Contract_pdf_comes_back_as_the_jobs_change_order()
    {
        api.Answer = _ => RecordingApi.Json("""{"id":"jobChangeOrder~9","docType":"jobChangeOrder","jobId":"job~1"}""");
        var import = new ImportChangeOrderService(tokens, locator);

        // The bytes go as the raw request body, and the space in the file name is escaped as %20
        // in the query string.
        var co = await import.ExtractFromContractPdf("job~1", [37, 80, 68, 70], "contract 7.pdf");

        Assert.Equal(("jobChangeOrder~9", "job~1"), (co!.Id, co.jobId));
        var sent = Assert.Single(api.Requests);
        Assert.Equal(Base + "ExtractJobChangeOrderFromContract?jobId=job~1&fileName=contract%207.pdf", sent.Url);
        Assert.Equal("%PDF", sent.Body);

        // Another document type, or nothing to read, gives no change order.
        api.Answer = _ => RecordingApi.Json("""{"id":"jobBilling~9","docType":"jobBilling"}""");
        // A reply of another document type gives null; an empty byte array gives null without a
        // request, so the count stays at 2.
        Assert.Null(await import.ExtractFromContractPdf("job~1", [1]));
        Assert.Null(await import.ExtractFromContractPdf("job~1", []));
        Assert.Equal(2, api.Requests.Count);
    }

    [Fact]
    public async Task Street_address_is_verified_or_left_to_the_caller()
    {
        api.Answer = _ => RecordingApi.Json("""{"address1":"200 N Spring St","city":"Los Angeles","state":"CA","zip":"90012"}""");
        var streets = new StreetService(tokens, locator);

        // The address is posted as JSON with lowercase property names, and the server's version
        // comes back with the zip filled in.
        var verified = await streets.Verify(new address { address1 = "200 N Spring St", city = "Los Angeles" });
        Assert.Equal("90012", verified!.zip);
        Assert.Equal("Los Angeles", (string?)Body(Assert.Single(api.Requests))["city"]);

        // The 404 gives null; an empty address gives null without a request, so the count stays at
        // 2.
        api.Answer = _ => new HttpResponseMessage(HttpStatusCode.NotFound);
        Assert.Null(await streets.Verify(new address { address1 = "nowhere" }));
        Assert.Null(await streets.Verify(new address()));
        Assert.Equal(2, api.Requests.Count);
    }

    [Fact]
    public async Task Prices_and_tickets_are_queried_by_job_and_week()
    {
        api.Answer = _ => RecordingApi.Json("[]");
        var extras = new JobExtraService(tokens, locator);
        // Empty and null ids are removed first, and with none left no request is made.
        Assert.Empty(await extras.LoadJobs(["", null!]));
        Assert.Empty(api.Requests);

        await extras.LoadJobs(["job~1", "job~1", "job~2"]);
        var prices = Body(api.Requests[0]);
        Assert.Equal("jobExtra", (string?)prices["DocType"]);
        // Duplicate ids are sent once each, in their first-seen order.
        Assert.Equal(new[] { "job~1", "job~2" }, prices["PropertiesAndValues"]![0]!["Values"]!.AsArray().Select(v => (string?)v));

        await new TimeTicketService(tokens, locator).TicketsByWeekEnding(20260103);
        var tickets = Body(api.Requests[1]);
        Assert.Equal(nameof(TimeTicket), (string?)tickets["DocType"]);
        // The week ending is sent as a number, not a string.
        Assert.Equal(20260103, (int)tickets["PropertiesAndValues"]![0]!["Value"]!);
    }
}
