using System.Collections.Generic;
using Velopack;

namespace Dorririo;

public static class PreviousReleaseSelector {

	/// <summary>The newest full release in the feed below <paramref name="current"/>, or null when there is none.</summary>
	public static VelopackAsset? PreviousFullRelease( IEnumerable<VelopackAsset>? assets, SemanticVersion? current ) {
		if ( assets == null || current == null ) return null;
		VelopackAsset? previous = null;
		foreach ( var asset in assets ) {
			if ( asset?.Version == null || asset.Type != VelopackAssetType.Full ) continue;
			if ( asset.Version >= current ) continue;
			if ( previous == null || asset.Version > previous.Version ) previous = asset;
		}
		return previous;
	}

}
