using System;
using System.Collections.Generic;

namespace DorriRio.Blazor;

/// <summary>
/// Restore targets for a replacement WebView host after a failed incident.
/// </summary>
public static class WebViewHostRestore
{
    /// <summary>Active view key, falling back to the host component type.</summary>
    public static string? Feature(
        string? componentTypeName,
        IReadOnlyDictionary<string, object?>? parameters)
    {
        // A FeatureKey parameter wins only when it is a non-blank string; any other value type
        // falls back to the component type name.
        if (parameters is not null &&
            parameters.TryGetValue("FeatureKey", out var key) &&
            key is string text &&
            !string.IsNullOrWhiteSpace(text))
            return text;

        if (!string.IsNullOrWhiteSpace(componentTypeName))
            return componentTypeName;

        return null;
    }

    /// <summary>
    /// Start path from the last visible navigation source: a relative path
    /// starting with '/' is accepted, an http(s) URL yields its path, the index
    /// document collapses to root, a query string is preserved, and anything
    /// else (other schemes, fragment-only, or empty) falls back to the current
    /// start path.
    /// </summary>
    public static string StartPath(string? lastSource, string? currentStartPath)
    {
        var fallback = string.IsNullOrWhiteSpace(currentStartPath)
            ? "/"
            : currentStartPath!;

        if (string.IsNullOrWhiteSpace(lastSource))
            return fallback;

        if (!Uri.TryCreate(lastSource, UriKind.Absolute, out var uri))
        {
            // Non-absolute input is accepted only as a rooted path, and is returned unchanged,
            // including any query or fragment.
            if (!lastSource.StartsWith('/'))
                return fallback;

            return lastSource;
        }

        // File, custom and other schemes are rejected so the replacement never resumes at a
        // non-web location.
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
            return fallback;

        var path = string.IsNullOrEmpty(uri.AbsolutePath) ? "/" : uri.AbsolutePath;
        if (string.Equals(path, "/index.html", StringComparison.OrdinalIgnoreCase))
            path = "/";

        if (string.IsNullOrEmpty(uri.Query))
            return path;

        // uri.Query keeps its leading '?', so plain concatenation yields a valid path; the
        // fragment is dropped.
        return path + uri.Query;
    }
}
