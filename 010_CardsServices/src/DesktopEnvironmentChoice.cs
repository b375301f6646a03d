namespace Cards.Services;

using System.Text.Json;

/// <summary>
/// One selectable desktop environment: a display name plus where it came from.
/// </summary>
/// <param name="Name">Display name.</param>
/// <param name="Source">Where the entry came from.</param>
public readonly record struct DesktopEnvironmentChoice(string Name, DesktopEnvironmentSource Source);
