/*
 * Builds the services through ServiceModule in a real ServiceProvider, with FakeTokens over
 * RecordingApi and an admin user set on ActiveData. It then follows SetNextShipperNumber through
 * its four requests, in the order fixed by the queue of answers. Those answers are the highest
 * shipper, the counter document, a 412 carrying the server's copy, and the accepted save. Dispose
 * disposes the provider and restores the production base URL.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Services;

/// <summary>
/// Saving through the services as ServiceModule wires them, over the recording handler.
/// </summary>
[Collection(ApiTests.Collection)]
public class SaveFlowTests : IDisposable
{
    const string Base = "http://api-under-test.invalid/api/";
    readonly RecordingApi api = new();
    readonly ServiceProvider provider;

    public SaveFlowTests()
    {
        BaseHttpService2.SetBaseURL(Base);
        var services = new ServiceCollection();
        services.AddSingleton<ILocator, ScopedLocator>();
        services.AddSingleton<ITokenProviderFactory>(new FakeTokens(api));
        services.AddTransient<IFunctionService, FunctionsService>();
        services.LoadModule<ServiceModule>(true);
        provider = services.BuildServiceProvider();
        // The user is set once the provider is built and before any service is resolved in a test.
        provider.GetRequiredService<ActiveData>().SetUser(new user { Id = "user~1", IsActive = true, UserType = UserType.ADMIN });
    }

    public void Dispose()
    {
        provider.Dispose();
        BaseHttpService2.SetBaseURL(Cards.Services.ApiBaseUrl.Production);
    }

    [Fact]
    public async Task Shipper_counter_is_saved_and_a_conflict_is_merged_with_the_servers_copy_and_saved_again()
    {
        // The four answers are dequeued in this order, one per request; a fifth request would find
        // the queue empty.
        var answers = new Queue<(HttpStatusCode, string)>([
            (HttpStatusCode.OK, """[{"id":"shipper~7","docType":"shipper","number":120}]"""),
            (HttpStatusCode.OK, """[{"id":"NextShipperNumber~1","docType":"NextShipperNumber","number":100,"_etag":"e1"}]"""),
            (HttpStatusCode.PreconditionFailed, """{"id":"NextShipperNumber~1","docType":"NextShipperNumber","number":100,"_etag":"e2","note":"theirs"}"""),
            (HttpStatusCode.OK, """{"id":"NextShipperNumber~1","docType":"NextShipperNumber","number":120,"_etag":"e3"}""")]);
        api.Answer = _ =>
        {
            var (code, json) = answers.Dequeue();
            // Every answer is sent as JSON, including the 412, whose body is the server's copy.
            return new HttpResponseMessage(code) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        };

        await provider.GetRequiredService<ShipperService>().SetNextShipperNumber();

        Assert.Equal(
            new[] { "TypeQueryItems", "TypeQueryItems", "SaveDocument", "SaveDocument" },
            api.Requests.Select(r => r.Url[Base.Length..]));
        var first = JsonNode.Parse(api.Requests[2].Body!)!;
        var retry = JsonNode.Parse(api.Requests[3].Body!)!;
        // The first save puts 120, the highest shipper's number, on the counter with etag e1 from
        // the loaded copy.
        Assert.Equal((120, "e1"), ((int)first["number"]!, (string?)first["_etag"]));
        // The retry carries the local change on the server's copy: its etag and its other fields.
        Assert.Equal((120, "e2", "theirs"), ((int)retry["number"]!, (string?)retry["_etag"], (string?)retry["note"]));
    }
}
