// The web start: serves Dorririo.UI (008) as an ASP.NET Core Blazor app with interactive server
// rendering. DorririoUIModule registers the web UI and, through it, ServiceModule (010); this host adds what the
// desktop's BootStrapper and ViewLocatorModule (005) add for the pages: the named HttpClients "api" and
// "baseclient", the API base URL from the setting api:baseUrl, MudBlazor, BusyService, the browser's file store
// (IFileService) and the sign-in.
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Services;
using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Graph;
using Cards.Services;
using Dorririo.UI;
using Dorririo.Web.Components;
using MudBlazor.Services;

namespace Dorririo.Web;

public static class WebStart
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    /// <summary>Builds the web app; tests start it in process with <c>--urls=http://127.0.0.1:0</c>.</summary>
    public static WebApplication Build(string[] args)
    {
        // Named, so a host started from another entry assembly (the tests) still finds this app's static assets.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ApplicationName = typeof(WebStart).Assembly.GetName().Name });

        // The program's own choice of API root (010 ApiBaseUrl): a Release build never takes a localhost setting.
        BaseHttpService2.SetBaseURL(ApiBaseUrl.Select(TestSignInDecision.IsReleaseBuild,
            TestAuthMode.ProcessHost(Environment.GetEnvironmentVariable), builder.Configuration["api:baseUrl"]));

        // The settings the program's services read (sync:baseUrl ...), as BootStrapper hands them on.
        ClientAppConfiguration.Use(builder.Configuration);

        // As the desktop's BootStrapSingleton: the modules register view models whose services only some screens use.
        builder.Host.UseDefaultServiceProvider(o => { o.ValidateScopes = false; o.ValidateOnBuild = false; });

        builder.Services.AddRazorComponents().AddInteractiveServerComponents();
        builder.Services.LoadModule<DorririoUIModule>(true);
        builder.Services.AddMudServices();
        builder.Services.AddSingleton<IAppVersionService, WebAppVersion>();
        builder.Services.AddScoped<BusyService>();
        builder.Services.AddScoped<IFileService, BrowserFileService>();
        // The live sync, as ViewLocatorModule registers it on the desktop; here one per circuit (user).
        builder.Services.AddScoped<ISyncService, SignalRService>();
        builder.Services.AddScoped(sp => (UserDataService)sp.GetRequiredService<IUserService>());

        // The named clients the services use, as BootStrapper registers them.
        builder.Services.AddTransient<ApiAuthorizationHandler>();
        builder.Services.AddHttpClient("api", client =>
        {
            client.BaseAddress = new Uri(BaseHttpService2.BaseURL);
            PreferHttp20(client);
        }).AddHttpMessageHandler<ApiAuthorizationHandler>();
        builder.Services.AddHttpClient("baseclient", PreferHttp20).ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(2),
            PooledConnectionIdleTimeout = TimeSpan.FromMinutes(1),
            EnableMultipleHttp2Connections = true
        });
        // The plain HttpClient the bid report viewer page injects.
        builder.Services.AddHttpClient();
        builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient());

        // Sign-in: the program's test sign-in (011 Authorization/TestAuth*); the API reads the user and company from it.
        builder.Services.AddSingleton<ISignInService, TestSignInService>();
        builder.Services.AddSingleton<IScopeProvider, ScopeProvider>();
        builder.Services.AddSingleton<ITokenProviderFactory, AthenticationProviderFactory>();
        builder.Services.AddAuthentication(TestSignInHandler.Scheme)
            .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, TestSignInHandler>(TestSignInHandler.Scheme, null);
        builder.Services.AddAuthorization();
        builder.Services.AddCascadingAuthenticationState();

        var app = builder.Build();
        app.Services.FinalizeModules();
        ErrorServiceFactory.Setup(app.Services);

        app.UseStaticFiles();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseAntiforgery();
        app.MapStaticAssets();
        app.MapRazorComponents<App>()
            .AddInteractiveServerRenderMode()
            .AddAdditionalAssemblies(typeof(DorririoUIModule).Assembly);
        return app;
    }

    static void PreferHttp20(HttpClient client)
    {
        client.DefaultRequestVersion = System.Net.HttpVersion.Version20;
        client.DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrHigher;
    }
}
