namespace Dorririo.UI.Shell;

/// <summary>
/// Keeps the browser URL bar aligned with Dorririo internal routes.
/// </summary>
public interface IShellUrlSync
{
    /// <summary>True while applying a route from Blazor (avoid re-navigation loops).</summary>
    bool IsApplying { get; }

    /// <summary>Updates the address bar without adding history noise.</summary>
    void SetUrl(string route);

    /// <summary>
    /// True when <paramref name="location"/> is an internal Dorririo URL being ignored.
    /// </summary>
    bool IgnoreLocationChange(string location);
}
