using System;
using System.Diagnostics;

namespace DorriRio;

/// <summary>
/// Opens the MCP connect landing page (web bundle) in the default browser.
/// </summary>
public static class McpConnectBrowser
{
    /// <summary>
    /// Fallback when no API base URL is available (production API origin + connect path).
    /// </summary>
    public const string ProductionConnectUrl = "https://api.product.example/api/McpConnect";

    public static string BuildUrl(string? apiBaseUrl)
    {
        // Any unusable base URL falls back to the production connect page instead of failing.
        if (!TryBuild(apiBaseUrl, out var url))
            return ProductionConnectUrl;

        return url;
    }

    public static ProcessStartInfo CreateStartInfo(string? apiBaseUrl) =>
        new(BuildUrl(apiBaseUrl)) { UseShellExecute = true };

    public static bool TryOpen(string? apiBaseUrl, out string url)
    {
        // Process.Start is passed in so the launch can be replaced without starting a browser.
        return TryOpen(apiBaseUrl, Process.Start, out url);
    }

    /// <summary>
    /// Launches the connect page using <paramref name="start"/>.
    /// </summary>
    internal static bool TryOpen(
        string? apiBaseUrl,
        Func<ProcessStartInfo, Process?> start,
        out string url)
    {
        // The URL is set before launching, so callers can show it even when opening fails.
        url = BuildUrl(apiBaseUrl);
        try
        {
            start(CreateStartInfo(apiBaseUrl));
            return true;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }

    static bool TryBuild(string? apiBaseUrl, out string url)
    {
        url = string.Empty;
        if (string.IsNullOrWhiteSpace(apiBaseUrl))
            return false;

        // Trailing slashes go first so a pasted "…/api/McpConnect/" still matches the suffix
        // checks.
        var trimmed = apiBaseUrl.Trim().TrimEnd('/');

        // Strip MCP HTTP endpoints if the user pasted the full URL.
        if (trimmed.EndsWith("/runtime/webhooks/mcp", StringComparison.OrdinalIgnoreCase))
            trimmed = trimmed[..^"/runtime/webhooks/mcp".Length];
        else if (trimmed.EndsWith("/api/McpConnect", StringComparison.OrdinalIgnoreCase))
            trimmed = trimmed[..^"/api/McpConnect".Length];

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri))
            return false;

        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            return false;

        if (string.IsNullOrEmpty(uri.Host))
            return false;

        var origin = new UriBuilder(uri.Scheme, uri.Host, uri.Port).Uri.GetLeftPart(UriPartial.Authority).TrimEnd('/');
        if (origin.Length == 0)
            return false;

        url = origin + "/api/McpConnect";

        return true;
    }

}
