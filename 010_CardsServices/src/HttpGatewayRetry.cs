namespace Cards.Services;

using System.Net;

/// <summary>
/// Retries a read on transient Front Door / gateway errors.
/// </summary>
public static class HttpGatewayRetry
{
	/// <summary>
	/// Delays before each retry after the first attempt: about 0.5s, then about 1.5s.
	/// </summary>
	public static readonly TimeSpan[] Backoff =
	{
		TimeSpan.FromMilliseconds(500),
		TimeSpan.FromMilliseconds(1500),
	};

	/// <summary>
	/// Gets the number of retries allowed after the first attempt.
	/// </summary>
	public static int ExtraAttempts => Backoff.Length;

	/// <summary>
	/// Returns true for blips where repeating the same GET (no body) is safe.
	/// </summary>
	public static bool IsTransientStatus(HttpStatusCode status) =>
		status == HttpStatusCode.BadGateway ||
		status == HttpStatusCode.ServiceUnavailable ||
		status == HttpStatusCode.GatewayTimeout;

	/// <summary>
	/// Runs a request, repeating it at most <see cref="ExtraAttempts"/> extra times while
	/// <see cref="IsTransientStatus"/> holds for its status.
	/// </summary>
	/// <param name="send">The send.</param>
	/// <param name="delay">The delay.</param>
	/// <returns>A Task containing the HttpResponseMessage.</returns>
	public static async Task<HttpResponseMessage> ExecuteAsync(
		Func<Task<HttpResponseMessage>> send,
		Func<TimeSpan, Task>? delay = null)
	{
		// The delay can be swapped so tests run without waiting for real time.
		delay ??= span => Task.Delay(span);
		HttpResponseMessage? last = null;
		for (var attempt = 0; ; attempt++)
		{
			// Disposes the previous transient response before resending, so at most one response
			// is alive and the caller owns the one returned.
			last?.Dispose();
			last = await send();
			// Three sends in total; the last response is returned even when still transient, so
			// callers have to check its status.
			if (!IsTransientStatus(last.StatusCode) || attempt >= ExtraAttempts)
				return last;
			// Index attempt is always within Backoff, since attempt is below ExtraAttempts here.
			await delay(Backoff[attempt]);
		}
	}
}//end of HttpGatewayRetry class
