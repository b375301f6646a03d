/*
 * Shows and edits one work scope, chosen by the route's ScopeId, through the injected
 * WorkScopeDetailViewModel, which handles loading, saving and the busy and error state.
 * OnInitializedAsync records the id and loads it unless the view model already holds that scope.
 * OnParametersSetAsync reloads only when the route id differs, ignoring case, from the id last
 * loaded. The render tree cascades the view model and draws a toolbar with Save, Refresh and a
 * busy spinner above a panel. That panel shows the scope's fields, or else a load error with
 * Retry, or else a loading message, in that order of priority.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

// Detail page for a single work scope.
[Authorize]
[Route("/scope/{ScopeId}")]
public class WorkScopeDetailPage : InjectedViewModelComponentBase<WorkScopeDetailViewModel>
{
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    [Parameter] public string? ScopeId { get; set; }

    // Route id the page last loaded for, so a reused page reloads when only ScopeId changes.
    private string? _shownScopeId;

    protected override async Task OnInitializedAsync()
    {
        // Set before any load so the OnParametersSetAsync that Blazor runs after initialization
        // finds a match and does not load the same scope a second time.
        _shownScopeId = ScopeId;
        // Skip the initial load if the cascaded VM already holds this scope.
        if (VM.Scope is not null && string.Equals(VM.ScopeId, ScopeId, StringComparison.OrdinalIgnoreCase))
            return;
        // Reached when the view model has no scope yet or holds a different one; for example, if
        // VM.ScopeId is "A2" and the route says "A1", the page loads A1.
        await VM.LoadAsync(ScopeId);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs the base lifecycle first, so any work it does in its own parameter handling comes
        // before the id check.
        await base.OnParametersSetAsync();
        // Handles navigation that reuses this component instance. For example, going from
        // /scope/A1 to /scope/a1 does nothing, while going to /scope/A2 records A2 and reloads.
        if (string.Equals(_shownScopeId, ScopeId, StringComparison.OrdinalIgnoreCase))
            return;
        _shownScopeId = ScopeId;
        await VM.LoadAsync(ScopeId);
    }

    /// <summary>
    /// The Save button is disabled while the view model is busy or has no scope, so a click only
    /// reaches this method once a scope is loaded.
    /// </summary>
    private Task Save() => VM.SaveAsync();

    /// <summary>
    /// Refresh and Retry both reload by the current route id rather than by the view model's id, so
    /// they fetch the scope the URL names.
    /// </summary>
    private Task Refresh() => VM.LoadAsync(ScopeId);

    private Task Retry() => VM.LoadAsync(ScopeId);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Scope Detail")));
        builder.CloseComponent();

        builder.OpenComponent<CascadingValue<WorkScopeDetailViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            // Sequence numbers start again at 0 here because each RenderFragment builds its own
            // frame sequence, separate from the outer builder.
            content.OpenComponent<MudToolBar>(0);
            content.AddComponentParameter(1, "Dense", true);
            content.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
            content.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolbar);
            content.CloseComponent();

            content.OpenComponent<MudPaper>(4);
            content.AddComponentParameter(5, "Class", "pa-4 ma-2");
            content.AddAttribute(6, "ChildContent", (RenderFragment)RenderScope);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", SaveIcon);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(3, "Title", "Save");
        builder.AddComponentParameter(4, "AriaLabel", "Save");
        // Evaluated on every render, so the button turns back on after the view model clears
        // IsBusy and this toolbar fragment runs again.
        builder.AddComponentParameter(5, "Disabled", VM.IsBusy || VM.Scope is null);
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(6);
        builder.AddComponentParameter(7, "Icon", RefreshIcon);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
        builder.AddComponentParameter(9, "Title", "Refresh");
        builder.CloseComponent();

        // MudSpacer takes up the free width, which pushes the busy spinner to the right end of the
        // toolbar.
        builder.OpenComponent<MudSpacer>(10);
        builder.CloseComponent();

        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(11);
            builder.AddComponentParameter(12, "Indeterminate", true);
            builder.AddComponentParameter(13, "Size", Size.Small);
            builder.AddComponentParameter(14, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    private void RenderScope(RenderTreeBuilder builder)
    {
        // Read once into a local so that every closure below works on the same scope object that
        // was present when this fragment rendered.
        var scope = VM.Scope;
        if (scope is not null)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, scope.Number)));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(4);
            builder.AddComponentParameter(5, "Typo", Typo.body2);
            builder.AddComponentParameter(6, "Class", "mud-text-secondary");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(8, "Job Scope: ");
                text.AddContent(9, scope.JobScopeNumber);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(10);
            builder.AddComponentParameter(11, "Label", "Description");
            builder.AddComponentParameter(12, "Lines", 4);
            builder.AddComponentParameter(13, "Class", "mt-4");
            builder.AddComponentParameter(14, "Value", scope.Description);
            // Each edit is written straight into the scope object held by the view model; nothing
            // is sent anywhere until Save calls SaveAsync.
            builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => scope.Description = value));
            builder.CloseComponent();
            return;
        }

        // Checked only when there is no scope, so a loaded scope always takes priority over a
        // leftover error message.
        if (!string.IsNullOrEmpty(VM.LoadError))
        {
            builder.OpenElement(16, "div");
            // The alert role makes assistive technology announce the error when it appears.
            builder.AddAttribute(17, "role", "alert");

            builder.OpenComponent<MudText>(18);
            builder.AddComponentParameter(19, "Typo", Typo.body2);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, VM.LoadError)));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(22);
            builder.AddComponentParameter(23, "Class", "mt-3");
            builder.AddComponentParameter(24, "Variant", Variant.Outlined);
            builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Retry));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, "Retry")));
            builder.CloseComponent();

            builder.CloseElement();
            return;
        }

        // Used whenever there is neither a scope nor an error message, including while the first
        // load is still running.
        builder.OpenComponent<MudText>(28);
        builder.AddComponentParameter(29, "Typo", Typo.body2);
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, "Loading scope...")));
        builder.CloseComponent();
    }
}
