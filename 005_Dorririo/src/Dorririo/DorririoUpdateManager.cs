using Velopack;

namespace Dorririo;

/// <summary>
/// The program's Velopack update manager on its feed. It may install a lower version, which going
/// back one version needs.
/// </summary>
public class DorririoUpdateManager : UpdateManager {

	public DorririoUpdateManager( string urlOrPath )
		: base( urlOrPath, new UpdateOptions { AllowVersionDowngrade = true } ) {
	}

}
