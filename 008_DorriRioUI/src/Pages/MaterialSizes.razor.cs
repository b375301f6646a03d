/*
 * Renders the signed-in page at /material/sizes, which lists material sizes in a grid with a
 * toolbar and a filter bar. All data and actions belong to the injected MaterialSizesViewModel,
 * reached through VM. Each button forwards to a view model method, and the text fields write
 * straight into its filter properties. Data loads in OnInitializedAsync and again on Refresh,
 * while typed filter text takes effect only when Filter calls FilterMSizesAsync. The view model is
 * also cascaded to the page content so that nested components can receive it.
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
/// [Authorize] limits the route to authenticated users. VM, used throughout, is not declared here
/// and comes from the base class InjectedViewModelComponentBase.
/// </summary>
[Authorize]
[Route("/material/sizes")]
public class MaterialSizes : InjectedViewModelComponentBase<MaterialSizesViewModel>
{
    /// <summary>
    /// Raw SVG fragments are passed as strings to MudBlazor icon parameters. The same three
    /// constants are declared again in MaterialTypes, so a change made here does not carry over to
    /// that page.
    /// </summary>
    private const string AddIcon = "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// ComponentBase renders once when this await yields and again when it completes. The first
    /// render therefore runs before any data is loaded, which is why the Save button checks
    /// VM.HasLoaded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }
    /// <summary>
    /// These thin wrappers give EventCallback a method to call. The Task-returning ones let the
    /// callback await the view model, so the page re-renders only after the work finishes.
    /// </summary>
    private Task FilterSizes() => VM.FilterMSizesAsync();
    private async Task Reload() => await VM.LoadAsync();
    private void NewSize() => VM.NewMaterialSize();
    private Task Save() => VM.SaveAsync();

    /// <summary>
    /// The page title comes first, then a CascadingValue holding VM. With IsFixed true, descendants
    /// read the value once and do not track changes to it, so visible updates come from this page
    /// re-rendering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Material Sizes")));
        builder.CloseComponent();

        builder.OpenComponent<CascadingValue<MaterialSizesViewModel>>(2);
        builder.AddComponentParameter(3, "Value", VM);
        builder.AddComponentParameter(4, "IsFixed", true);
        // RenderContent is handed over as a separate RenderFragment. Its sequence numbers
        // therefore restart at 0 without clashing with the ones above.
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

        // Items is read from VM.MaterialSizes on every render. A collection replaced by a reload
        // or a filter shows up once the page re-renders after the button's callback.
        builder.OpenComponent<SylanexDataGrid<msize>>(10);
        builder.AddComponentParameter(11, "Items", VM.MaterialSizes);
        builder.AddComponentParameter(12, "Filterable", false);
        builder.AddComponentParameter(13, "Virtualize", true);
        // The grid is the viewport height less 180px. For example, a 900px-high window gives a
        // 720px grid, leaving the rest for the toolbar and filter row above it.
        builder.AddComponentParameter(14, "Height", "calc(100vh - 180px)");
        builder.AddComponentParameter(15, "Class", "pa-2");
        builder.AddAttribute(16, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
    }

    private void RenderToolbarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", AddIcon);
        // Passing this as the receiver makes the page re-render after the handler runs. For the
        // async Save, ComponentBase also renders when the task first yields, so a busy state set
        // before the view model awaits can appear mid-save.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewSize));
        builder.AddComponentParameter(3, "Title", "New Size");
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(4);
        builder.AddComponentParameter(5, "Icon", SaveIcon);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(7, "Title", "Save");
        builder.AddComponentParameter(8, "AriaLabel", "Save");
        // Save stays disabled while busy or before the first load finishes. For example, if IsBusy
        // is false and HasLoaded is false, the expression is true and the button is disabled.
        builder.AddComponentParameter(9, "Disabled", VM.IsBusy || !VM.HasLoaded);
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(10);
        builder.CloseComponent();

        // The spinner is added only while VM.IsBusy is true. Its fixed sequence numbers let the
        // renderer match it correctly whether or not the branch ran on the previous render.
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(11);
            builder.AddComponentParameter(12, "Indeterminate", true);
            builder.AddComponentParameter(13, "Size", Size.Small);
            builder.AddComponentParameter(14, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    private void RenderFilterBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "Type Filter");
        builder.AddComponentParameter(2, "Clearable", true);
        builder.AddComponentParameter(3, "Style", "min-width: 200px;");
        // Value is read from the view model and ValueChanged writes back to it, which binds the
        // field both ways by hand. Typing only sets MTypeFilter and does not change the grid until
        // Filter is pressed.
        builder.AddComponentParameter(4, "Value", VM.MTypeFilter);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => VM.MTypeFilter = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(6);
        builder.AddComponentParameter(7, "Label", "Size Filter");
        builder.AddComponentParameter(8, "Clearable", true);
        builder.AddComponentParameter(9, "Style", "min-width: 200px;");
        builder.AddComponentParameter(10, "Value", VM.MSizeFilter);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => VM.MSizeFilter = value));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(12);
        // Filter runs FilterMSizesAsync with whatever values MTypeFilter and MSizeFilter hold at
        // that moment.
        builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, FilterSizes));
        builder.AddComponentParameter(14, "Variant", Variant.Outlined);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Filter")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(16);
        builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
        builder.AddComponentParameter(18, "Variant", Variant.Outlined);
        builder.AddComponentParameter(19, "StartIcon", RefreshIcon);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Refresh")));
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        // Each PropertyColumn reads its cell value through an expression. The column's second type
        // argument must match the expression's result type, as with weightPer, which is decimal
        // and so needs PropertyColumn<msize, decimal>. A mismatch fails when the parameters are
        // assigned.
        Expression<Func<msize, string>> typeId = x => x.mtypeId;
        Expression<Func<msize, decimal>> weight = x => x.weightPer;
        Expression<Func<msize, string>> grade = x => x.defaultGrade;

        builder.OpenComponent<PropertyColumn<msize, string>>(0);
        builder.AddComponentParameter(1, "Property", typeId);
        builder.AddComponentParameter(2, "Title", "Type Id");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<msize, decimal>>(3);
        builder.AddComponentParameter(4, "Property", weight);
        builder.AddComponentParameter(5, "Title", "Weight");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<msize, string>>(6);
        builder.AddComponentParameter(7, "Property", grade);
        builder.AddComponentParameter(8, "Title", "Grade");
        builder.CloseComponent();
    }
}
