using System.Net;
using Cards.Services;
using Dorririo.Api;
using Dorririo.Web;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Web;

[Collection(DorriRio.Tests.Services.ApiTests.Collection)]
public class WebStartTests : IDisposable
{
    // The web start sets the services' API root (a static) to the test API; the next test finds the production one.
    public void Dispose() => BaseHttpService2.SetBaseURL(ApiBaseUrl.Production);

    /// <summary>
    /// The web start against the API replacement, both in process on free local ports: the browser is signed in
    /// by the program's test sign-in, a job saved through the services fills the job manager's list in its shell tab.
    /// </summary>
    [Fact]
    public async Task Job_manager_page_lists_a_job_saved_through_the_services()
    {
        const string secret = "web-start-secret";
        var (api, apiUrl) = await ApiServer.StartLocalAsync(secret, roles: "Administrator");
        await using var _ = api;
        var web = WebStart.Build(["--urls=http://127.0.0.1:0", "--environment=Development", "--DORRIRIO_TEST_AUTH=1",
            "--DORRIRIO_TEST_AUTH_SECRET=" + secret, "--api:baseUrl=" + apiUrl, "--Logging:LogLevel:Default=Warning"]);
        await web.StartAsync();
        await using var __ = web;
        var address = web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var browser = new HttpClient { BaseAddress = new Uri(address) };

        // The first page asked for signs the browser in and sets the current user from the API; no job yet.
        var first = await browser.GetAsync("jobs");
        Assert.Equal(HttpStatusCode.OK, first.StatusCode);
        var empty = await first.Content.ReadAsStringAsync();
        Assert.Contains("sc-jobs-grid", empty);
        Assert.Contains("sc-grid-empty", empty);

        using (var scope = web.Services.CreateScope())
        {
            var jobs = scope.ServiceProvider.GetRequiredService<JobFunctionService>();
            var job = await jobs.GetNewJob();
            job.name = "Riverside Mill Annex";
            job.IsActive = true;
            var (status, _, _) = await jobs.SaveDocument(job);
            Assert.Equal(HttpStatusCode.OK, status);
        }

        // The grid is virtualized, so its rows come once the browser reports its viewport; the page as first
        // rendered shows the job list filled.
        var html = await browser.GetStringAsync("jobs");
        Assert.Contains("sc-jobs-grid", html);
        Assert.DoesNotContain("sc-grid-empty", html);
    }
}
