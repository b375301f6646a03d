/*
 * Checks how sign-in failures are sorted: which exceptions mean the sign-in service cannot be
 * reached, how requested scopes are rewritten, and whether a failed sign-in stays silent, shows
 * the unreachable message through a callback, or goes to the error service. The failure test
 * passes a recording error service, so it can assert exactly what was reported.
 */
using System.Net;
using System.Net.Sockets;
using Calteto.Services;
using Cards.Graph;
using Microsoft.Identity.Client;

namespace DorriRio.Tests.Services;

public class SignInPolicyTests
{
    [Fact]
    public void Only_transport_failures_count_as_cannot_reach_sign_in()
    {
        Assert.True(SignInConnectionPolicy.IsConnectionProblem(
            new HttpRequestException(HttpRequestError.NameResolutionError, "dns")));
        // The socket error sits two wrappers deep, inside an MSAL exception inside an
        // AggregateException, and it still counts, so the check looks through inner exceptions.
        Assert.True(SignInConnectionPolicy.IsConnectionProblem(
            new AggregateException(new MsalServiceException("x", "y", new SocketException((int)SocketError.HostNotFound)))));
        // A reachable host that answers with an error, or an MSAL prompt, is not offline.
        Assert.False(SignInConnectionPolicy.IsConnectionProblem(
            new HttpRequestException("Unable to connect", null, HttpStatusCode.Unauthorized)));
        Assert.False(SignInConnectionPolicy.IsConnectionProblem(new MsalUiRequiredException("x", "y")));

        string? shown = null;
        // TryHandle both classifies the exception and, when it is a connection problem, passes
        // UnreachableMessage to the callback. This IOException carries no HTTP status and no
        // socket error, only a host-lookup message.
        Assert.True(SignInConnectionPolicy.TryHandle(new IOException("No such host is known"), m => shown = m));
        Assert.Equal(SignInConnectionPolicy.UnreachableMessage, shown);
    }

    [Fact]
    public void Scopes_for_the_api_become_the_function_scope_others_pass_through()
    {
        Assert.Equal(AzureAD_SignInService.AD_Scopes, AzureAD_SignInService.CanonicalizeScopes(null));
        Assert.Equal(AzureAD_SignInService.AD_Scopes, AzureAD_SignInService.CanonicalizeScopes(["", " "]));
        Assert.Equal(
            [AzureAD_SignInService.FunctionScope, AzureAD_SignInService.FunctionScope, "Mail.Send", "openid"],
            AzureAD_SignInService.CanonicalizeScopes(
                ["api://some-app/.default", $"{Guid.NewGuid()}/.default", " Mail.Send ", "openid"]));
    }

    [Fact]
    public async Task Sign_in_failures_are_silent_shown_or_reported_by_kind()
    {
        var errors = new RecordingErrors();
        string? shown = null;
        // A canceled interactive sign-in is neither reported nor shown. The connection failure on
        // the next line is what sets shown.
        await AzureAD_SignInService.ApplySignInFailureAsync(new MsalClientException("authentication_canceled", "closed"), errors, m => shown = m);
        await AzureAD_SignInService.ApplySignInFailureAsync(new HttpRequestException(HttpRequestError.ConnectionError, "down"), errors, m => shown = m);
        Assert.Empty(errors.Sent);
        Assert.Equal(SignInConnectionPolicy.UnreachableMessage, shown);

        var bad = new MsalServiceException("invalid_client", "bad client");
        // A service error that is not a connection problem goes to the error service as the same
        // instance, and the null callback shows that no callback is needed.
        await AzureAD_SignInService.ApplySignInFailureAsync(bad, errors, null);
        Assert.Same(bad, Assert.Single(errors.Sent));
    }

    /// <summary>
    /// Records each report instead of sending it. The string overloads wrap their text in a new
    /// Exception, joining several lines with newlines, so all three overloads end in Sent.
    /// </summary>
    sealed class RecordingErrors : IErrorService
    {
        public List<Exception> Sent { get; } = [];
        public Task SendAsync(Exception ex) { Sent.Add(ex); return Task.CompletedTask; }
        public Task SendAsync(string error) => SendAsync(new Exception(error));
        public Task SendAsync(IEnumerable<string> errors) => SendAsync(new Exception(string.Join("\n", errors)));
    }
}
