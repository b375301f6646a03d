using System.Net.Http.Headers;
using Cards.Documents.Authorization;
using Microsoft.Kiota.Abstractions;

namespace DorriRio.Tests;

/// <summary>Error reports dropped, for tests that start the repository without the program's error service.</summary>
sealed class NoErrors : Calteto.Services.IErrorService
{
    public Task SendAsync(Exception ex) => Task.CompletedTask;
    public Task SendAsync(string error) => Task.CompletedTask;
    public Task SendAsync(IEnumerable<string> errors) => Task.CompletedTask;
}

/// <summary>Clients over the network that carry the test account's bearer token.</summary>
sealed class ApiTokens(string token) : ITokenProviderFactory, IRequestAuthenticator
{
    public IRequestAuthenticator GetAuthenticator(params string[] scopes) => this;

    public HttpClient CreateClient()
    {
        var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public HttpClient CreateClient(string key) => CreateClient();

    public void SetScopes(params string[] scopes) { }

    public Task AuthenticateRequestAsync(HttpRequestMessage request)
    {
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return Task.CompletedTask;
    }

    public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
}
