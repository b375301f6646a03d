using Cards.Documents;

using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Cards.Services;

/// <summary>
/// A write that failed partway through: some notifications did save.
/// Carries the ones that did.
/// </summary>
public sealed class NotificationsPartlySavedException : HttpRequestException
{
	/// <summary>
	/// The status and message come from the failed response. Saved holds the notifications that the
	/// server reported as stored.
	/// </summary>
	public NotificationsPartlySavedException(
		string message,
		HttpStatusCode status,
		IReadOnlyList<CardsNotification> saved)
		: base(message, null, status)
	{
		Saved = saved;
	}

	public IReadOnlyList<CardsNotification> Saved { get; }
}
