/*
 * Renders the signed-in page at /material/types, which lists material types in a grid with add,
 * save and refresh actions and a single text filter. All state lives in the injected
 * MaterialTypesViewModel, reached through VM. The filter field binds through a private property
 * that forwards to VM.MTypeFilter. Filtering happens only when Apply calls the synchronous
 * VM.ApplyFilter. Data loads in OnInitializedAsync and again on Refresh, and the view model is
 * cascaded to the page content.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
namespace Dorririo.UI.Pages;

/// <summary>
/// [Authorize] requires an authenticated user, and VM comes from InjectedViewModelComponentBase.
/// </summary>
[Authorize]
[Route("/material/types")]
public class MaterialTypes : InjectedViewModelComponentBase<MaterialTypesViewModel>
{
    /// <summary>
    /// These SVG strings are the same as the icon constants in MaterialSizes but are declared
    /// separately here.
    /// </summary>
    private const string AddIcon = "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// The page keeps no copy of the filter text. Reads and writes go straight to the view model,
    /// so the field and VM.MTypeFilter cannot disagree.
    /// </summary>
    private string MTypeFilter
    {
        get => VM.MTypeFilter;
        set => VM.MTypeFilter = value;
    }
    /// <summary>
    /// The first render happens before this load completes, and the page renders again once it
    /// finishes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }
    /// <summary>
    /// ApplyFilter returns nothing, so the EventCallback re-renders the page as soon as it returns.
    /// The grid then shows whatever VM.MaterialTypes holds after filtering.
    /// </summary>
    private void ApplyFilter() => VM.ApplyFilter();
    private async Task Reload() => await VM.LoadAsync();
    private void NewType() => VM.NewMaterialType();
    private Task Save() => VM.SaveAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Material Types")));
        builder.CloseComponent();

        // VM is cascaded with IsFixed true, so descendants take it once and do not subscribe to
        // replacement of the value.
        builder.OpenComponent<CascadingValue<MaterialTypesViewModel>>(2);
        builder.AddComponentParameter(3, "Value", VM);
        builder.AddComponentParameter(4, "IsFixed", true);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolbarItems);
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(4);
        builder.AddComponentParameter(5, "Row", true);
        builder.AddComponentParameter(6, "Class", "pa-2");
        builder.AddComponentParameter(7, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(8, "Spacing", 3);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderFilterBar);
        builder.CloseComponent();

        // The grid's Items is re-read from VM.MaterialTypes on each render. Results from a reload
        // or filter appear after the triggering callback re-renders the page.
        builder.OpenComponent<SylanexDataGrid<mtype>>(10);
        builder.AddComponentParameter(11, "Items", VM.MaterialTypes);
        builder.AddComponentParameter(12, "Filterable", false);
        builder.AddComponentParameter(13, "Virtualize", true);
        // The height matches the sizes page: a 900px viewport minus 180px gives a 720px grid.
        builder.AddComponentParameter(14, "Height", "calc(100vh - 180px)");
        builder.AddComponentParameter(15, "Class", "pa-2");
        builder.AddAttribute(16, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
    }

    private void RenderToolbarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", AddIcon);
        // Each button's callback has this page as receiver, so the page re-renders after NewType
        // or Save completes.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewType));
        builder.AddComponentParameter(3, "Title", "New Type");
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(4);
        builder.AddComponentParameter(5, "Icon", SaveIcon);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(7, "Title", "Save");
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(8);
        builder.CloseComponent();

        // The spinner appears only while VM.IsBusy is set. Fixed sequence numbers keep diffing
        // stable when the branch comes and goes.
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(9);
            builder.AddComponentParameter(10, "Indeterminate", true);
            builder.AddComponentParameter(11, "Size", Size.Small);
            builder.AddComponentParameter(12, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    private void RenderFilterBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "Filter Types");
        builder.AddComponentParameter(2, "Clearable", true);
        builder.AddComponentParameter(3, "Style", "min-width: 240px;");
        // Binding goes through MTypeFilter and therefore through the view model. Typing alone does
        // not change the grid until Apply is pressed.
        builder.AddComponentParameter(4, "Value", MTypeFilter);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => MTypeFilter = value));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(6);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilter));
        builder.AddComponentParameter(8, "Variant", Variant.Outlined);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Apply")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(10);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "StartIcon", RefreshIcon);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Refresh")));
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        // Alias reads FirstAlias from each mtype, and all three columns are strings, so each uses
        // PropertyColumn<mtype, string>.
        Expression<Func<mtype, string>> alias = x => x.FirstAlias;
        Expression<Func<mtype, string>> description = x => x.description;
        Expression<Func<mtype, string>> grade = x => x.defaultGrade;

        builder.OpenComponent<PropertyColumn<mtype, string>>(0);
        builder.AddComponentParameter(1, "Property", alias);
        builder.AddComponentParameter(2, "Title", "Alias");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<mtype, string>>(3);
        builder.AddComponentParameter(4, "Property", description);
        builder.AddComponentParameter(5, "Title", "Description");
        // The same class goes on both the cell and the header so the Description column's body and
        // title are styled together.
        builder.AddComponentParameter(6, "CellClass", "sylanex-col-wrap");
        builder.AddComponentParameter(7, "HeaderClass", "sylanex-col-wrap");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<mtype, string>>(8);
        builder.AddComponentParameter(9, "Property", grade);
        builder.AddComponentParameter(10, "Title", "Default Grade");
        builder.CloseComponent();
    }
}
