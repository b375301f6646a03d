/*
 * Renders an authorized page at /scopes that loads data through VM when it starts, then shows a
 * toolbar above a sortable two-column grid of WorkScope rows. The grid rows come from VM.Scopes.
 * BuildRenderTree wraps the body in a fixed cascading value of VM and splits the markup into
 * nested render fragments: toolbar items, paper content and grid columns. Save and Refresh forward
 * to VM.SaveAsync and VM.LoadAsync. The Save button's enabled state and the busy spinner are read
 * from VM on every render.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/scopes")]
public class ScopesPage : InjectedViewModelComponentBase<ScopeManagerViewModel>
{
    /// <summary>
    /// Icon markup handed to MudIconButton. SettingsPage declares the same two strings separately,
    /// so editing one copy does not change the other page.
    /// </summary>
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// Called by Blazor when the component is first initialised.
    /// Kick off the data load as early as possible.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // If this load does not finish at once, Blazor renders the page while the await is pending
        // and again when it completes. The first render therefore shows whatever VM holds before
        // loading ends.
        await VM.LoadAsync();
    }

    private Task Save() => VM.SaveAsync();
    /// <summary>
    /// Refresh reuses the same load that initialisation runs. Returning the task lets the event
    /// callback await it.
    /// </summary>
    private Task Refresh() => VM.LoadAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Scope Manager")));
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n\r\n");
        // IsFixed true gives descendants VM without change tracking, so swapping in another
        // instance after the first render would not reach them.
        builder.OpenComponent<CascadingValue<ScopeManagerViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each render fragment numbers its frames from 0 in its own builder. The numbers must stay
    /// constant per position so Blazor's diff can match frames between renders.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolBarItems);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n    ");
        builder.OpenComponent<MudPaper>(5);
        builder.AddComponentParameter(6, "Class", "pa-4 ma-2");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPaperContent);
        builder.CloseComponent();
    }

    private void RenderToolBarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", SaveIcon);
        // Passing this as receiver routes the click through this component's event handling.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(3, "Title", "Save");
        builder.AddComponentParameter(4, "AriaLabel", "Save");
        // Example: before the first load HasLoaded is false, so Save stays disabled even when
        // IsBusy is false. Once the page is loaded and idle, both terms are false and Save is
        // enabled.
        builder.AddComponentParameter(5, "Disabled", VM.IsBusy || !VM.HasLoaded);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n        ");
        builder.OpenComponent<MudIconButton>(7);
        builder.AddComponentParameter(8, "Icon", RefreshIcon);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
        builder.AddComponentParameter(10, "Title", "Refresh");
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenComponent<MudSpacer>(12);
        builder.CloseComponent();
        // The spinner keeps sequence numbers 13 to 16 whether or not it is emitted, so the diff
        // adds or removes just this component as IsBusy flips.
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(13);
            builder.AddComponentParameter(14, "Indeterminate", true);
            builder.AddComponentParameter(15, "Size", Size.Small);
            builder.AddComponentParameter(16, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    private void RenderPaperContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "mb-3");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Scope Manager")));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n        ");
        // Items is read from VM.Scopes on each render. The height expression sizes the grid to the
        // viewport height less 180px.
        builder.OpenComponent<SylanexDataGrid<WorkScope>>(5);
        builder.AddComponentParameter(6, "Items", VM.Scopes);
        builder.AddComponentParameter(7, "Height", "calc(100vh - 180px)");
        builder.AddAttribute(8, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because the columns use only lambda expressions over WorkScope and no page state.
    /// Each Property expression lets its column read the string value and, with Sortable set, sort
    /// by it.
    /// </summary>
    private static void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PropertyColumn<WorkScope, string>>(0);
        builder.AddComponentParameter(1, "Property", (Expression<Func<WorkScope, string>>)(x => x.Number));
        builder.AddComponentParameter(2, "Title", "Number");
        builder.AddComponentParameter(3, "Sortable", (bool?)true);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n                ");
        builder.OpenComponent<PropertyColumn<WorkScope, string>>(5);
        builder.AddComponentParameter(6, "Property", (Expression<Func<WorkScope, string>>)(x => x.JobScopeNumber));
        builder.AddComponentParameter(7, "Title", "Job Scope");
        builder.AddComponentParameter(8, "Sortable", (bool?)true);
        builder.CloseComponent();
    }
}
