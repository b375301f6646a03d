using System;

namespace Dorririo;

/// <summary>
/// Whether a release may be offered, given what the user turned down before.
/// </summary>
public static class SkippedReleasePolicy {

	/// <summary>
	/// A release the user skipped or went back from is passed over by a check they did not ask
	/// for; a check they asked for asks them again. Any other release is downloaded as usual.
	/// </summary>
	public static SkippedUpdateAction Decide( SkippedReleaseRecord? record, string? version, bool userInitiated ) {
		if ( record == null || string.IsNullOrEmpty( version ) ) return SkippedUpdateAction.Download;
		if ( !Same( record.SkippedVersion, version ) && !Same( record.LeftVersion, version ) ) return SkippedUpdateAction.Download;
		return userInitiated ? SkippedUpdateAction.Ask : SkippedUpdateAction.Skip;
	}

	/// <summary>
	/// Once the user declined the downloaded release, the rest of that check no longer counts as
	/// asked for: they are not asked twice in one check.
	/// </summary>
	public static bool FeedCheckIsUserInitiated( bool userInitiated, bool pendingDeclined )
		=> userInitiated && !pendingDeclined;

	private static bool Same( string? left, string right )
		=> string.Equals( left, right, StringComparison.OrdinalIgnoreCase );

}
