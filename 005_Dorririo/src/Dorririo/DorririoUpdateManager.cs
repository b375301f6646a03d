using Velopack;

namespace Dorririo;

/// <summary>
/// The program's Velopack update client, reading the release feed at <c>urlOrPath</c>.
/// </summary>
public class DorririoUpdateManager : UpdateManager {

	public DorririoUpdateManager( string urlOrPath ) : base( urlOrPath ) {
	}

}
