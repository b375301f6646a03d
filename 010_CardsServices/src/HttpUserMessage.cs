namespace Cards.Services;

using System.Net;
using System.Net.Sockets;

/// <summary>
/// Plain-language messages for HTTP failures shown to end users (modals, notifications).
/// </summary>
public static class HttpUserMessage
{
	/// <summary>
	/// Message shown when the server could not be reached.
	/// </summary>
	public const string Unreachable = "Couldn't reach the server.";
	/// <summary>
	/// Message shown when the server could not complete the request.
	/// </summary>
	public const string Failed = "The server couldn't complete the request.";

	/// <summary>
	/// True when the failure means we never reached the gateway (no HTTP status).
	/// </summary>
	public static bool IsUnreachable(Exception ex)
	{
		// Walks the inner exceptions because the socket error usually sits below
		// HttpRequestException.
		for (Exception? Ex = ex; Ex != null; Ex = Ex.InnerException)
		{
			if (Ex is SocketException Sock && Sock.SocketErrorCode is
				SocketError.ConnectionRefused or
				SocketError.TimedOut or
				SocketError.NetworkUnreachable or
				SocketError.HostUnreachable or
				SocketError.HostNotFound)
				return true;

			var Msg = Ex.Message ?? string.Empty;
			// Text patterns cover failures without a SocketException, such as browser fetch errors
			// and unlocalized resource keys.
			if (Msg.Contains("connection refused", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("actively refused", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("failed to fetch", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("NetworkError", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("ERR_CONNECTION_REFUSED", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("No connection could be made", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("net_http_", StringComparison.Ordinal))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Maps an HTTP status from our gateway / API to copy non-technical users understand.
	/// </summary>
	public static string ForStatus(HttpStatusCode status)
	{
		// A request timeout reads as unreachable, since the user should retry connectivity rather
		// than report a fault.
		return status switch
		{
			HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden =>
				"You are not authorized to do that.",
			_ when status == HttpStatusCode.RequestTimeout => Unreachable,
			_ => Failed,
		};
	}

	/// <summary>
	/// Short, safe default for arbitrary .NET exceptions when there is no HTTP status.
	/// </summary>
	public static string ForDisplay(Exception ex)
	{
		if (IsUnreachable(ex))
			return Unreachable;

		var Msg = ex.Message ?? string.Empty;
		// Raw resource keys mean unlocalized runtime text, which is replaced by the generic
		// message.
		if (Msg.Contains("Arg_", StringComparison.Ordinal) ||
			Msg.Contains("net_http_", StringComparison.Ordinal))
			return Failed;

		// Anything else shows the exception's own message, so callers must not pass exceptions
		// whose text is not for users.
		return string.IsNullOrWhiteSpace(Msg) ? Failed : Msg;
	}
}//end of HttpUserMessage class
