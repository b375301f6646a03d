namespace Cards.Services;

using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;
using Calteto.Tools;

/// <summary>
/// Status bar updates for background document saves via the shared messenger.
/// </summary>
public sealed class MessengerSaveStatus : ISaveStatus
{
	/// <summary>
	/// Resolved on each report rather than once, so a replaced or absent scope sends nothing
	/// instead of failing.
	/// </summary>
	private readonly ILocator _loc;

	/// <summary>
	/// Builds the reporter from the locator.
	/// </summary>
	/// <param name="loc">Service locator.</param>
	public MessengerSaveStatus(ILocator loc) => _loc = loc;

	/// <inheritdoc />
	public void Report(string message, bool error) =>
		_loc.Current?.GetService<TMessenger>()?.Send(new StatusUpdateMessage { Description = message, Error = error });
}
