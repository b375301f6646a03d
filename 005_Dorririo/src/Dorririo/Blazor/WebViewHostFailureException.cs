using System;

namespace DorriRio.Blazor;

/// <summary>
/// Raised from the desktop WebView2 dispatcher so the view shell's guard stops
/// the app cleanly instead of letting WebView2 stop it from a background thread.
/// </summary>
public sealed class WebViewHostFailureException : Exception
{
    WebViewHostFailureException(string message) : base(message)
    {
    }

    public static WebViewHostFailureException ForProcess(
        WebViewProcessKind kind,
        WebViewProcessReason reason,
        string? feature,
        int? exitCode)
    {
        // Blank or whitespace-only feature names are left out entirely; others are trimmed so the
        // message has no stray spaces.
        var where = string.IsNullOrWhiteSpace(feature) ? "" : $" on {feature!.Trim()}";
        var exit = exitCode is { } code ? $", exit {code}" : "";
        return new WebViewHostFailureException(
            $"WebView2 {kind} ({reason}){where}{exit}.");
    }

    public static WebViewHostFailureException ForSurface(
        WebViewSurfaceSignal signal,
        string? feature)
    {
        var where = string.IsNullOrWhiteSpace(feature) ? "" : $" on {feature!.Trim()}";
        return new WebViewHostFailureException($"WebView2 surface lost ({signal}){where}.");
    }

    /// <summary>
    /// Takes raw integers for kind and reason values that do not map to the known enums, so they
    /// still appear in the message.
    /// </summary>
    public static WebViewHostFailureException ForUnknown(int kind, int reason, string? feature)
    {
        var where = string.IsNullOrWhiteSpace(feature) ? "" : $" on {feature!.Trim()}";
        return new WebViewHostFailureException($"WebView2 process failed (kind {kind}, reason {reason}){where}.");
    }
}
