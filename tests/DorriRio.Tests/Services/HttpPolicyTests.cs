/*
 * Covers the HTTP helpers. HttpGatewayRetry repeats a send on gateway answers, and the transient
 * and unreachable checks classify exceptions. FunctionalTestMode reads its switch from a variable
 * or an argument. SaveClientMessages and HttpUserMessage turn failures into user text, and
 * ServerBusyNotice turns a gateway timeout into a status notice instead of an exception.
 */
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
        // Two gateway errors and then OK give three sends and two waits, and the recorded waits
        // must equal the Backoff sequence. The delay function is passed in, so the test records
        // each wait instead of sleeping.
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
        // ServiceUnavailable every time gives three sends, and the third response is returned
        // rather than thrown.
        Assert.Equal((3, HttpStatusCode.ServiceUnavailable), (sends, res.StatusCode));
        sends = 0;
        await HttpGatewayRetry.ExecuteAsync(
            () => { sends++; return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError)); },
            _ => Task.CompletedTask);
        // InternalServerError is not a gateway answer, so it is sent only once.
        Assert.Equal(1, sends);
    }

    [Fact]
    public void Dropped_connections_count_as_transient_and_unreachable()
    {
        // A connection reset, carried as an IOException inside the request exception, counts as
        // transient.
        var reset = new HttpRequestException("An error occurred while sending the request.",
            new IOException("Unable to read data from the transport connection: Connection reset by peer."));
        Assert.True(HttpTransientFailurePolicy.IsTransient(reset));
        Assert.False(HttpTransientFailurePolicy.IsTransient(new InvalidOperationException("bug")));
        // A HostNotFound socket error inside the request exception means the server is
        // unreachable.
        Assert.True(HttpUserMessage.IsUnreachable(new HttpRequestException("x", new SocketException((int)SocketError.HostNotFound))));
    }

    [Fact]
    public void Functional_test_mode_is_asked_for_by_variable_or_argument()
    {
        // Yes in the variable counts, and the argument matches regardless of case. A value of 0,
        // or an argument that only begins with the switch name, does not count.
        Assert.True(FunctionalTestMode.IsRequested("Yes", []));
        Assert.True(FunctionalTestMode.IsRequested(null, ["app.exe", "--FUNCTIONAL-TEST"]));
        Assert.False(FunctionalTestMode.IsRequested("0", ["--functional-test-nav=jobs"]));
    }

    [Fact]
    public void Save_failures_show_a_short_server_reason_or_plain_words()
    {
        // A quoted server reason is unquoted and shown alone. A 161-character body is too long, so
        // the plain fallback with the type prefix is used instead.
        Assert.Equal("Job number is taken", SaveClientMessages.Failure(HttpStatusCode.BadRequest, "\"Job number is taken\"", "job"));
        Assert.Equal("job: Error saving your changes", SaveClientMessages.Failure(HttpStatusCode.BadRequest, new string('x', 161), "job"));
        // The error-report text adds the status code in parentheses and leaves out the body.
        Assert.Equal("job: Error saving your changes (HTTP 500)", SaveClientMessages.RaygunFailure(HttpStatusCode.InternalServerError, "boom", "job"));

        // A 412 keeps the server's own two sentences; a newer document in the body names the type.
        const string exists = "This document already exists. Reload it before saving again.";
        Assert.Equal(exists, SaveClientMessages.Precondition("\"" + exists + "\"", "bid"));
        // A JSON object with an id in the body means a newer copy exists, so the message names the
        // type.
        Assert.Equal("bid was changed before you. Redo your changes", SaveClientMessages.Precondition("{\"id\":\"bid~1\"}", "bid"));

        Assert.Equal("You are not authorized to do that.", HttpUserMessage.ForStatus(HttpStatusCode.Forbidden));
        // An exception whose message looks like an internal resource key gets the same text as a
        // 500 status, not the raw message.
        Assert.Equal(HttpUserMessage.ForStatus(HttpStatusCode.InternalServerError), HttpUserMessage.ForDisplay(new Exception("Arg_NullReferenceException")));
    }

    [Fact]
    public async Task A_busy_server_becomes_a_status_notice_other_errors_still_throw()
    {
        var notices = new List<Cards.Documents.StatusUpdateMessage>();
        // The gateway timeout is found as an inner request exception under another exception type.
        await ServerBusyNotice.Guard(
            () => throw new InvalidOperationException("find", new HttpRequestException("x", null, HttpStatusCode.GatewayTimeout)),
            notices.Add);
        Assert.Equal((ServerBusyNotice.Message, true), (Assert.Single(notices).Description, notices[0].Error));

        await Assert.ThrowsAsync<HttpRequestException>(() => ServerBusyNotice.Guard(
            () => throw new HttpRequestException("x", null, HttpStatusCode.NotFound), notices.Add));
        // NotFound is rethrown and adds no second notice.
        Assert.Single(notices);
    }
}
