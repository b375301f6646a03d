using System;
using Microsoft.AspNetCore.Components;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Grid→cascade bridge: renders nothing; registers its grid with the cascaded open-edit
/// registry, moves the registration when the cascade changes and removes it on dispose.
/// </summary>
public class SylanexOpenEditsRegistration : ComponentBase, IDisposable
{
    SylanexOpenEdits? _registered;

    [CascadingParameter] public SylanexOpenEdits? OpenEdits { get; set; }
    [Parameter, EditorRequired] public ISylanexEditGrid Grid { get; set; } = null!;

    protected override void OnParametersSet()
    {
        // Re-rendering with the same registry leaves the registration unchanged, so the grid is
        // never added twice.
        if (ReferenceEquals(_registered, OpenEdits))
        {
            return;
        }
        // The grid is removed from the old registry before joining the new one; a null cascade
        // leaves it registered nowhere.
        _registered?.Remove(Grid);
        _registered = OpenEdits;
        _registered?.Add(Grid);
    }

    /// <summary>
    /// Dispose removes only from the registry last joined.
    /// </summary>
    public void Dispose() => _registered?.Remove(Grid);
}
