/*
 * Adds an Authorization header to Kiota requests and to plain HttpRequestMessages, asking the
 * sign-in service for a token on every call with the scopes set by SetScopes. Both request
 * overloads share GetAuthHeader, which returns the pair ("error", "") when no token is obtained,
 * so the request goes out without a header.
 */
using Cards.Documents.Authorization;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using System.Net.Http.Headers;

namespace Cards.Graph;

public class AzureAuthenticationProvider : IAuthenticationProvider, IRequestAuthenticator
{
    private ISignInService _signinService;
    private IEnumerable<string>? _scopes;

    public AzureAuthenticationProvider(ISignInService service)
    {
        _signinService = service;
    }

    public void SetScopes(params string[] scopes)
    {
        // Copying into a read-only list means later edits to the caller's array do not change the
        // scopes used.
        _scopes = scopes.ToList().AsReadOnly();
    }

    public async Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
    {
        var (key, token) = await GetAuthHeader();

        if (key == "error")
        {
            return;
        }

        request.Headers.Add(key, token);
    }

    public async Task AuthenticateRequestAsync(HttpRequestMessage request)
    {
        var (key, token) = await GetAuthHeader();

        if (key == "error")
        {
            return;
        }

        request.Headers.Add(key, token);
    }

    public async Task<(string key, string token)> GetAuthHeader()
    {
        AuthenticationResult authResult;
        // Null or empty scopes fall back to the parameterless SignIn and the service's default
        // scopes.
        if (_scopes?.Any() == true)
        {
            authResult = await _signinService.SignIn(_scopes);
        }
        else
        {
            authResult = await _signinService.SignIn();
        }

        if (authResult is not null)
        {
            ApiUnauthorizedGate.Reset();

            var fullAuthHeader = authResult.CreateAuthorizationHeader();
            return ("Authorization", fullAuthHeader);
        }

        return ("error", "");
    }
}
