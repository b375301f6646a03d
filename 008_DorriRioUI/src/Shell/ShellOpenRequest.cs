using System;
using System.Collections.Generic;

namespace Dorririo.UI.Shell;

/// <summary>
/// Everything the shell needs to open (or refocus) one entry.
/// </summary>
public sealed class ShellOpenRequest
{
    /// <summary>Relative Blazor URL. No query string.</summary>
    required public string Route { get; init; }

    /// <summary>Tab header text.</summary>
    required public string Title { get; init; }

    /// <summary>
    /// Component rendered in the tab pane through DynamicComponent.
    /// </summary>
    public required Type ComponentType { get; init; }
    /// <summary>
    /// Root view model created in the tab's own scope; without it only namespace rules pick per-tab
    /// types.
    /// </summary>
    public Type? ViewModelType { get; init; }

    /// <summary>
    ///   Key used to find an entry that is already open. Defaults to
    ///   <see cref="Route"/>.
    /// </summary>
    public string? DedupeKey { get; init; }

    /// <summary>
    /// Route values as the Blazor router binds them.
    /// </summary>
    public Dictionary<string, object?>? RouteParameters { get; init; }

}
