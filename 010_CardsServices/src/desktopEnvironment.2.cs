namespace Cards.Services;

using System.Text.Json;

/// <summary>
/// Where a selectable desktop environment list entry comes from.
/// </summary>
public enum DesktopEnvironmentSource
{
	/// <summary>
	/// An environment on this device, configured in the app config file.
	/// </summary>
	Local,
	/// <summary>
	/// An environment the server offers the current user after sign in.
	/// </summary>
	ServerOffered
}

/// <summary>
/// One selectable desktop environment: a display name plus where it came from.
/// </summary>
/// <param name="Name">Display name.</param>
/// <param name="Source">Where the entry came from.</param>
public readonly record struct DesktopEnvironmentChoice(string Name, DesktopEnvironmentSource Source);
