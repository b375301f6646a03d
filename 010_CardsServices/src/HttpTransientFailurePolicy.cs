namespace Cards.Services;

using System.IO;
using System.Net.Http;

/// <summary>
/// Classifies failures that are safe to retry for idempotent requests (GET JSON, POST query/search).
/// </summary>
public static class HttpTransientFailurePolicy
{
	/// <summary>
	/// True for dropped connections while sending the request or reading the body.
	/// HTTP 5xx from Front Door / the gateway is handled by <see cref="HttpGatewayRetry.ExecuteAsync"/>.
	/// </summary>
	public static bool IsTransient(Exception ex)
	{
		// Checks every exception in the chain, since the socket error is often wrapped inside an
		// HttpRequestException.
		foreach (var Flat in FlattenExceptions(ex))
		{
			if (Flat is not (HttpRequestException or IOException))
				continue;
			var Msg = Flat.Message;
			// Matching is by message text, so localized or reworded runtime messages will not be
			// treated as transient.
			if (Msg.Contains("copying content to a stream", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("request was aborted", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("response ended prematurely", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("forcibly closed", StringComparison.OrdinalIgnoreCase) ||
				Msg.Contains("connection reset", StringComparison.OrdinalIgnoreCase))
				return true;
		}
		return false;
	}

	private static IEnumerable<Exception> FlattenExceptions(Exception ex)
	{
		// Aggregates are expanded through their inner exceptions, and the aggregate itself is
		// never yielded.
		if (ex is AggregateException Agg)
		{
			foreach (var Inner in Agg.Flatten().InnerExceptions)
			foreach (var Flat in FlattenExceptions(Inner))
				yield return Flat;
			yield break;
		}
		yield return ex;
		if (ex.InnerException != null)
			foreach (var Flat in FlattenExceptions(ex.InnerException))
				yield return Flat;
	}
}//end of HttpTransientFailurePolicy class
