/*
 * Decides whether an exception means the update feed could not be reached from this machine.
 * IsUnreachable walks the exception, its inner-exception chain and any aggregate contents through
 * Flatten, and returns true at the first item that matches. An item matches when it has one of a
 * set of HttpRequestError or SocketError codes, is a timeout or task cancellation, or carries a
 * message containing a known network-failure phrase. DefaultUpdateUrl holds the default feed
 * address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Cards.Services;

/// <summary>
/// Shared rules for update feeds.
/// </summary>
public static class UpdateFeedPolicy
{
    public const string DefaultUpdateUrl = "https://get.updates.example";

    /// <summary>
    /// True when the failure means the update feed could not be reached from this machine.
    /// </summary>
    public static bool IsUnreachable(Exception? ex)
    {
        // A null exception is never treated as unreachable.
        if (ex == null)
            return false;

        foreach (var item in Flatten(ex))
        {
            if (item is HttpRequestException httpEx)
            {
                switch (httpEx.HttpRequestError)
                {
                    case HttpRequestError.NameResolutionError:
                    case HttpRequestError.ConnectionError:
                    case HttpRequestError.SecureConnectionError:
                    case HttpRequestError.ProxyTunnelError:
                    case HttpRequestError.ResponseEnded:
                        return true;
                    default:
                        // Other HttpRequestError values, such as Unknown, fall back to matching
                        // the message text.
                        if (LooksLikeNetworkFailure(httpEx.Message))
                            return true;
                        break;
                }
            }

            if (item is SocketException socketEx)
            {
                switch (socketEx.SocketErrorCode)
                {
                    case SocketError.NetworkDown:
                    case SocketError.NetworkUnreachable:
                    case SocketError.ConnectionAborted:
                    case SocketError.ConnectionReset:
                    case SocketError.NotConnected:
                    case SocketError.Shutdown:
                    case SocketError.TimedOut:
                    case SocketError.ConnectionRefused:
                    case SocketError.HostUnreachable:
                    case SocketError.HostNotFound:
                    case SocketError.TryAgain:
                    case SocketError.NoData:
                        return true;
                    default:
                        if (LooksLikeNetworkFailure(socketEx.Message))
                            return true;
                        break;
                }
            }

            // Any TaskCanceledException counts, whether it comes from an HttpClient timeout or
            // from caller cancellation.
            if (item is TimeoutException or TaskCanceledException)
                return true;

            // An IOException counts only when its message matches a network phrase.
            if (item is IOException ioEx && LooksLikeNetworkFailure(ioEx.Message))
                return true;
        }

        return false;
    }

    private static bool LooksLikeNetworkFailure(string? message)
    {
        if (string.IsNullOrEmpty(message))
            return false;

        // Case-insensitive substring checks for phrases used in name-resolution and connection
        // errors on different platforms.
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

    /// <summary>
    /// An AggregateException is not yielded itself; each flattened inner exception is recursed. Any
    /// other exception yields itself and then its inner chain, e.g. an HttpRequestException
    /// wrapping a SocketException yields the outer exception and then the socket one.
    /// </summary>
    private static IEnumerable<Exception> Flatten(Exception ex)
    {
        if (ex is AggregateException aggregate)
        {
            foreach (var inner in aggregate.Flatten().InnerExceptions)
            {
                foreach (var nested in Flatten(inner))
                    yield return nested;
            }
        }
        else
        {
            yield return ex;
            if (ex.InnerException != null)
            {
                foreach (var nested in Flatten(ex.InnerException))
                    yield return nested;
            }
        }
    }
}
