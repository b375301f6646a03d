/*
 * Serves an authorized Blazor page at /welding/qualifications that shows and edits welder
 * qualifications through an injected WeldingManagerViewModel. The view model is loaded once on
 * initialization, and again whenever Refresh is clicked. The render tree is built by hand: a page
 * title, then a CascadingValue that shares the view model with descendants, wrapping a toolbar
 * (new, save, refresh, busy spinner) and a paper panel holding a sortable grid of qualifications.
 * Every button routes straight to a view-model method, so the page itself holds no data of its
 * own.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/welding/qualifications")]
public class WeldingQualificationsPage : InjectedViewModelComponentBase<WeldingManagerViewModel>
{
    /// <summary>
    /// The first render can happen before this await finishes, so the grid may first show whatever
    /// VM.Qualifications holds before loading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }

    private Task Save() => VM.SaveAsync();

    /// <summary>
    /// Refresh reuses the same load path as initialization, so it refetches rather than only
    /// redrawing.
    /// </summary>
    private Task Refresh() => VM.LoadAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Welder Qualifications")));
        builder.CloseComponent();

        // IsFixed tells Blazor the cascaded value never changes, so descendants skip subscribing
        // to updates; this holds because VM is the same instance for the page's life.
        builder.OpenComponent<CascadingValue<WeldingManagerViewModel>>(4);
        builder.AddComponentParameter(5, "Value", VM);
        builder.AddComponentParameter(6, "IsFixed", true);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudToolBar>(8);
            content.AddComponentParameter(9, "Dense", true);
            content.AddComponentParameter(10, "Style", "background-color: var(--mud-palette-surface);");
            content.AddAttribute(11, "ChildContent", (RenderFragment)(toolbar =>
            {
                // Sequence numbers restart inside each RenderFragment lambda, because each
                // fragment is diffed as its own frame sequence.
                toolbar.OpenComponent<MudIconButton>(0);
                toolbar.AddComponentParameter(1, "Icon", Icons.Material.Filled.Add);
                // Each callback targets this component, so Blazor re-renders the page after the
                // handler runs and again when a returned task completes, which is how view-model
                // changes reach the screen.
                toolbar.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.NewQualification));
                toolbar.AddComponentParameter(3, "Title", "New Qualification");
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudIconButton>(12);
                toolbar.AddComponentParameter(13, "Icon", Icons.Material.Filled.Save);
                toolbar.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                toolbar.AddComponentParameter(15, "Title", "Save");
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudIconButton>(17);
                toolbar.AddComponentParameter(18, "Icon", Icons.Material.Filled.Refresh);
                toolbar.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
                toolbar.AddComponentParameter(20, "Title", "Refresh");
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudSpacer>(22);
                toolbar.CloseComponent();

                // The spinner exists only while IsBusy is true at render time; it appears or
                // disappears only when one of the re-renders described above occurs.
                if (VM.IsBusy)
                {
                    toolbar.OpenComponent<MudProgressCircular>(23);
                    toolbar.AddComponentParameter(24, "Indeterminate", true);
                    toolbar.AddComponentParameter(25, "Size", Size.Small);
                    toolbar.AddComponentParameter(26, "Class", "mr-2");
                    toolbar.CloseComponent();
                }
            }));
            content.CloseComponent();

            content.OpenComponent<MudPaper>(28);
            content.AddComponentParameter(29, "Class", "pa-4 ma-2");
            content.AddAttribute(30, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudText>(31);
                paper.AddComponentParameter(32, "Typo", Typo.h6);
                paper.AddComponentParameter(33, "Class", "mb-3");
                paper.AddAttribute(34, "ChildContent", (RenderFragment)(heading => heading.AddContent(35, "Welder Qualifications")));
                paper.CloseComponent();

                paper.OpenComponent<SylanexDataGrid<WelderQualification>>(37);
                paper.AddComponentParameter(38, "Items", VM.Qualifications);
                // The grid's height is tied to the viewport minus 180px, leaving room for the
                // toolbar and heading above it.
                paper.AddComponentParameter(39, "Height", "calc(100vh - 180px)");
                paper.AddAttribute(40, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<PropertyColumn<WelderQualification, string>>(41);
                    // The explicit Expression cast is needed so the lambda becomes an expression
                    // tree, which the column's Property parameter takes, rather than a plain
                    // delegate.
                    columns.AddComponentParameter(42, "Property", (System.Linq.Expressions.Expression<Func<WelderQualification, string>>)(x => x.Name));
                    columns.AddComponentParameter(43, "Title", "Name");
                    columns.AddComponentParameter(44, "Sortable", (bool?)true);
                    columns.CloseComponent();

                    columns.OpenComponent<PropertyColumn<WelderQualification, DateTime>>(46);
                    columns.AddComponentParameter(47, "Property", (System.Linq.Expressions.Expression<Func<WelderQualification, DateTime>>)(x => x.TestDate));
                    columns.AddComponentParameter(48, "Title", "Test Date");
                    columns.AddComponentParameter(49, "Sortable", (bool?)true);
                    columns.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
