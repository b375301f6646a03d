/*
 * Renders an authorized page at /jobs/audit with a toolbar and a sortable grid of job records
 * taken from VM.Jobs. The page awaits VM.LoadAsync once during initialization, and the Refresh
 * button awaits the same method again, while the Save button awaits VM.SaveAsync. VM is cascaded
 * as a fixed value to everything inside the toolbar and the paper, so descendants can receive it
 * through a cascading parameter of type JobAuditViewModel. A small spinner appears in the toolbar
 * whenever VM.IsBusy is true at render time.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;
using Dorririo.UI.Components.Grid;
using Cards.Documents;

namespace Dorririo.UI.Pages;

/// <summary>
/// Access to this route requires an authorized user. The Route attribute registers the class as the
/// page for /jobs/audit.
/// </summary>
[Authorize]
[Route("/jobs/audit")]
public class JobAuditPage : InjectedViewModelComponentBase<JobAuditViewModel>
{
    /// <summary>
    /// Runs once per component instance. The first render can happen before the awaited call
    /// finishes, so the grid may first show whatever VM.Jobs holds at that moment. Blazor renders
    /// again after the task completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }

    /// <summary>
    /// EventCallback.Factory.Create wraps these Task-returning methods, so Blazor awaits them and
    /// re-renders the page once each one completes. That re-render is what updates the grid and the
    /// busy spinner after a save or refresh.
    /// </summary>
    private Task Save() => VM.SaveAsync();
    private Task Refresh() => VM.LoadAsync();

    /// <summary>
    /// Builds the markup by hand with RenderTreeBuilder. Each sequence number must stay constant
    /// for its call site so the diffing can match frames between renders. Any element that is added
    /// or moved needs its own fixed, increasing number rather than a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // PageTitle sets the browser tab title to "Job Audit" while this page is shown.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(2, "Job Audit");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        // IsFixed set to true means Blazor does not track changes to the cascaded value. VM must
        // therefore stay the same instance for the life of the page, or descendants will not see
        // the replacement.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<JobAuditViewModel>>(4);
        __builder.AddComponentParameter(5, "Value", VM);
        __builder.AddComponentParameter(6, "IsFixed", true);
        __builder.AddComponentParameter(7, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<global::MudBlazor.MudToolBar>(8);
            __builder2.AddComponentParameter(9, "Dense", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                     true
            ));
            __builder2.AddComponentParameter(10, "Style", "background-color: var(--mud-palette-surface);");
            __builder2.AddAttribute(11, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<global::MudBlazor.MudIconButton>(12);
                __builder3.AddComponentParameter(13, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                     Icons.Material.Filled.Save
                ));
                __builder3.AddComponentParameter(14, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                            Save
                )));
                __builder3.AddComponentParameter(15, "Title", "Save");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(16, "\r\n        ");
                __builder3.OpenComponent<global::MudBlazor.MudIconButton>(17);
                __builder3.AddComponentParameter(18, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                     Icons.Material.Filled.Refresh
                ));
                __builder3.AddComponentParameter(19, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                               Refresh
                )));
                __builder3.AddComponentParameter(20, "Title", "Refresh");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(21, "\r\n        ");
                __builder3.OpenComponent<global::MudBlazor.MudSpacer>(22);
                __builder3.CloseComponent();
                // Checked on every render, so the spinner only appears or disappears when the page
                // re-renders, for example after initialization or a toolbar callback completes.
                if (VM.IsBusy)
                {
                    __builder3.OpenComponent<global::MudBlazor.MudProgressCircular>(23);
                    __builder3.AddComponentParameter(24, "Indeterminate", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                             true
                    ));
                    __builder3.AddComponentParameter(25, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(
                                          MudBlazor.Size.Small
                    ));
                    __builder3.AddComponentParameter(26, "Class", "mr-2");
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(27, "\r\n\r\n    ");
            __builder2.OpenComponent<global::MudBlazor.MudPaper>(28);
            __builder2.AddComponentParameter(29, "Class", "pa-4 ma-2");
            __builder2.AddAttribute(30, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<global::MudBlazor.MudText>(31);
                __builder3.AddComponentParameter(32, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
                    Typo.h6
                ));
                __builder3.AddComponentParameter(33, "Class", "mb-3");
                __builder3.AddAttribute(34, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(35, "Job Audit");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(36, "\r\n        ");
                // The grid binds VM.Jobs as its Items. Height uses a CSS calc so the grid follows
                // the viewport; on a window 900px tall, the grid is 720px.
                __builder3.OpenComponent<global::Dorririo.UI.Components.Grid.SylanexDataGrid<global::Cards.Documents.job>>(37);
                __builder3.AddComponentParameter(38, "Items", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::Cards.Documents.job>>(
                              VM.Jobs
                ));
                __builder3.AddComponentParameter(39, "Height", "calc(100vh - 180px)");
                __builder3.AddAttribute(40, "Columns", (RenderFragment)((__builder4) =>
                {
                    // Each PropertyColumn takes an expression tree rather than a plain delegate,
                    // so the grid can read the member both for display and for sorting. Sortable
                    // is cast to bool? to match the nullable parameter type.
                    __builder4.OpenComponent<global::MudBlazor.PropertyColumn<global::Cards.Documents.job, string>>(41);
                    __builder4.AddComponentParameter(42, "Property", (Expression<Func<global::Cards.Documents.job, string>>)(x => x.number));
                    __builder4.AddComponentParameter(43, "Title", "number");
                    __builder4.AddComponentParameter(44, "Sortable", (bool?)true);
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(45, "\r\n                ");
                    __builder4.OpenComponent<global::MudBlazor.PropertyColumn<global::Cards.Documents.job, string>>(46);
                    __builder4.AddComponentParameter(47, "Property", (Expression<Func<global::Cards.Documents.job, string>>)(x => x.name));
                    __builder4.AddComponentParameter(48, "Title", "name");
                    __builder4.AddComponentParameter(49, "Sortable", (bool?)true);
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(50, "\r\n                ");
                    // Status is a nullable JobStatus, so this column's value type is JobStatus?
                    // and rows without a status hold null in that column.
                    __builder4.OpenComponent<global::MudBlazor.PropertyColumn<global::Cards.Documents.job, global::Cards.Documents.JobStatus?>>(51);
                    __builder4.AddComponentParameter(52, "Property", (Expression<Func<global::Cards.Documents.job, global::Cards.Documents.JobStatus?>>)(x => x.Status));
                    __builder4.AddComponentParameter(53, "Title", "Status");
                    __builder4.AddComponentParameter(54, "Sortable", (bool?)true);
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
