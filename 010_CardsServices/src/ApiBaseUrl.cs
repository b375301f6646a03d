using System;

namespace Cards.Services;

/// <summary>Chooses the HTTP API root from build type, runtime host, and optional user setting.</summary>
public static class ApiBaseUrl
{
    public const string Production = "https://api.service.example/api/";
    public const string LocalDebug = "https://localhost:7067/api/";

    /// <summary>
    /// Release builds never use Debug-only localhost. A site reached at localhost
    /// still uses the debug default; other hosts use a configured cloud URL or production.
    /// </summary>
    public static string Select(bool releaseBuild, string pageHost, string configuredUrl)
    {
        // Release builds check the configured URL and never fall back to the localhost default.
        if (releaseBuild)
        {
            return ReleaseUrl(configuredUrl);
        }
        // Debug builds served from any host other than localhost always use production, ignoring
        // the setting.
        if (!Cards.Documents.Authorization.TestAuthMode.IsLocalHost(pageHost))
        {
            return Production;
        }
        return string.IsNullOrWhiteSpace(configuredUrl)
            ? LocalDebug
            : configuredUrl;
    }

    private static string ReleaseUrl(string configuredUrl)
    {
        if (string.IsNullOrWhiteSpace(configuredUrl))
        {
            return Production;
        }
        var url = configuredUrl.Trim();
        // A configured URL that is not absolute or points at localhost is replaced by production.
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri parsed) ||
            Cards.Documents.Authorization.TestAuthMode.IsLocalHost(parsed.Host))
        {
            return Production;
        }
        return url;
    }
}
