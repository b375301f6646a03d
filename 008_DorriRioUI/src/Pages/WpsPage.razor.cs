/*
 * Lists welding procedure specifications in a sortable grid and lets the user save or reload them
 * through the injected WpsManagerViewModel. The view model loads once when the page initializes.
 * The toolbar buttons call SaveAsync and LoadAsync, and a spinner shows while the view model
 * reports IsBusy. The render tree cascades the view model to all content, then places a toolbar
 * above a panel that holds a heading and a SylanexDataGrid with two columns, one for the procedure
 * number and one for the welding process.
 */
using System.Linq.Expressions;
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

// Register of welding procedure specifications.
[Authorize]
[Route("/welding/wps")]
public class WpsPage : InjectedViewModelComponentBase<WpsManagerViewModel>
{
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// The page has no route parameters, so it loads only here and has no reload on parameter
    /// changes.
    /// </summary>
    protected override async Task OnInitializedAsync() => await VM.LoadAsync();

    /// <summary>
    /// Neither toolbar button sets a Disabled parameter, so Save and Refresh can both be clicked
    /// while IsBusy is true.
    /// </summary>
    private Task Save() => VM.SaveAsync();

    private Task Refresh() => VM.LoadAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Welding Procedures")));
        builder.CloseComponent();

        builder.OpenComponent<CascadingValue<WpsManagerViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        // Marked fixed because the view model instance is cascaded as is; descendants are not
        // re-notified through the cascade when this page re-renders.
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudToolBar>(0);
            content.AddComponentParameter(1, "Dense", true);
            content.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
            content.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolbar);
            content.CloseComponent();

            content.OpenComponent<MudPaper>(4);
            content.AddComponentParameter(5, "Class", "pa-4 ma-2");
            content.AddAttribute(6, "ChildContent", (RenderFragment)RenderProcedures);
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
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(4);
        builder.AddComponentParameter(5, "Icon", RefreshIcon);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
        builder.AddComponentParameter(7, "Title", "Refresh");
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(8);
        builder.CloseComponent();

        // Re-evaluated on each render, so the spinner appears and disappears only as this toolbar
        // fragment is rebuilt.
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(9);
            builder.AddComponentParameter(10, "Indeterminate", true);
            builder.AddComponentParameter(11, "Size", Size.Small);
            builder.AddComponentParameter(12, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    private void RenderProcedures(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "mb-3");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, "Welding Procedures")));
        builder.CloseComponent();

        builder.OpenComponent<SylanexDataGrid<WeldingProcedure>>(5);
        // The grid is given whatever collection VM.Procedures holds each time this fragment runs,
        // so a reload shows up once the page re-renders.
        builder.AddComponentParameter(6, "Items", VM.Procedures);
        // The height tracks the viewport at 180px less than its full height; for example, a
        // 900px-tall window gives a 720px grid.
        builder.AddComponentParameter(7, "Height", "calc(100vh - 180px)");
        builder.AddAttribute(8, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<PropertyColumn<WeldingProcedure, string>>(0);
            // The expression both reads each row's value and gives the grid a key to sort by,
            // which Sortable turns on for this column.
            columns.AddComponentParameter(1, "Property", (Expression<Func<WeldingProcedure, string>>)(x => x.WPSNo));
            columns.AddComponentParameter(2, "Title", "WPS #");
            columns.AddComponentParameter(3, "Sortable", (bool?)true);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<WeldingProcedure, string>>(4);
            // The second column works the same way, on the welding process text, and can also be
            // sorted.
            columns.AddComponentParameter(5, "Property", (Expression<Func<WeldingProcedure, string>>)(x => x.WeldingProcess));
            columns.AddComponentParameter(6, "Title", "Process");
            columns.AddComponentParameter(7, "Sortable", (bool?)true);
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
