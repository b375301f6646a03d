namespace Cards.Services;

/// <summary>Where the desktop app's environment choice came from.</summary>
public enum DesktopEnvironmentSource
{
	/// <summary>
	/// Ordered from an explicit choice down to build defaults.
	/// </summary>
	CommandLine,
	EnvironmentVariable,
	DebugDefault,
	ProductionDefault
}
