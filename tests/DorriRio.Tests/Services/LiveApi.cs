using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Dorririo.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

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
        services.AddSingleton<ITokenProviderFactory>(new ApiTokens(TestSignIn.Token(Secret, $"Company~{Guid.NewGuid()}")));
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
}

/// <summary>
/// A test class over the API replacement: each test gets the services of a company of its own, signed in as the
/// program does (its user from the API), and the production address is put back afterwards.
/// </summary>
public abstract class SignedInServicesTests(LiveApi api) : IAsyncLifetime
{
    protected ServiceProvider provider = null!;

    public async Task InitializeAsync()
    {
        provider = api.Services();
        provider.SetCurrentUser(await provider.GetRequiredService<IUserService>().Me());
    }

    public Task DisposeAsync()
    {
        provider.Dispose();
        BaseHttpService2.SetBaseURL(ApiBaseUrl.Production);
        return Task.CompletedTask;
    }

    protected T Get<T>() where T : notnull => provider.GetRequiredService<T>();

    protected async Task<T> Saved<T>(T doc)
    {
        var (status, saved, ok) = await Get<JobFunctionService>().SaveDocument(doc);
        Assert.True(ok, $"{typeof(T).Name} not saved: {status}");
        return saved;
    }
}
