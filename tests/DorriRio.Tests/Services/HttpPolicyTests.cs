using System.Net;
using System.Net.Sockets;
using Cards.Services;

namespace DorriRio.Tests.Services;

public class HttpPolicyTests
{
    [Fact]
    public async Task Gateway_errors_are_sent_again_twice_with_growing_delays()
    {
        var statuses = new Queue<HttpStatusCode>([HttpStatusCode.BadGateway, HttpStatusCode.GatewayTimeout, HttpStatusCode.OK]);
        var delays = new List<TimeSpan>();
        var res = await HttpGatewayRetry.ExecuteAsync(
            () => Task.FromResult(new HttpResponseMessage(statuses.Dequeue())),
            d => { delays.Add(d); return Task.CompletedTask; });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);
        Assert.Equal(HttpGatewayRetry.Backoff, delays);

        // After three sends the last transient answer is handed back; other errors are not repeated.
        var sends = 0;
        res = await HttpGatewayRetry.ExecuteAsync(
            () => { sends++; return Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)); },
            _ => Task.CompletedTask);
        Assert.Equal((3, HttpStatusCode.ServiceUnavailable), (sends, res.StatusCode));
        sends = 0;
        await HttpGatewayRetry.ExecuteAsync(
            () => { sends++; return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError)); },
            _ => Task.CompletedTask);
        Assert.Equal(1, sends);
    }

    [Fact]
    public void Dropped_connections_count_as_transient_and_unreachable()
    {
        var reset = new HttpRequestException("An error occurred while sending the request.",
            new IOException("Unable to read data from the transport connection: Connection reset by peer."));
        Assert.True(HttpTransientFailurePolicy.IsTransient(reset));
        Assert.False(HttpTransientFailurePolicy.IsTransient(new InvalidOperationException("bug")));
        Assert.True(HttpUserMessage.IsUnreachable(new HttpRequestException("x", new SocketException((int)SocketError.HostNotFound))));
    }

    [Fact]
    public void Functional_test_mode_is_asked_for_by_variable_or_argument()
    {
        Assert.True(FunctionalTestMode.IsRequested("Yes", []));
        Assert.True(FunctionalTestMode.IsRequested(null, ["app.exe", "--FUNCTIONAL-TEST"]));
        Assert.False(FunctionalTestMode.IsRequested("0", ["--functional-test-nav=jobs"]));
    }
}
