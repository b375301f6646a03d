using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorririo.UI.Hosting;

/// <summary>
/// Native launch policy for the Blazor WebView hosts: the zoom setting and
/// hostile process-argument filtering.
/// </summary>
public static class WebViewHostOptions
{
    /// <summary>
    /// Fixed application zoom factor.
    /// </summary>
    public const double ZoomFactor = 1.0;

    /// <summary>
    /// WebView2's documented environment variable for extra browser-process command
    /// line arguments.
    /// </summary>
    public const string AdditionalBrowserArgumentsVariable = "WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS";

    /// <summary>
    /// Removes process options that must not reach the embedded browser:
    /// --disable-gpu and --force-device-scale-factor, the latter in both its
    /// attached (=value) and detached-value forms.
    /// </summary>
    public static string StripHostileBrowserArguments(string? arguments)
    {
        if (string.IsNullOrWhiteSpace(arguments))
            return "";

        // A null separator array splits on any whitespace, and RemoveEmptyEntries drops the gaps
        // that runs of spaces would leave.
        var tokens = arguments.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var safe = new List<string>(tokens.Length);
        for (var i = 0; i < tokens.Length; i++)
        {
            var token = tokens[i];
            if (IsDisableGpu(token))
                continue;
            if (IsForceDeviceScaleFactor(token))
            {
                // Swallow the detached-value form so its number is not mistaken for
                // an argument.
                if (!token.Contains('=', StringComparison.Ordinal)
                    && i + 1 < tokens.Length && !tokens[i + 1].StartsWith('-')) i++;
                continue;
            }
            safe.Add(token);
        }
        // Surviving tokens are rejoined with single spaces, so the original spacing is not
        // preserved even when nothing is removed.
        return string.Join(' ', safe);
    }

    /// <summary>
    /// Returns the safe argument string, or null when nothing remains.
    /// </summary>
    public static string? NormalizeBrowserArguments(string? arguments)
    {
        var safe = StripHostileBrowserArguments(arguments);
        // Empty becomes null so that callers can treat "no arguments" as unset rather than as an
        // empty string.
        return safe.Length == 0 ? null : safe;
    }

    /// <summary>
    /// Scrubs the browser-arguments environment variable of the current process,
    /// clearing it when nothing safe remains.
    /// </summary>
    public static void RemoveHostileBrowserArgumentsFromEnvironment()
    {
        var current = Environment.GetEnvironmentVariable(AdditionalBrowserArgumentsVariable);
        if (string.IsNullOrEmpty(current))
            return;

        var safe = StripHostileBrowserArguments(current);
        // An ordinal match means nothing was stripped and the spacing was already normalized, so
        // the variable is left as it was.
        if (string.Equals(safe, current, StringComparison.Ordinal))
            return;

        // Setting null deletes the variable instead of leaving it present but empty.
        Environment.SetEnvironmentVariable(AdditionalBrowserArgumentsVariable, safe.Length == 0 ? null : safe);
    }

    private static bool IsDisableGpu(string token) =>
        token.Equals("--disable-gpu", StringComparison.OrdinalIgnoreCase);

    private static bool IsForceDeviceScaleFactor(string token) =>
        token.Equals("--force-device-scale-factor", StringComparison.OrdinalIgnoreCase)
        || token.StartsWith("--force-device-scale-factor=", StringComparison.OrdinalIgnoreCase);
}
