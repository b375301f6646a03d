using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Cards.Documents.Authorization;

/// <summary>
/// Test-account authentication used by automated test runs.
///
/// A signed-in Azure AD account is not safe to use from tests – it would be prompted
/// for MFA on every run. The API and the Cosmos store both see a valid token though,
/// so here is a token which the server will hand off to the test account for real.
/// The client uses one deliberately fake token, which is never handed to Microsoft.
///
/// The whole of this is off in a release build. Release builds get the release store,
/// where the account has no standing, so the data calls would fail rather than get
/// through – which is expected: releases are tested by hand.
/// </summary>
public static class TestAuthMode
{
	/// <summary>
	/// The switch only takes effect when every guard in IsEnabled also passes; setting it alone
	/// changes nothing.
	/// </summary>
	public const string SwitchVariable = "DORRIRIO_TEST_AUTH";
	public const string SecretVariable = "DORRIRIO_TEST_AUTH_SECRET";
	public const string RolesVariable = "DORRIRIO_TEST_ROLES";

	// Override the test store endpoint, or later the non-secret part of its connection.
	// The local run sits on the client by design; it is not a secret.
	public const string CosmosEndpointVariable = "DORRIRIO_TEST_COSMOS_ENDPOINT";
	public const string CosmosKeyVariable = "DORRIRIO_TEST_COSMOS_KEY";
	public const string CosmosConnectionVariable = "DORRIRIO_TEST_COSMOS_CONNECTION";
	public const string CompanyIdVariable = "DORRIRIO_TEST_COMPANY_ID";
	public const string ApiBaseUrlVariable = "DORRIRIO_TEST_API_BASE_URL";
	public const string ApiPortVariable = "DORRIRIO_TEST_API_PORT";

	// Trimmed before it is compared or typed, so a trailing space from a
	// launch profile or environment file cannot switch the feature off.
	public const string EnabledValue = "1";
	public const string DevelopmentEnvironment = "Development";

	public const string TestAccountHost = "dorririo-cosmos-test.documents.azure.com";
	public const string DefaultCosmosEndpoint = "https://dorririo-cosmos-test.documents.azure.com:443/";
	public const string LocalApiBaseUrl = "https://localhost:7067/api/";
	public const string DefaultCompanyId = "Company~11111111-1111-4111-8111-111111111111";
	public const string MarkerClaim = "dorririo_test_auth";

	/// <summary>
	/// The switch is honoured only when every guard passes. 
	/// Any missing piece means real sign-in stays in force.
	/// </summary>
	public static bool IsEnabled(TestAuthDecision decision)
	{
		// A release build must never switch this on, whatever the environment says.
		// Deployments to localhost stay Development. 
		// Release deployments are strictly testing verification only; 
		// they stay Release and so never signed in as the test account.
		if (decision.IsReleaseBuild)
			return false;

		// Checked before the explicit environment variables, so a missing or blank environment
		// name refuses here even though AllowsExplicitEnvironment would accept blank.
		if (!IsDevelopment(decision.EnvironmentName))
			return false;

		// A dotnet run launch profile sets DOTNET_ENVIRONMENT instead; the
		// Functions host uses its own. If either names a different
		// environment the build credentials must not be used.
		if (!AllowsExplicitEnvironment(decision.AspNetCoreEnvironment))
			return false;
		if (!AllowsExplicitEnvironment(decision.AzureFunctionsEnvironment))
			return false;

		// Trimmed before it is compared, so a trailing space in a launch
		// profile or the user's environment cannot switch the feature off.
		if (!string.Equals(decision.SwitchValue?.Trim(), EnabledValue, StringComparison.Ordinal))
			return false;
		// A blank or whitespace-only secret counts as absent, matching NormalizeSecret, so a token
		// could never be signed with it anyway.
		if (!HasSecret(decision.Secret))
			return false;

		// Host and ProcessHost must both look local; either one alone is not enough.
		if (!IsLocalHost(decision.Host))
			return false;

		// The web host reports its own host name. sc-test's function app is
		// environment=Development and not a Release build, so the assembly check
		// above does not see it - there it is this host name that has to hold
		// back the build credentials, not the source switch alone.
		if (!IsLocalHost(decision.ProcessHost))
			return false;

		// Reached only when every guard has passed; each earlier exit keeps real sign-in in force.
		return true;
	}

	/// <summary>
	/// Only the presence of the secret matters here. Its value is checked when
	/// the token is read and signed, never logged and never echoed back.
	/// </summary>
	public static bool HasSecret(string secret) => !string.IsNullOrWhiteSpace(secret);

	public static bool IsDevelopment(string name)
		=> string.Equals(name?.Trim(), DevelopmentEnvironment, StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// An environment that is not said at all leaves no other sign of what it was,
	/// unlike Release, so it is taken as Development; setting one to anything else is
	/// still refused. Used for ASPNETCORE_ENVIRONMENT and AZURE_FUNCTIONS_ENVIRONMENT, which
	/// launch profiles and local debug settings may sometimes omit.
	/// </summary>
	public static bool AllowsExplicitEnvironment(string name)
		=> string.IsNullOrWhiteSpace(name) || IsDevelopment(name);

	/// <summary>
	/// The build is only allowed on a machine that claims to be one.
	/// A host name a stranger could set is not proof of this.
	/// </summary>
	public static bool IsLocalHost(string host)
	{
		// Null, empty or whitespace is not local, so a host that cannot be read refuses.
		if (string.IsNullOrWhiteSpace(host))
			return false;

		var h = host.Trim();
		// Bracketed IPv6, for example "[::1]:7067", is unwrapped to "::1" before the comparison.
		if (h.StartsWith('['))
		{
			var close = h.IndexOf(']');
			// "[]" or a string with no closing bracket gives close <= 1 and is refused rather than
			// compared.
			if (close <= 1)
				return false;

			h = h.Substring(1, close - 1);
		}
		else
		{
			// Drop a port (http://localhost:7067 or http://127.0.0.1:7075) before
			// the comparison. A single colon is that suffix - an IPv6 literal has more.
			var colon = h.LastIndexOf(':');
			// "localhost:7067" has exactly one colon followed by digits and becomes "localhost". A
			// bare "::1" has more than one colon, so it is left whole.
			if (colon > 0 && h.IndexOf(':') == colon && int.TryParse(h.Substring(colon + 1), out _))
				h = h.Substring(0, colon);
		}

		// Only these three literal forms count as local. Other loopback addresses and names that
		// resolve locally are refused.
		return h.Equals("localhost", StringComparison.OrdinalIgnoreCase)
			|| h.Equals("127.0.0.1", StringComparison.Ordinal)
			|| h.Equals("::1", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The host name a running web app is serving on.
	/// </summary>
	public static string ProcessHost(Func<string, string> read)
	{
		// With no reader there is no evidence, so the result is blank and IsLocalHost refuses it.
		if (read is null)
			return "";

		// Checked first so a bind address or proxy can be named directly.
		foreach (var name in new[] { "WEBSITE_HOSTNAME", "CONTAINER_APP_HOSTNAME" })
		{
			var value = read(name);
			if (!string.IsNullOrWhiteSpace(value))
				return value.Trim();
		}

		// A deployed App Service or container app is known by the platform that
		// runs it. Treating that as local is what let sc-test build.
		if (!string.IsNullOrWhiteSpace(read("WEBSITE_SITE_NAME")) ||
			!string.IsNullOrWhiteSpace(read("CONTAINER_APP_NAME")))
			return "azure";

		// Kestrel's address is not evidence, so a dotnet run launch profile
		// alone cannot supply it.
		return "localhost";
	}

	/// <summary>
	/// The roles the test account stands true with, as this app defines them.
	/// Configured roles must match that catalogue exactly; it is not something a
	/// run gets to widen.
	/// </summary>
	public static IReadOnlyList<string> ResolveRoles(string configured)
	{
		if (string.IsNullOrWhiteSpace(configured))
			return Array.Empty<string>();

		// Names are matched case-insensitively, but the catalogue's own spelling is returned. For
		// example, "admin" resolves to whatever casing RoleTypes uses.
		var known = RoleTypes.Roles.ToArray();
		var resolved = new List<string>();
		foreach (var name in configured.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
		{
			var match = known.FirstOrDefault(role => role.Equals(name, StringComparison.OrdinalIgnoreCase));
			// Unknown names are dropped without error, and a repeat such as "A,a" is added once.
			if (match is not null && !resolved.Contains(match, StringComparer.Ordinal))
				resolved.Add(match);
		}

		return resolved;
	}

	/// <summary>
	/// A role with no configured level for the test account is read-only.
	/// Any configured level gives Create/Modify, so privilege must be
	/// configured deliberately.
	/// </summary>
	public static string ResolveRoleLevel(string configured)
		=> string.IsNullOrWhiteSpace(configured)
			? "Read"
			: "Create/Modify";

	/// <summary>True when the endpoint names the test account, wherever it came from.</summary>
	public static bool IsTestCosmosEndpoint(string endpoint)
	{
		if (string.IsNullOrWhiteSpace(endpoint))
			return false;

		// Only the host is compared, so the port, the path and the endpoint's source do not
		// matter.
		return Uri.TryCreate(endpoint.Trim(), UriKind.Absolute, out var uri)
			&& uri.Host.Equals(TestAccountHost, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Split a Cosmos connection string into its endpoint and key.
	/// Returns false when no key is found.
	/// </summary>
	public static bool TryReadCosmosConnection(string connectionString, out string endpoint, out string key)
	{
		endpoint = null;
		key = null;
		if (string.IsNullOrWhiteSpace(connectionString))
			return false;

		// Entries without "=" or with an empty name are skipped. A later duplicate name overwrites
		// an earlier one.
		foreach (var part in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
		{
			var at = part.IndexOf('=');
			if (at <= 0)
				continue;

			var name = part.Substring(0, at).Trim();
			var value = part.Substring(at + 1).Trim();
			if (name.Equals("AccountEndpoint", StringComparison.OrdinalIgnoreCase))
				endpoint = value;
			else if (name.Equals("AccountKey", StringComparison.OrdinalIgnoreCase))
				key = value;
		}

		// The endpoint may still be null when this returns true; only the key decides the result.
		return !string.IsNullOrWhiteSpace(key);
	}

	/// <summary>
	/// The environment URL wins, then the environment port, then the app settings URL.
	/// 7067 is the documented local default and remains the final fallback.
	/// </summary>
	public static string ResolveLocalApiBaseUrl(string environmentUrl, string environmentPort, string appSettingsUrl)
	{
		// An unusable environment URL, such as a non-local host or a query string, falls through
		// to the port rather than failing.
		if (TryNormalizeLocalApiBaseUrl(environmentUrl, out var url))
			return url;

		if (TryLocalApiBaseUrlFromPort(environmentPort, out url))
			return url;

		if (TryNormalizeLocalApiBaseUrl(appSettingsUrl, out url))
			return url;

		return LocalApiBaseUrl;
	}

	private static bool TryLocalApiBaseUrlFromPort(string port, out string url)
	{
		url = "";
		if (string.IsNullOrWhiteSpace(port))
			return false;

		// NumberStyles.None rejects signs, spaces inside the value and thousands separators, so
		// "+7067" or "7,067" fall through.
		if (!int.TryParse(port.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var n))
			return false;

		if (n < 1 || n > 65535)
			return false;

		url = "https://localhost:" + n.ToString(CultureInfo.InvariantCulture) + "/api/";
		return true;
	}

	private static bool TryNormalizeLocalApiBaseUrl(string configured, out string url)
	{
		url = "";
		if (string.IsNullOrWhiteSpace(configured))
			return false;

		if (!Uri.TryCreate(configured.Trim(), UriKind.Absolute, out var uri))
			return false;

		// Local F5 and diagnostics may use HTTP 7075; any other scheme is not
		// a host this harness will talk to.
		if (uri.Scheme != Uri.UriSchemeHttps
			&& uri.Scheme != Uri.UriSchemeHttp)
			return false;

		// A username in the URL would just be quietly carried into every request line.
		if (!string.IsNullOrEmpty(uri.UserInfo) || !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
			return false;

		// A build mistake must not be able to point the whole suite at some other
		// machine, so the host has to still say it is this one.
		if (!IsLocalHost(uri.Host))
			return false;

		var path = uri.AbsolutePath;
		// Only a root or an /api path is accepted. Whatever is given is rewritten to end in
		// "/api/".
		if (path != "/" && path != "" && !path.Equals("/api", StringComparison.OrdinalIgnoreCase) && !path.Equals("/api/", StringComparison.OrdinalIgnoreCase))
			return false;

		var host = uri.Host;
		// An IPv6 host such as "::1" is bracketed again so the port suffix stays unambiguous.
		if (host.Contains(':') && !host.StartsWith('['))
			host = "[" + host + "]";

		var port = uri.IsDefaultPort ? "" : ":" + uri.Port.ToString(CultureInfo.InvariantCulture);

		url = $"{uri.Scheme}://{host}{port}/api/";
		return true;
	}
}

/// <summary>
/// Everything the guard reads from the outside world, taken together so the whole
/// decision is a plain function that can be forced down every path.
/// </summary>
/// <param name="Host">The local dev host: build configuration (local.settings.json, app settings) under dotnet run.</param>
/// <param name="ProcessHost">The host actually serving: WEBSITE_HOSTNAME, for sc-test's function app.</param>
public sealed record TestAuthDecision(
	string SwitchValue,
	string EnvironmentName,
	bool IsReleaseBuild,
	string Host,
	string ProcessHost,
	// Null when nobody has argued either way.
	string AspNetCoreEnvironment = null,
	string AzureFunctionsEnvironment = null,
	// Never logged or returned.
	string Secret = null)
{
	/// <summary>
	/// Replaces the generated record ToString body so the secret prints only as "***", or nothing
	/// when absent.
	/// </summary>
	private bool PrintMembers(StringBuilder builder)
	{
		builder.Append("SwitchValue = ").Append(SwitchValue);
		builder.Append(", EnvironmentName = ").Append(EnvironmentName);
		builder.Append(", IsReleaseBuild = ").Append(IsReleaseBuild);
		builder.Append(", Host = ").Append(Host);
		builder.Append(", ProcessHost = ").Append(ProcessHost);
		builder.Append(", AspNetCoreEnvironment = ").Append(AspNetCoreEnvironment);
		builder.Append(", AzureFunctionsEnvironment = ").Append(AzureFunctionsEnvironment);
		builder.Append(", Secret = ").Append(TestAuthMode.HasSecret(Secret) ? "***" : "");
		return true;
	}
}
