/*
 * Classifies exceptions by walking each one found inside the given exception. HTTP request errors
 * are tested by error kind and status code, socket errors by error code, and I/O errors by message
 * text against a fixed list of resolver and connection phrases. TryHandle builds on
 * IsConnectionProblem: when that returns true, it traces a warning and passes UnreachableMessage
 * to the optional callback, and callers still decide what to do with the original exception.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;

namespace Cards.Graph;

/// <summary>
/// Classifies transport failures (offline / DNS) during Microsoft sign-in and
/// provides one user-facing message so the app can alert without masking the
/// underlying error.
/// </summary>
public static class SignInConnectionPolicy
{
    public const string UnreachableMessage =
        "Can't reach Microsoft sign-in. Check your internet connection and try again.";

    /// <summary>
    /// True when the failure is transport-level — the device cannot reach
    /// Microsoft Identity / sign-in hosts rather than an OAuth/MSAL cause.
    /// </summary>
    public static bool IsConnectionProblem(Exception? ex)
    {
        // A top-level MsalUiRequiredException is never treated as a connection problem, even when
        // it wraps a network failure.
        if (ex is null || ex is Microsoft.Identity.Client.MsalUiRequiredException)
        {
            return false;
        }

        foreach (var inner in Flatten(ex))
        {
            if (inner is Microsoft.Identity.Client.MsalUiRequiredException)
            {
                // Skipping a nested UI-required exception still lets its own inner exceptions be
                // checked, because Flatten yields them as separate items.
                continue;
            }

            if (inner is HttpRequestException http && IsTransportFailure(http))
            {
                return true;
            }

            if (inner is SocketException socket && IsNetworkSocket(socket))
            {
                return true;
            }

            if (inner is IOException && LooksLikeNetworkFailure(inner.Message))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Logs offline/DNS failures and shows one calm message. Returns true when handled.
    /// </summary>
    public static bool TryHandle(Exception? ex, Action<string>? showMessage)
    {
        if (!IsConnectionProblem(ex))
        {
            return false;
        }

        // IsConnectionProblem returned true, so ex is not null here.
        Trace.TraceWarning("Microsoft sign-in unreachable: {0}", ex!.Message);

        // With no callback, the failure is still traced and reported as handled.
        showMessage?.Invoke(UnreachableMessage);
        return true;
    }

    private static bool IsTransportFailure(HttpRequestException http)
    {
        switch (http.HttpRequestError)
        {
            case HttpRequestError.NameResolutionError:
            case HttpRequestError.ConnectionError:
            case HttpRequestError.SecureConnectionError:
            case HttpRequestError.ProxyTunnelError:
                return true;
        }

        // A status of 400 or above means the host answered, so a 401 returns false even if the
        // message text matches; no status, or one below 400, falls through to the message check.
        if (http.StatusCode is { } code && (int)code >= 400)
        {
            return false; // HTTP error from a reachable host → auth/protocol path
        }

        return LooksLikeNetworkFailure(http.Message);
    }

    private static bool IsNetworkSocket(SocketException socket)
    {
        switch (socket.SocketErrorCode)
        {
            case SocketError.NetworkDown:
            case SocketError.NetworkUnreachable:
            case SocketError.ConnectionAborted:
            case SocketError.ConnectionReset:
            case SocketError.TimedOut:
            case SocketError.ConnectionRefused:
            case SocketError.HostUnreachable:
            case SocketError.HostNotFound:
            case SocketError.TryAgain:
            case SocketError.NoData:
                return true;
        }

        return LooksLikeNetworkFailure(socket.Message);
    }

    private static bool LooksLikeNetworkFailure(string? message)
    {
        // Null or empty text never counts as a network failure.
        if (string.IsNullOrEmpty(message))
        {
            return false;
        }

        // Each phrase is a case-insensitive substring check, so a message containing "Connection
        // refused" anywhere in it matches.
        return message.Contains("No such host is known", StringComparison.OrdinalIgnoreCase)
               || message.Contains("Name or service not known", StringComparison.OrdinalIgnoreCase)
               || message.Contains("nodename nor servname provided", StringComparison.OrdinalIgnoreCase)
               || message.Contains("Temporary failure in name resolution", StringComparison.OrdinalIgnoreCase)
               || message.Contains("getaddrinfo", StringComparison.OrdinalIgnoreCase)
               || message.Contains("network is unreachable", StringComparison.OrdinalIgnoreCase)
               || message.Contains("Connection refused", StringComparison.OrdinalIgnoreCase)
               || message.Contains("A connection attempt failed", StringComparison.OrdinalIgnoreCase)
               || message.Contains("forcibly closed", StringComparison.OrdinalIgnoreCase)
               || message.Contains("Unable to connect", StringComparison.OrdinalIgnoreCase);
    }

    private static IEnumerable<Exception> Flatten(Exception ex)
    {
        // The aggregate itself is not yielded. agg.Flatten() unwraps nested aggregates and each
        // leaf is walked in turn, so an AggregateException holding an HttpRequestException that
        // wraps a SocketException yields the HttpRequestException and then the SocketException.
        if (ex is AggregateException agg)
        {
            foreach (var inner in agg.Flatten().InnerExceptions)
            {
                foreach (var nested in Flatten(inner))
                {
                    yield return nested;
                }
            }

            yield break;
        }

        yield return ex;
        if (ex.InnerException is { } inner2)
        {
            foreach (var nested in Flatten(inner2))
            {
                yield return nested;
            }
        }
    }
}
