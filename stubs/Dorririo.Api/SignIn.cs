// Stand-in for the program's HTTP API server, written from the client's callers. This file: the sign-in
// stand-in. Azure AD can't be reached, so the server takes the program's own test sign-in (011
// Authorization/TestAuth*): honoured only in a non-Release build, in the Development environment, with
// DORRIRIO_TEST_AUTH=1 and a secret (DORRIRIO_TEST_AUTH_SECRET), on localhost; the bearer token is the
// HS256 JWT TestAuthToken.Create signs with that secret. The caller is the test account (user~testbot);
// its company is the token's "CompanyId" claim when it carries one, else DORRIRIO_TEST_COMPANY_ID, else the
// harness default. Every other request is answered 401.
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Dorririo.Api;

/// <summary>Who is calling: the user and the company whose documents they see.</summary>
public sealed record Caller(string UserId, string Email, string DisplayName, string CompanyId);

public static class TestSignIn
{
    public const string Issuer = "dorririo-test-auth";
    public const string Email = "testbot@tests.example";
    public const string UserId = "user~testbot";
    public const string DisplayName = "Test Bot";
    public const string DefaultCompanyId = "Company~11111111-1111-4111-8111-111111111111";

    /// <summary>
    /// A bearer token the server accepts: the test account's token signed with the shared secret, optionally
    /// naming the company to act in (so a test can keep companies apart).
    /// </summary>
    public static string Token(string secret, string? companyId = null)
    {
        var payload = new JsonObject
        {
            ["iss"] = Issuer, ["preferred_username"] = Email, ["email"] = Email,
            ["aud"] = "dorririo-test", ["exp"] = 4102444800L,
        };
        if (!string.IsNullOrWhiteSpace(companyId)) payload["CompanyId"] = companyId.Trim();
        var input = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return input + "." + B64(Sign(input, secret.Trim()));
    }

    static bool IsReleaseBuild =>
        typeof(TestSignIn).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration == "Release";

    /// <summary>Every guard of the program's TestAuthMode.IsEnabled; any one missing keeps sign-in refused.</summary>
    public static bool Enabled(IConfiguration config, IHostEnvironment env, string? requestHost)
    {
        if (IsReleaseBuild) return false;
        if (!IsDevelopment(env.EnvironmentName)) return false;
        if (!BlankOrDevelopment(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"))) return false;
        if (!BlankOrDevelopment(Environment.GetEnvironmentVariable("AZURE_FUNCTIONS_ENVIRONMENT"))) return false;
        if (config["DORRIRIO_TEST_AUTH"]?.Trim() != "1") return false;
        if (string.IsNullOrWhiteSpace(config["DORRIRIO_TEST_AUTH_SECRET"])) return false;
        return IsLocalHost(requestHost) && IsLocalHost(ProcessHost());
    }

    static bool IsDevelopment(string? name) => string.Equals(name?.Trim(), "Development", StringComparison.OrdinalIgnoreCase);
    static bool BlankOrDevelopment(string? name) => string.IsNullOrWhiteSpace(name) || IsDevelopment(name);

    static string ProcessHost()
    {
        foreach (var name in new[] { "WEBSITE_HOSTNAME", "CONTAINER_APP_HOSTNAME" })
            if (Environment.GetEnvironmentVariable(name) is { } v && !string.IsNullOrWhiteSpace(v)) return v.Trim();
        if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("WEBSITE_SITE_NAME"))
            || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("CONTAINER_APP_NAME")))
            return "azure";
        return "localhost";
    }

    static bool IsLocalHost(string? host)
    {
        if (string.IsNullOrWhiteSpace(host)) return false;
        var h = host.Trim();
        if (h.StartsWith('['))
        {
            var close = h.IndexOf(']');
            if (close <= 1) return false;
            h = h[1..close];
        }
        else
        {
            var colon = h.LastIndexOf(':');
            if (colon > 0 && h.IndexOf(':') == colon && int.TryParse(h[(colon + 1)..], out _)) h = h[..colon];
        }
        return h.Equals("localhost", StringComparison.OrdinalIgnoreCase) || h == "127.0.0.1" || h.Equals("::1", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The caller named by a valid test token, or null.</summary>
    public static Caller? Read(string? token, IConfiguration config)
    {
        var secret = config["DORRIRIO_TEST_AUTH_SECRET"]?.Trim();
        if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(secret)) return null;
        token = token.Trim();
        if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) token = token[7..].Trim();
        var parts = token.Split('.');
        if (parts.Length != 3 || parts.Any(p => p.Length == 0)) return null;
        if (UnB64(parts[2]) is not { } sig) return null;
        var expected = Sign(parts[0] + "." + parts[1], secret);
        if (sig.Length != expected.Length || !CryptographicOperations.FixedTimeEquals(sig, expected)) return null;
        try
        {
            if (UnB64(parts[1]) is not { } body || JsonNode.Parse(body) is not JsonObject claims) return null;
            if (DocumentStore.Str(claims, "iss") != Issuer) return null;
            if (!string.Equals(DocumentStore.Str(claims, "preferred_username"), Email, StringComparison.OrdinalIgnoreCase)) return null;
            if (DocumentStore.Str(claims, "email") is { } mail && !string.Equals(mail, Email, StringComparison.OrdinalIgnoreCase)) return null;
            var company = DocumentStore.Str(claims, "CompanyId");
            if (string.IsNullOrWhiteSpace(company)) company = config["DORRIRIO_TEST_COMPANY_ID"];
            if (string.IsNullOrWhiteSpace(company)) company = DefaultCompanyId;
            return new Caller(UserId, Email, DisplayName, company.Trim());
        }
        catch (JsonException) { return null; }
    }

    static byte[] Sign(string input, string secret) => HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.ASCII.GetBytes(input));

    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    static byte[]? UnB64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        switch (s.Length % 4) { case 2: s += "=="; break; case 3: s += "="; break; case 1: return null; }
        try { return Convert.FromBase64String(s); } catch (FormatException) { return null; }
    }
}

/// <summary>Reads the bearer token (or the hub's access_token query) into a principal carrying the caller.</summary>
public sealed class TestSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
    UrlEncoder encoder, IConfiguration config, IHostEnvironment env)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string Scheme = "TestAuth";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!TestSignIn.Enabled(config, env, Request.Host.Value))
            return Task.FromResult(AuthenticateResult.NoResult());
        string? token = Request.Headers.Authorization.FirstOrDefault();
        if (string.IsNullOrEmpty(token)) token = Request.Query["access_token"].FirstOrDefault();
        if (TestSignIn.Read(token, config) is not { } caller)
            return Task.FromResult(AuthenticateResult.NoResult());
        var identity = new ClaimsIdentity(
        [
            new Claim(ClaimTypes.NameIdentifier, caller.UserId), new Claim("preferred_username", caller.Email),
            new Claim("email", caller.Email), new Claim("name", caller.DisplayName), new Claim("CompanyId", caller.CompanyId),
        ], Scheme);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
    }

    public static Caller CallerOf(ClaimsPrincipal p) => new(
        p.FindFirstValue(ClaimTypes.NameIdentifier)!, p.FindFirstValue("email")!, p.FindFirstValue("name")!, p.FindFirstValue("CompanyId")!);
}
