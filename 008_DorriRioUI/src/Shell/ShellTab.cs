namespace Dorririo.UI.Shell;

/// <summary>
/// One in-shell document. Either a fixed feature surface or a document opened from a URI route.
/// </summary>
public sealed class ShellTab
{
    /// <summary>
    /// The grid state passed in is changed here: its Title is set to the tab's title.
    /// </summary>
    public ShellTab(string route, string title, Type componentType, string? dedupeKey,
        object? viewModel, TabGridState gridState, ShellTabScope scope,
        Dictionary<string, object?> parameters)
    {
        // A fresh GUID is made per tab, so two tabs on the same route still have different
        // instance ids.
        InstanceId = Guid.NewGuid().ToString("N");
        Route = route;
        Title = title;
        ComponentType = componentType;
        // An empty key is stored as null, so tabs with no key, such as purchase orders, never
        // count as duplicates.
        DedupeKey = string.IsNullOrEmpty(dedupeKey) ? null : dedupeKey;
        ViewModel = viewModel;
        GridState = gridState;
        gridState.Title = title;
        Scope = scope;
        Parameters = parameters;
    }

    /// <summary>Identity of the tab.</summary>
    public string InstanceId { get; }

    /// <summary>The URI the tab was opened from.</summary>
    public string Route { get; }

    public string Title { get; }

    public Type ComponentType { get; }

    public string? DedupeKey { get; }

    public object? ViewModel { get; }
    public TabGridState GridState { get; }
    public ShellTabScope Scope { get; }

    /// <summary>The component's construction parameters.</summary>
    public Dictionary<string, object?> Parameters { get; }

    /// <summary>
    /// PO routes carry no dedupe key; see <see cref="ShellRoutes.DedupeKey"/>.
    /// </summary>
    public bool IsPurchaseOrder => DedupeKey is null && Route.StartsWith("po/", StringComparison.OrdinalIgnoreCase);
}
