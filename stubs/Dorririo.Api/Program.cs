// Stand-in for the program's HTTP API server, written from the client's callers (010 BaseHttpService2 and the
// services built on it, 008 ClockService, 005 SignalRService). The real server is not part of this code.
// This file: the host. It listens on 127.0.0.1 at the address the "urls" setting gives (--urls), serves
// HTTP/1.1 and cleartext HTTP/2 with prior knowledge on the same port (the client asks for HTTP/2 with
// RequestVersionOrHigher, which on http:// means h2c and no fall-back), and maps the routes under /api/.
// (Kestrel's start-up warning that HTTP/2 is off for the endpoint is about ALPN; PriorKnowledge below turns it on.)
// Settings: "store" names an optional JSON file the documents are kept in; the sign-in settings are in SignIn.cs.
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core.Features;

namespace Dorririo.Api;

public static class ApiServer
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    /// <summary>
    /// Builds the server. Tests start it in process on a free port:
    /// <c>var app = ApiServer.Build(["--urls=http://127.0.0.1:0", "--environment=Development",
    /// "--DORRIRIO_TEST_AUTH=1", "--DORRIRIO_TEST_AUTH_SECRET=s"]); await app.StartAsync();
    /// var baseUrl = ApiServer.BaseUrl(app);</c> then sign in with <see cref="TestSignIn.Token"/>.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.ConfigureKestrel(k =>
        {
            // The h2c connections are told apart by their preface; their :scheme stays http.
            k.AllowAlternateSchemes = true;
            k.ConfigureEndpointDefaults(o =>
            {
                o.Protocols = HttpProtocols.Http1AndHttp2;
                o.Use(next => async connection =>
                {
                    await PriorKnowledge.Detect(connection);
                    await next(connection);
                });
            });
        });
        builder.Services.AddAuthentication(TestSignInHandler.Scheme)
            .AddScheme<AuthenticationSchemeOptions, TestSignInHandler>(TestSignInHandler.Scheme, null);
        builder.Services.AddAuthorization();
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(sp => new DocumentStore(sp.GetRequiredService<IConfiguration>()["store"]));
        builder.Services.AddSingleton<Relay>();
        builder.Services.AddSingleton<OutsideServices>();

        var app = builder.Build();
        app.UseAuthentication();
        app.UseAuthorization();
        var api = app.MapGroup("/api").RequireAuthorization();
        Documents.Map(api);
        Endpoints.Map(api);
        app.Services.GetRequiredService<OutsideServices>().Map(api);
        Relay.Map(app, api);
        return app;
    }

    /// <summary>
    /// Starts the server in process on a free port of 127.0.0.1 with the program's test sign-in switched on for the
    /// given secret; the tokens <see cref="TestSignIn.Token"/> (or 011 TestAuthToken.Create) makes with it are accepted.
    /// <paramref name="roles"/> (comma separated, as DORRIRIO_TEST_ROLES) are the test account's roles, with Create/Modify.
    /// </summary>
    public static async Task<(WebApplication App, string BaseUrl)> StartLocalAsync(string secret, string? storeFile = null, string? roles = null)
    {
        var args = new List<string>
        {
            "--urls=http://127.0.0.1:0", "--environment=Development", "--DORRIRIO_TEST_AUTH=1",
            "--DORRIRIO_TEST_AUTH_SECRET=" + secret, "--Logging:LogLevel:Default=Warning",
        };
        if (storeFile is not null) args.Add("--store=" + storeFile);
        if (roles is not null) args.Add("--DORRIRIO_TEST_ROLES=" + roles);
        var app = Build([.. args]);
        await app.StartAsync();
        return (app, BaseUrl(app));
    }

    /// <summary>The API root a started server answers on ("http://127.0.0.1:port/api/"), for the client's BaseURL.</summary>
    public static string BaseUrl(WebApplication app)
    {
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return address.Replace("localhost", "127.0.0.1").TrimEnd('/') + "/api/";
    }

    /// <summary>Helpers the route files share.</summary>
    internal static Caller Caller(this HttpContext ctx) => TestSignInHandler.CallerOf(ctx.User);

    /// <summary>JSON as stored: names as declared, quotes in _etag left unescaped.</summary>
    internal static readonly JsonSerializerOptions Plain = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    internal static IResult Json(JsonNode? node, int status = 200)
        => Results.Text(node?.ToJsonString(Plain) ?? "null", "application/json", null, status);

    internal static async Task<JsonNode?> Body(this HttpContext ctx)
    {
        try { return await JsonNode.ParseAsync(ctx.Request.Body); }
        catch (JsonException) { return null; }
    }
}

/// <summary>
/// Kestrel only speaks HTTP/2 on a cleartext endpoint that allows HTTP/1.1 when ALPN says so; a connection that
/// opens with the HTTP/2 preface is given that answer here, every other connection stays HTTP/1.1.
/// </summary>
sealed class PriorKnowledge : ITlsConnectionFeature, ITlsApplicationProtocolFeature
{
    static readonly byte[] Preface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n"u8.ToArray();

    public static async Task Detect(Microsoft.AspNetCore.Connections.ConnectionContext connection)
    {
        var input = connection.Transport.Input;
        while (true)
        {
            var read = await input.ReadAsync();
            var buffer = read.Buffer;
            var n = (int)Math.Min(buffer.Length, Preface.Length);
            var head = System.Buffers.BuffersExtensions.ToArray(buffer.Slice(0, n));
            bool matches = head.AsSpan().SequenceEqual(Preface.AsSpan(0, n));
            if (!matches || n == Preface.Length || read.IsCompleted)
            {
                input.AdvanceTo(buffer.Start);
                if (matches && n == Preface.Length)
                {
                    var h2 = new PriorKnowledge();
                    connection.Features.Set<ITlsConnectionFeature>(h2);
                    connection.Features.Set<ITlsApplicationProtocolFeature>(h2);
                }
                return;
            }
            input.AdvanceTo(buffer.Start, buffer.End);
        }
    }

    public X509Certificate2? ClientCertificate { get; set; }
    public Task<X509Certificate2?> GetClientCertificateAsync(CancellationToken cancellationToken) => Task.FromResult<X509Certificate2?>(null);
    public ReadOnlyMemory<byte> ApplicationProtocol => "h2"u8.ToArray();
}
