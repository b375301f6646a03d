using System;

namespace Dorririo.UI.Shell
{
    /// <summary>Resolves shell-header External ">>" destinations. The MCP Connect endpoint follows the configured API base so it tracks the same environment the app talks to.</summary>
    public static class ShellExternalLinks
    {
        /// <summary>The production MCP Connect endpoint; the fallback when no usable API base is configured.</summary>
        public const string ProductionMcpConnectUrl = "https://api.dorririo.app/api/McpConnect";

        /// <summary>The MCP Connect endpoint for the configured API base URL. Known API suffixes are stripped and only the origin carries over, since the Connect page is served at the API's own origin.</summary>
        public static string McpConnectUrl(string apiBaseUrl)
        {
            if (string.IsNullOrWhiteSpace(apiBaseUrl)) return ProductionMcpConnectUrl;

            string candidate = apiBaseUrl.Trim().TrimEnd('/');
            // At most one known suffix is stripped; any other path is dropped later when only the
            // origin is kept.
            if (candidate.EndsWith("/runtime/webhooks/mcp", StringComparison.OrdinalIgnoreCase))
                candidate = candidate.Substring(0, candidate.Length - "/runtime/webhooks/mcp".Length);
            else if (candidate.EndsWith("/api/McpConnect", StringComparison.OrdinalIgnoreCase))
                candidate = candidate.Substring(0, candidate.Length - "/api/McpConnect".Length);

            // Anything that is not an absolute http or https URL with a host falls back to
            // production.
            if (!Uri.TryCreate(candidate, UriKind.Absolute, out Uri baseUri)) return ProductionMcpConnectUrl;
            if (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps) return ProductionMcpConnectUrl;
            if (string.IsNullOrEmpty(baseUri.Host)) return ProductionMcpConnectUrl;

            // Origin only (scheme://host[:port]).
            string origin = new UriBuilder(baseUri.Scheme, baseUri.Host, baseUri.Port).Uri.GetLeftPart(UriPartial.Authority).TrimEnd('/');
            return origin.Length > 0 ? origin + "/api/McpConnect" : ProductionMcpConnectUrl;
        }
    }
}
