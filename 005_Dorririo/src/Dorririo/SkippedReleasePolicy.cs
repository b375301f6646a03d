using System.Collections.Generic;

namespace Dorririo;

/// <summary>
/// Whether a release may be offered, asked about or passed over, from what the user chose before
/// (SkippedReleaseStore).
/// </summary>
public static class SkippedReleasePolicy {

	/// <summary>
	/// A release the user chose to download is offered. One they skipped, or the one they went back
	/// from, is asked about again only on a check they started; an unattended check passes it over.
	/// Any other release is asked about.
	/// </summary>
	public static SkippedUpdateAction Decide( IReadOnlyDictionary<string, SkippedUpdateAction> choices, string version, bool userInitiated ) {
		if ( choices == null || !choices.TryGetValue( version, out var choice ) ) return SkippedUpdateAction.Ask;
		if ( choice == SkippedUpdateAction.Download ) return SkippedUpdateAction.OfferNormally;
		return userInitiated ? SkippedUpdateAction.Ask : SkippedUpdateAction.Skip;
	}

	/// <summary>
	/// After the user declined the downloaded release, the feed check that follows asks no more
	/// about a release they have just answered.
	/// </summary>
	public static bool FeedCheckIsUserInitiated( bool userInitiated, bool pendingDeclined )
		=> userInitiated && !pendingDeclined;

}
