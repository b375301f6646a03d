/*
 * Drives JobFunctionService, ShipperService, JobBillingService and TaxRateService against a
 * RecordingApi that answers each request from a swappable Answer delegate and keeps every request
 * it saw. FakeTokens is built over that handler, so each service's HTTP calls land in
 * api.Requests, where the tests read back the method, URL and JSON body. The constructor points
 * the static base URL of BaseHttpService2 at Base and Dispose points it back at production.
 * Because that setting is shared by every class, the class joins the ApiTests collection, whose
 * tests xUnit runs one at a time.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Kiota.Abstractions;

namespace DorriRio.Tests.Services;

/// <summary>
/// The job services as the program builds them, over a handler that records each request and
/// answers it; no network.
/// </summary>
[Collection(ApiTests.Collection)]
public class JobServicesTests : IDisposable
{
    /// <summary>
    /// Every expected URL is Base plus an endpoint name, which checks that the services append
    /// their routes to whatever SetBaseURL set; the .invalid domain never resolves.
    /// </summary>
    const string Base = "http://api-under-test.invalid/api/";
    /// <summary>
    /// xUnit builds a new instance for each fact, so Requests starts empty in every test and Answer
    /// holds nothing until the test assigns it.
    /// </summary>
    readonly RecordingApi api = new();
    readonly FakeTokens tokens;
    /// <summary>
    /// The locator wraps a provider with no registrations; the services in this class are
    /// constructed directly and not resolved from it.
    /// </summary>
    readonly ILocator locator = new ScopedLocator(new ServiceCollection().BuildServiceProvider());

    public JobServicesTests()
    {
        // Set before the tokens and services are created, so every request a test makes goes to
        // Base.
        BaseHttpService2.SetBaseURL(Base);
        tokens = new FakeTokens(api);
        // Registers Cards.Documents with GenericsService as the namespace for document types; the
        // typed rows asserted below, such as jobBilling, come from the docType values in the
        // answers.
        GenericsService.RegisterDocumentNamespace("Cards.Documents", "Cards.Documents");
    }

    /// <summary>
    /// Restores production so classes that run later don't inherit Base.
    /// </summary>
    public void Dispose() => BaseHttpService2.SetBaseURL(ApiBaseUrl.Production);

    /// <summary>
    /// The null-forgiving operators mean a request without a body fails with an exception rather
    /// than an assertion.
    /// </summary>
    static JsonNode Body(Request r) => JsonNode.Parse(r.Body!)!;
    static HttpResponseMessage Json(string json) => RecordingApi.Json(json);

    /// <summary>
    /// Flattens the PropertiesAndValues array of a query body into name, operation code and value,
    /// so a filter can be compared as one tuple; the operation is read as an int because the body
    /// carries it as a number.
    /// </summary>
    static IEnumerable<(string? Name, int Op, string? Value)> Filters(Request r) =>
        Body(r)["PropertiesAndValues"]!.AsArray().Select(f =>
            ((string?)f!["PropertyName"], (int)f["OperationType"]!, f["Value"]?.ToString()));

    [Fact]
    public async Task Job_id_is_looked_up_by_number_with_a_typed_query()
    {
        api.Answer = _ => Json("""[{"id":"job~1","docType":"job","number":"21-300"}]""");
        var jobs = new JobFunctionService(tokens, locator);

        // JobId returns the id of the matching row.
        Assert.Equal("job~1", await jobs.JobId("21-300"));

        var sent = Assert.Single(api.Requests);
        // The lookup posts to TypeQueryItems with DocType job, Take 1 and a single Equals filter
        // on number, so at most one row is asked for.
        Assert.Equal((HttpMethod.Post, Base + "TypeQueryItems"), (sent.Method, sent.Url));
        Assert.Equal("job", (string?)Body(sent)["DocType"]);
        Assert.Equal(1, (int)Body(sent)["Take"]!);
        Assert.Equal(("number", (int)OperationType.Equals, "21-300"), Filters(sent).Single());

        // With an empty answer both lookups return null. The total of 2 requests counts the first
        // lookup and 99-999; the empty number returns null without a request.
        api.Answer = _ => Json("[]");
        Assert.Null(await jobs.JobId("99-999"));
        Assert.Null(await jobs.JobId(""));
        Assert.Equal(2, api.Requests.Count);
    }

    [Fact]
    public async Task Job_billing_loads_the_job_tree_by_id_or_job_id_and_types_each_row()
    {
        // The answer mixes the job, two children and a row whose docType names no class.
        api.Answer = _ => Json("""
            [{"id":"job~1","docType":"job","number":"21-300"},
             {"id":"jobBilling~2","docType":"jobBilling","jobId":"job~1","Amount":100.5},
             {"id":"jobChangeOrder~3","docType":"jobChangeOrder","jobId":"job~1"},
             {"id":"unknownThing~4","docType":"unknownThing","jobId":"job~1"}]
            """);
        var jobs = new JobFunctionService(tokens, locator);

        var rows = (await jobs.LoadJobBilling("job~1")).ToList();

        // Rows keep the answer's order and come back as their own classes; the unknownThing row is
        // left out.
        Assert.Equal(new[] { typeof(job), typeof(jobBilling), typeof(jobChangeOrder) }, rows.Select(r => r.GetType()));
        // The capitalized Amount key is read into the decimal property as 100.5m.
        Assert.Equal(100.5m, rows.OfType<jobBilling>().Single().Amount);
        var sent = Assert.Single(api.Requests);
        Assert.Equal(Base + "QueryItems", sent.Url);
        // The filter reads (Equals Or Equals) followed by an ArrayContains, so a single request
        // fetches both the job and its children.
        Assert.Equal(
            new[] { (int)OperationType.OpenParenthesis, (int)OperationType.Equals, (int)OperationType.Or, (int)OperationType.Equals, (int)OperationType.CloseParenthesis, (int)OperationType.ArrayContains },
            Filters(sent).Select(f => f.Op));
        // The sixth filter holds the list of document types. It includes jobSubmittal, which the
        // answer never contained, so the list is not built from the rows that came back.
        var types = Body(sent)["PropertiesAndValues"]![5]!["Values"]!.AsArray().Select(v => (string?)v).ToList();
        Assert.Contains("jobBilling", types);
        Assert.Contains("jobSubmittal", types);

        // A failed load reads as an empty job, unless the caller asks for the strict load.
        api.Answer = _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
        Assert.Empty(await jobs.LoadJobBilling("job~1"));
        await Assert.ThrowsAsync<HttpRequestException>(() => jobs.LoadJobBillingStrict("job~1"));
    }

    [Fact]
    public async Task Job_search_posts_its_parameters_and_retries_a_busy_gateway()
    {
        // The first answer is a 502 and the second is the real list; a third request would find
        // the queue empty.
        var answers = new Queue<HttpResponseMessage>([new(HttpStatusCode.BadGateway), Json("""[{"id":"job~1","docType":"job","number":"21-300"},{"id":"bid~2","docType":"bid"}]""")]);
        api.Answer = _ => answers.Dequeue();
        // The retry delay is replaced with a completed task, so the retry runs without waiting.
        var jobs = new JobFunctionService(tokens, locator) { GatewayRetryDelay = _ => Task.CompletedTask };

        var found = await jobs.FindJobs(new JobQueryParameters { Number = "21-3", Active = true });

        // The bid row is dropped, leaving only the job.
        Assert.Equal("21-300", Assert.Single(found).number);
        Assert.All(api.Requests, r => Assert.Equal(Base + "FindJobs", r.Url));
        Assert.Equal(2, api.Requests.Count);
        // The retried request carries the same parameters in its JSON body as the first one.
        Assert.Equal("21-3", (string?)Body(api.Requests[1])["Number"]);
        Assert.True((bool)Body(api.Requests[1])["Active"]!);
    }

    [Fact]
    public async Task New_job_comes_numbered_from_the_server_and_delete_counts_only_a_200()
    {
        var jobs = new JobFunctionService(tokens, locator);
        // GET NewJob returns the job with its id and number already assigned by the server.
        api.Answer = _ => Json("""{"id":"job~5","docType":"job","number":"26-001"}""");
        var created = await jobs.GetNewJob();
        Assert.Equal(("job~5", "26-001"), (created.Id, created.number));
        Assert.Equal((HttpMethod.Get, Base + "NewJob"), (api.Requests[0].Method, api.Requests[0].Url));

        // DeleteJob posts to DeleteJob/{id} and counts only a 200 as success; the 404 below gives
        // false.
        api.Answer = _ => new HttpResponseMessage(HttpStatusCode.OK);
        Assert.True(await jobs.DeleteJob(created));
        Assert.Equal((HttpMethod.Post, Base + "DeleteJob/job~5"), (api.Requests[1].Method, api.Requests[1].Url));
        api.Answer = _ => new HttpResponseMessage(HttpStatusCode.NotFound);
        Assert.False(await jobs.DeleteJob(created));
        // A job with no Id returns false without a request, which is why the count stays at 3:
        // NewJob, the 200 delete and the 404 delete.
        Assert.False(await jobs.DeleteJob(new job()));
        Assert.Equal(3, api.Requests.Count);
    }

    [Fact]
    public async Task Shipper_list_pages_through_a_typed_query_newest_first()
    {
        // The first page says more results follow and names token p2; the second says none follow.
        var pages = new Queue<string>([
            """{"Items":[{"id":"shipper~9","docType":"shipper","number":9}],"HasMoreResults":true,"ContinuationToken":"p2"}""",
            """{"Items":[{"id":"shipper~8","docType":"shipper","number":8}],"HasMoreResults":false}"""]);
        api.Answer = _ => Json(pages.Dequeue());
        var shippers = new ShipperService(tokens, locator, new FunctionsService(tokens, locator), new SearchService(tokens, locator));
        var list = shippers.PagedQuery();

        // Each ExecuteNext returns one page. The third call returns empty without a request
        // because the last page reported HasMoreResults false.
        Assert.Equal(9, Assert.Single(await list.ExecuteNext()).number);
        Assert.Equal(8, Assert.Single(await list.ExecuteNext()).number);
        Assert.Empty(await list.ExecuteNext());

        Assert.Equal(2, api.Requests.Count);
        var first = Body(api.Requests[0]);
        // ReturnAllResults false leaves the paging to the server; OrderBy sends property number
        // with sort code 1.
        Assert.Equal(("shipper", false), ((string?)first["DocType"], (bool)first["ReturnAllResults"]!));
        Assert.Equal(("number", 1), ((string?)first["OrderBy"]![0]!["property"], (int)first["OrderBy"]![0]!["sort"]!));
        // The second request carries the token from the first page.
        Assert.Equal("p2", (string?)Body(api.Requests[1])["ContinuationToken"]);
    }

    [Fact]
    public async Task Billing_search_filters_by_job_payment_and_billing_dates()
    {
        api.Answer = _ => Json("""[{"id":"jobBilling~2","docType":"jobBilling","jobNumber":"21-300","Balance":10}]""");
        var billings = new JobBillingService(tokens, locator);

        // The range is January 1 through January 31, typed RANGE.
        var found = await billings.LoadSearch("21-300", false, new DateRange { Start = new DateTime(2026, 1, 1), End = new DateTime(2026, 1, 31), Type = DateRangeType.RANGE });

        Assert.Single(found);
        var filters = Filters(Assert.Single(api.Requests)).ToList();
        // Filters come in a fixed order: a Contains on jobNumber, then a Balance NotEquals 0 added
        // because the flag is false, then the two date bounds.
        Assert.Equal(("jobNumber", (int)OperationType.Contains), (filters[0].Name, filters[0].Op));
        Assert.Equal(("Balance", (int)OperationType.NotEquals, "0"), filters[1]);
        Assert.Equal(
            new[] { ("DateBilled", (int)OperationType.GreaterThanOrEqual), ("DateBilled", (int)OperationType.LessThan) },
            filters.Skip(2).Select(f => (f.Name, f.Op)));
        // The upper bound is the day after End, February 1, used with LessThan, so all of January
        // 31 falls inside the range.
        Assert.Equal(new DateTime(2026, 2, 1), DateTime.Parse(filters[3].Value!));
    }

    [Fact]
    public async Task Sales_tax_is_asked_only_for_an_address_with_city_and_zip()
    {
        api.Answer = _ => Json("""{"rate":{"county":"Los Angeles","city":"Pasadena","rate":0.1025}}""");
        var tax = new TaxRateService(tokens, locator);

        // With no zip, TaxRates returns null before calling the API.
        Assert.Null(await tax.TaxRates(new address { city = "Pasadena" }));
        Assert.Empty(api.Requests);

        var rate = await tax.TaxRates(new address { city = "Pasadena", zip = "91101" });
        // County, city and rate are nested under rate in the reply and map to County, City and
        // Rate.
        Assert.Equal(("Los Angeles", "Pasadena", 0.1025m), (rate!.County, rate.City, rate.Rate));
        Assert.Equal(Base + "SalesTax", Assert.Single(api.Requests).Url);
    }
}
