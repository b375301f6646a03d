/*
 * Exposes the package version, in three parts, through IAppVersionService.
 */
using System;
using Calteto.Repository;

namespace Dorririo;

public class WPFAppVersion : IAppVersionService {
	public string Version {
		get { return GetVersion().ToString( 3 ); }
	}

	public Version GetVersion() {
		return ThisAppInfo.GetPackageVersion();
	}
}
