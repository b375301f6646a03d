using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Dorririo.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Kiota.Abstractions;

namespace DorriRio.Tests.Services;

/// <summary>
/// The API replacement (stubs/Dorririo.Api) started in process on a free port of 127.0.0.1, with the program's
/// test sign-in switched on for the life of the fixture and the environment put back afterwards.
/// </summary>
public sealed class LiveApi : IAsyncLifetime
{
    const string Secret = "services-tests-secret";
    static readonly (string Name, string Value)[] SignInVariables =
        [("ASPNETCORE_ENVIRONMENT", "Development"), (TestAuthMode.SwitchVariable, "1"), (TestAuthMode.SecretVariable, Secret)];
    readonly Dictionary<string, string?> saved = [];
    WebApplication? app;

    public string BaseUrl { get; private set; } = "";

    public async Task InitializeAsync()
    {
        foreach (var (name, value) in SignInVariables)
        {
            saved[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }
        (app, BaseUrl) = await ApiServer.StartLocalAsync(Secret, storeFile: null, roles: "Administrator");
    }

    public async Task DisposeAsync()
    {
        if (app is not null) await app.DisposeAsync();
        foreach (var (name, value) in saved) Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>
    /// The services as ServiceModule registers them, signed in with the test token of a company of their own, so
    /// each test starts from an empty store.
    /// </summary>
    public ServiceProvider Services()
    {
        BaseHttpService2.SetBaseURL(BaseUrl);
        var services = new ServiceCollection();
        services.AddSingleton<ILocator, ScopedLocator>();
        services.AddSingleton<ITokenProviderFactory>(new TestTokens(TestSignIn.Token(Secret, $"Company~{Guid.NewGuid()}")));
        services.AddTransient<IFunctionService, FunctionsService>();
        services.AddTransient<ISaveService, FunctionsService>();
        // Registered by the desktop's ViewLocatorModule (WPF), as there (ISaveService too).
        services.AddSingleton<Calteto.Tools.TMessenger>();
        services.AddTransient<TimeTicketService>();
        // Stands for the desktop's WPFAppVersion, which error reporting asks for when a repository is made.
        services.AddSingleton<IAppVersionService>(new AppVersion());
        services.LoadModule<ServiceModule>(true);
        return services.BuildServiceProvider();
    }

    sealed class AppVersion : IAppVersionService
    {
        public string Version => "1.0.0";
    }

    /// <summary>The bearer token of the program's test sign-in on every request, over one real HTTP client.</summary>
    sealed class TestTokens(string token) : ITokenProviderFactory, IRequestAuthenticator
    {
        readonly HttpClient client = new();
        public IRequestAuthenticator GetAuthenticator(params string[] scopes) => this;
        public HttpClient CreateClient() => client;
        public HttpClient CreateClient(string key) => client;
        public void SetScopes(params string[] scopes) { }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            request.Headers.Authorization = new("Bearer", token);
            return Task.CompletedTask;
        }

        public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default) =>
            Task.CompletedTask;
    }
}
