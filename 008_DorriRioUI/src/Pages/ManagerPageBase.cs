/*
 * Gives manager pages one initialization path: the inherited initialization runs first, then the
 * subclass's load action. Refresh reruns that load, and Save runs the save action. A static helper
 * renders the small toolbar spinner only while busy.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components;

namespace Dorririo.UI.Pages;

/// <summary>
/// Shared scaffolding for the standard "manager" admin pages: an injected
/// ViewModel, a base initialization step followed by the load action, a
/// toolbar (Save / Refresh / spacer / busy indicator), and a Paper container.
/// Subclasses supply the page title, the inner content, and wire their
/// toolbar handlers to <see cref="RefreshAsync"/> and <see cref="SaveAsync"/>.
/// </summary>
public abstract class ManagerPageBase<TViewModel> : InjectedViewModelComponentBase<TViewModel>
    where TViewModel : class
{
    /// <summary>The action to run when the initial load completes. Typically
    /// the ViewModel's LoadAsync invocation.</summary>
    protected abstract Func<Task> LoadAction { get; }

    /// <summary>The action to run on Save.</summary>
    protected abstract Func<Task> SaveAction { get; }

    protected override async Task OnInitializedAsync()
    {
        // Awaiting the base step first means loading starts only after the inherited
        // initialization has fully completed.
        await base.OnInitializedAsync();
        await LoadAction();
    }

    /// <summary>Refresh entry point for the toolbar Refresh button.</summary>
    protected Task RefreshAsync() => LoadAction();

    /// <summary>Save entry point for the toolbar Save button.</summary>
    protected Task SaveAsync() => SaveAction();

    /// <summary>The trailing spinner shown on the right of the page's
    /// toolbar while the ViewModel is busy.</summary>
    protected static RenderFragment BusyIndicator(bool isBusy) => builder =>
    {
        // When not busy, the fragment emits nothing, so the toolbar shows no spinner and reserves
        // no space.
        if (!isBusy) return;
        // Sequence numbers 0–3 are fixed literals, which Blazor's render diffing relies on to
        // match this markup across renders.
        builder.OpenComponent<MudProgressCircular>(0);
        builder.AddAttribute(1, "Indeterminate", true);
        builder.AddAttribute(2, "Size", Size.Small);
        builder.AddAttribute(3, "Class", "mr-2");
        builder.CloseComponent();
    };
}
