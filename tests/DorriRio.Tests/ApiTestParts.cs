/*
 * Starts the API replacement in process and joins a repository to it for tests.
 * ApiSession.StartAsync launches the server with the Administrator role and points
 * BaseHttpService2 at its address. It then builds a service container whose token factory is an
 * ApiTokens carrying a bearer token made from the same secret, with error reports dropped by
 * NoErrors. The container's locator gets the error service set up and the test account as current
 * user, in that order, before the session is returned. SetBaseURL is static, so the address is
 * shared by the whole process, and DisposeAsync resets it to ApiBaseUrl.Production.
 */
using System.Net.Http.Headers;
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using Dorririo.Api;
using DorriRio.Tests.Documents;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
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
    /// <summary>
    /// The scopes are ignored and the same instance is returned, so every caller authenticates with
    /// the one fixed token.
    /// </summary>
    public IRequestAuthenticator GetAuthenticator(params string[] scopes) => this;

    /// <summary>
    /// Each call builds a new HttpClient with the bearer header already set in its default headers,
    /// and the caller owns and disposes it.
    /// </summary>
    public HttpClient CreateClient()
    {
        var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// The key is ignored, so every named client is the same kind of token-bearing client.
    /// </summary>
    public HttpClient CreateClient(string key) => CreateClient();

    /// <summary>
    /// Scopes have no effect here because the token was issued once, up front, from TestSignIn.
    /// </summary>
    public void SetScopes(params string[] scopes) { }

    public Task AuthenticateRequestAsync(HttpRequestMessage request)
    {
        // Any Authorization header already on the request is replaced with the test account's
        // bearer token.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return Task.CompletedTask;
    }

    public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
}

/// <summary>
/// The API replacement started in process on a free local port, with a repository over it signed in as the
/// test account (an administrator); disposing it stops the server and puts the production address back.
/// </summary>
sealed class ApiSession(WebApplication app, ILocator locator, ApiTokens tokens) : IAsyncDisposable
{
    public ILocator Locator => locator;
    public ApiTokens Tokens => tokens;

    public static async Task<ApiSession> StartAsync(string secret)
    {
        // The server must be running before anything else, because its address is needed before
        // any service is built.
        var (app, baseUrl) = await ApiServer.StartLocalAsync(secret, storeFile: null, roles: "Administrator");
        BaseHttpService2.SetBaseURL(baseUrl);
        GenericsService.RegisterDocumentNamespace("Cards.Documents", "Cards.Documents");
        // The token comes from the same secret that was passed to StartLocalAsync.
        var tokens = new ApiTokens(TestSignIn.Token(secret));

        var services = new ServiceCollection();
        services.LoadModule<RepositoryModule>();
        services.AddSingleton<ITokenProviderFactory>(tokens);
        // A factory is registered so that FunctionsService receives the locator from this same
        // container, together with the shared token object.
        services.AddSingleton<ISaveService>(sp => new FunctionsService(tokens, sp.GetRequiredService<ILocator>()));
        services.AddSingleton<Calteto.Services.IErrorService, NoErrors>();
        services.AddSingleton<ActiveData>();
        services.AddSingleton(EmptyCatalog.Create());
        // The locator wraps the built provider itself, so everything resolved through loc.Current
        // shares the singletons registered above.
        services.AddSingleton<ILocator>(sp => new SingletonLocator(sp));
        var loc = services.BuildServiceProvider().GetRequiredService<ILocator>();
        // The error service setup needs loc.Current, so it can only run once the provider has been
        // built.
        Calteto.Services.ErrorServiceFactory.Setup(loc.Current);
        // The repository acts as an active ADMIN user with TestSignIn's id and email for the whole
        // session.
        loc.Current.SetCurrentUser(new user { Id = TestSignIn.UserId, IsActive = true, UserType = UserType.ADMIN, Email = TestSignIn.Email });
        return new ApiSession(app, loc, tokens);
    }

    public async ValueTask DisposeAsync()
    {
        // The production address is restored before the server is disposed, so a failure while
        // disposing the app still leaves later code pointed at production.
        BaseHttpService2.SetBaseURL(ApiBaseUrl.Production);
        await app.DisposeAsync();
    }
}
