namespace Cards.Documents.Authorization;

/// <summary>
/// URLs for application admin consent. The consent callback is served by the API, and the redirect URI
/// sent to Microsoft is always one of a fixed set of known callback URLs.
/// </summary>
public static class AdminConsentUrls
{
    /// <summary>The API application registration, used when no other client id is given.</summary>
    public const string ApiClientId = "YOUR_API_CLIENT_ID";

    /// <summary>The desktop client registration, used for the consent link opened from the desktop menu.</summary>
    public const string WpfClientId = "YOUR_DESKTOP_CLIENT_ID";

    /// <summary>The origin the API serves the consent callback from.</summary>
    public const string PublicOrigin = "https://api.consent-portal.example";

    /// <summary>The API host for the production deployment.</summary>
    public const string ProductionHost = "api.consent-portal.example";

    /// <summary>The host of the beta deployment.</summary>
    public const string BetaHost = "beta.consent-portal.example";

    /// <summary>The origin the beta deployment serves the consent callback from.</summary>
    public const string BetaPublicOrigin = "https://beta.consent-portal.example";

    /// <summary>The environment variable holding the Container App's name; used to recognize beta.</summary>
    public const string ContainerAppNameSetting = "CONTAINER_APP_NAME";

    /// <summary>The beta Container App's name.</summary>
    public const string BetaContainerAppName = "dorririo-functionapp-beta";

    public const string CallbackPath = "/api/Graph/AdminConsent";
    public const string CallbackUrl = PublicOrigin + CallbackPath;

    /// <summary>The callback as the beta Container App serves it.</summary>
    public const string BetaCallbackUrl = BetaPublicOrigin + CallbackPath;

    /// <summary>
    /// The organizations endpoint, used whenever no usable tenant id is given.
    /// </summary>
    public const string OrganizationsTenant = "organizations";

    /// <summary>The URL of the consent page in the tenant of the calling account, for launching a browser.</summary>
    public static string BuildDesktopMenuUrl() => Build(OrganizationsTenant, WpfClientId);

    /// <summary>
    /// Only the tenant and client id come from the caller, and both are normalized. The redirect
    /// can only resolve to one of the two fixed callback URLs. For example, a null tenant and a
    /// null client give /organizations/adminconsent?client_id= followed by the API client id.
    /// </summary>
    public static string Build(string? tenantId, string? clientId = null, string? configuredRedirectUri = null) {
        var tenant = NormalizeTenant(tenantId);
        var client = string.IsNullOrWhiteSpace(clientId) ? ApiClientId : clientId.Trim();
        // The redirect has to be one of the known callback URLs rather than whatever host would serve.
        var redirect = ResolveRedirectUri(configuredRedirectUri);
        return $"https://login.microsoftonline.com/{Uri.EscapeDataString(tenant)}/adminconsent" +
               $"?client_id={Uri.EscapeDataString(client)}" +
               $"&redirect_uri={Uri.EscapeDataString(redirect)}";
    }

    /// <summary>
    /// Whether this is the beta Container App, judged by the value of <see cref="ContainerAppNameSetting"/>.
    /// </summary>
    public static bool IsBetaContainer(string? containerAppName) =>
        string.Equals(containerAppName?.Trim(), BetaContainerAppName, StringComparison.Ordinal);

    /// <summary>
    /// Uses the beta callback only when the configured redirect names the beta host and this is the beta
    /// container; anything else, including a container FQDN or a malformed value, falls back to the production callback.
    /// </summary>
    public static string ResolveRedirectUri(string? configuredRedirectUri, string? containerAppName = null) {
        // The container name is read from the environment only when the caller passes none, which
        // lets tests supply it directly.
        containerAppName ??= Environment.GetEnvironmentVariable(ContainerAppNameSetting);
        if (string.IsNullOrWhiteSpace(configuredRedirectUri)) return CallbackUrl;
        var configured = configuredRedirectUri.Trim();
        // A container FQDN or an App Service auth callback is never a registered consent redirect,
        // so either one is replaced by the production callback.
        if (configured.Contains("azurecontainerapps.io", StringComparison.OrdinalIgnoreCase)) return CallbackUrl;
        if (configured.Contains("/.auth/login/aad/callback", StringComparison.OrdinalIgnoreCase)) return CallbackUrl;
        if (!Uri.TryCreate(configured, UriKind.Absolute, out var uri)) return CallbackUrl;
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) return CallbackUrl;
        if (!string.Equals(uri.AbsolutePath.TrimEnd('/'), CallbackPath, StringComparison.OrdinalIgnoreCase)) return CallbackUrl;
        if (string.Equals(uri.Host, ProductionHost, StringComparison.OrdinalIgnoreCase)) return CallbackUrl;
        // Naming the beta host is not enough on its own. The beta callback is used only when this
        // process is also the beta container.
        if (string.Equals(uri.Host, BetaHost, StringComparison.OrdinalIgnoreCase) && IsBetaContainer(containerAppName)) {
            return BetaCallbackUrl;
        }
        return CallbackUrl;
    }

    /// <summary>
    /// Only a tenant id or the organizations endpoint. Any other
    /// value would aim the URL at a tenant chosen by whoever supplied it.
    /// </summary>
    public static string NormalizeTenant(string? tenantId) {
        if (string.IsNullOrWhiteSpace(tenantId)) return OrganizationsTenant;
        // Braces are removed so that "{GUID}" is accepted. A parsed id is re-emitted in "D" form,
        // lowercase with hyphens and no braces.
        var normalized = tenantId.Trim().Trim('{', '}');
        // "common" is mapped to organizations, so it never reaches the consent URL.
        if (string.Equals(normalized, OrganizationsTenant, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(normalized, "common", StringComparison.OrdinalIgnoreCase)) {
            return OrganizationsTenant;
        }
        return Guid.TryParse(normalized, out var tid) ? tid.ToString("D") : OrganizationsTenant;
    }
}
