/*
 * Holds selection logic over a Velopack release feed and does no I/O. Select picks the newest full
 * release above the installed version and, when possible, a chain of deltas leading to it.
 * DecidePending tells ThisAppInfo what to do with a package already downloaded. Chain walks the
 * full releases in version order and requires each delta to build on exactly the version reached
 * so far. Any gap empties the chain, which UpdateSelection reads as taking the full package.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Velopack;

namespace Dorririo;

/// <summary>
/// What an update run has to do with a release that is already downloaded.
/// </summary>
public enum PendingUpdateAction {

	/// <summary>There is nothing pending.</summary>
	None,

	/// <summary>The pending release is not the newest one. Discard it once the newest is downloaded.</summary>
	Replace,

	/// <summary>The pending release is also the one the newest one was built from. Keep it and take the new one as a delta.</summary>
	KeepAsDeltaBase,

	/// <summary>The pending release is the one to offer.</summary>
	Apply
}

/// <summary>
/// Which package of a Velopack release feed an update run should take.
/// </summary>
public sealed class UpdateSelection {

	public UpdateSelection( VelopackAsset target, IReadOnlyList<VelopackAsset> deltas ) {
		Target = target ?? throw new ArgumentNullException( nameof( target ) );
		// A null delta list is treated as empty, so UsesFullPackage is true.
		Deltas = deltas ?? Array.Empty<VelopackAsset>();
	}

	/// <summary>The package the running install ends up with.</summary>
	public VelopackAsset Target { get; }

	/// <summary>
	/// The delta packages to apply, oldest first, each building on the one before it. Empty when
	/// a full package is taken instead.
	/// </summary>
	public IReadOnlyList<VelopackAsset> Deltas { get; }

	public bool UsesFullPackage => Deltas.Count == 0;

}

public static class UpdateFeedSelector {

	/// <summary>
	/// Chooses the package an update run should apply, or null when the feed holds no full
	/// release newer than <paramref name="current"/>.
	/// </summary>
	public static UpdateSelection? Select( IEnumerable<VelopackAsset>? assets, SemanticVersion? current ) {
		// An unknown installed version or a missing feed yields no selection.
		if ( assets == null || current == null ) return null;

		var fulls = new List<VelopackAsset>();
		var deltas = new List<VelopackAsset>();
		foreach ( var asset in assets ) {
			if ( asset?.Version == null ) continue; // notes and anything else without a version
			if ( asset.Type == VelopackAssetType.Full ) fulls.Add( asset );
			else if ( asset.Type == VelopackAssetType.Delta ) deltas.Add( asset );
		}

		VelopackAsset? target = null;
		foreach ( var full in fulls ) {
			// Only strictly newer full releases count, and the highest wins. For example,
			// installed 1.0.0 with full releases 0.9.0, 1.1.0 and 1.2.0 targets 1.2.0.
			if ( full.Version <= current ) continue;
			if ( target == null || full.Version > target.Version ) target = full;
		}
		if ( target == null ) return null;

		return new UpdateSelection( target, Chain( fulls, deltas, current, target ) );
	}

	/// <summary>
	/// Whether a downloaded release is older than the newest one the feed reports. An unknown
	/// version on either side never counts as superseded.
	/// </summary>
	public static bool PendingSuperseded( SemanticVersion? pending, SemanticVersion? newest )
		=> pending != null && newest != null && newest > pending;

	/// <summary>
	/// What a run should do with a release Velopack downloaded but has not applied, given the
	/// release the feed names. Feed-unavailable runs preserve pending packages because they may
	/// still be the package this install can reach.
	/// </summary>
	public static PendingUpdateAction DecidePending( SemanticVersion? pending, SemanticVersion? newest, string? pendingFileName, string? deltaBaseFileName, bool feedUnavailable ) {
		if ( pending == null ) return PendingUpdateAction.None;
		// An unreadable feed, or a pending release at least as new as the feed's newest, makes the
		// pending release the one to offer.
		if ( feedUnavailable || !PendingSuperseded( pending, newest ) ) return PendingUpdateAction.Apply;
		return SameFile( pendingFileName, deltaBaseFileName )
			? PendingUpdateAction.KeepAsDeltaBase
			: PendingUpdateAction.Replace;
	}

	private static bool SameFile( string? left, string? right ) {
		if ( string.IsNullOrEmpty( left ) || string.IsNullOrEmpty( right ) ) return false;
		// Only the file name parts are compared, ignoring case, so differing folders or letter
		// case still match.
		return string.Equals( Path.GetFileName( left ), Path.GetFileName( right ), StringComparison.OrdinalIgnoreCase );
	}

	/// <summary>
	/// The delta packages that take an install at <paramref name="current"/> to
	/// <paramref name="target"/>, in the order they are to be applied. Empty when the feed does
	/// not hold a complete chain from <paramref name="current"/> to <paramref name="target"/>.
	/// </summary>
	private static VelopackAsset[] Chain( List<VelopackAsset> fulls, List<VelopackAsset> deltas, SemanticVersion current, VelopackAsset target ) {
		var chain = new List<VelopackAsset>();
		var installed = current;
		// Example: installed 1.0.0, full releases 1.0.0, 1.1.0 and 1.2.0, deltas 1.1.0 and 1.2.0,
		// target 1.2.0. Delta 1.1.0 builds on full 1.0.0, which equals installed, then delta 1.2.0
		// builds on 1.1.0. The chain is [1.1.0, 1.2.0]. Without full 1.0.0 in the feed, the chain
		// is empty.
		foreach ( var full in Ordered( fulls ) ) {
			if ( full.Version <= current ) continue;
			if ( full.Version > target.Version ) continue;

			// The first delta with the same version is taken.
			VelopackAsset? step = null;
			foreach ( var delta in deltas )
				if ( delta.Version == full.Version ) {
					step = delta;
					break;
				}
			if ( step == null ) return Array.Empty<VelopackAsset>();

			// A delta is taken to build on the highest full release below its own version.
			VelopackAsset? built = null;
			foreach ( var candidate in fulls )
				if ( candidate.Version < full.Version && (built == null || candidate.Version > built.Version) )
					built = candidate;
			if ( built == null || built.Version != installed ) return Array.Empty<VelopackAsset>();

			chain.Add( step );
			installed = full.Version;
		}

		return installed == target.Version ? chain.ToArray() : Array.Empty<VelopackAsset>();
	}

	private static IEnumerable<VelopackAsset> Ordered( List<VelopackAsset> fulls ) {
		var ordered = new List<VelopackAsset>( fulls );
		// The copy is sorted, so the caller's list keeps its order.
		ordered.Sort( ( a, b ) => a.Version.CompareTo( b.Version ) );
		return ordered;
	}

}
