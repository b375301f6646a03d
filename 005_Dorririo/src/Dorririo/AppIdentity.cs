namespace DorriRio;

/// <summary>
/// Canonical Dorririo AppUserModelID.
/// </summary>
internal static class AppIdentity
{
	/// <summary>
	/// The release id doubles as the canonical id, so changing it changes the identity every build
	/// reports.
	/// </summary>
	public const string ReleaseAppUserModelId = "app.Sylanex.Dorririo";
	public const string DebugAppUserModelId = "app.Sylanex.Dorririo.Debug";

	// Canonical id IS the release id.
	public const string AppUserModelId = ReleaseAppUserModelId;
}
