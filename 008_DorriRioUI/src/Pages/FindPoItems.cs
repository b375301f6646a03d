/*
 * A code-built Blazor page, requiring authorization, that searches PO items by several fields and
 * shows the results in a virtualized grid. On initialization it loads its view model once. After
 * that, the toolbar's Find and Clear buttons call into the view model, which holds the search
 * values, the busy flag, the result list and the selected row. Every search field reads a
 * view-model property and writes it back through an EventCallback bound to this component, so the
 * page re-renders after each edit. Double-clicking a row opens that PO's page.
 */
#region Using Directives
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
#endregion

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/material/find-po-items")]
public class FindPoItems : InjectedViewModelComponentBase<FindPoItemsViewModel>
{
    const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    const string ClearIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    /// <summary>
    /// Used only by OnRowClick to move to the PO detail route.
    /// </summary>
    [Inject]
    public required NavigationManager Navigation { get; set; }

    #region Page Overrides
    /// <summary>
    /// If LoadAsync yields, Blazor renders once before it finishes and again afterwards, so the
    /// grid first draws with whatever POItems holds before loading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }
    #endregion

    Task FindItems()
    {
        return VM.FindPoItemsAsync();
    }

    void ClearSearch()
    {
        VM.ClearSearchParameters();
    }

    /// <summary>
    /// A double-click reaches here as two clicks, with Detail 1 and then 2. Only the second passes
    /// the Detail &gt;= 2 test, so navigation happens once. Clicks held with Ctrl or Meta are
    /// excluded, so those modified clicks never navigate.
    /// </summary>
    void OnRowClick(DataGridRowClickEventArgs<poitem> args)
    {
        if (!args.MouseEventArgs.CtrlKey && !args.MouseEventArgs.MetaKey && args.MouseEventArgs.Detail >= 2)
        {
            // The route is built from the item's number field as it stands, with no encoding.
            Navigation.NavigateTo($"/po/{args.Item.number}");
        }
    }

    #region Layout
    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position, which lets Blazor's diff
    /// match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Find PO Items")));
        builder.CloseComponent();

        // IsFixed true means descendants read VM once and never track changes to it. If VM were
        // replaced by a new instance, the children would keep the old one.
        builder.OpenComponent<CascadingValue<FindPoItemsViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolBar);
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(4);
        builder.AddComponentParameter(5, "Class", "pa-2");
        builder.AddComponentParameter(6, "Spacing", 3);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderSearchFields);
        builder.CloseComponent();

        // The grid's Items, CurrentItem and CurrentItemChanged are passed on every render.
        // Selection is two-way: clicking a row writes VM.SelectedItem, and the next render feeds
        // it back in.
        builder.OpenComponent<SylanexDataGrid<poitem>>(8);
        builder.AddComponentParameter(9, "Items", VM.POItems);
        builder.AddComponentParameter(10, "Filterable", false);
        builder.AddComponentParameter(11, "Virtualize", true);
        // Leaves 240px of viewport height for the toolbar and search fields above the grid.
        builder.AddComponentParameter(12, "Height", "calc(100vh - 240px)");
        builder.AddComponentParameter(13, "Class", "pa-2");
        builder.AddComponentParameter(14, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<poitem>>(this, new Action<DataGridRowClickEventArgs<poitem>>(OnRowClick)));
        builder.AddComponentParameter(15, "CurrentItem", VM.SelectedItem);
        builder.AddComponentParameter(16, "CurrentItemChanged", EventCallback.Factory.Create<poitem>(this, new Action<poitem>(value => VM.SelectedItem = value)));
        builder.AddAttribute(17, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
    }

    void RenderToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", SearchIcon);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(FindItems)));
        builder.AddComponentParameter(3, "Title", "Find");
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(4);
        builder.AddComponentParameter(5, "Icon", ClearIcon);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ClearSearch)));
        builder.AddComponentParameter(7, "Title", "Clear");
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(8);
        builder.CloseComponent();

        // The spinner is rendered only while the view model reports busy. Its sequence numbers
        // stay fixed whether or not it appears, so the diff simply adds or removes it.
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(9);
            builder.AddComponentParameter(10, "Indeterminate", true);
            builder.AddComponentParameter(11, "Size", Size.Small);
            builder.AddComponentParameter(12, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    void RenderSearchFields(RenderTreeBuilder builder)
    {
        // Each setter lambda writes straight into VM. The values reach the query only when Find
        // calls FindPoItemsAsync.
        builder.AddContent(0, GridItem(TextField("Type", VM.FindType, value => VM.FindType = value)));
        builder.AddContent(1, GridItem(TextField("Size", VM.FindSize, value => VM.FindSize = value)));
        builder.AddContent(2, GridItem(TextField("Grade", VM.FindGrade, value => VM.FindGrade = value)));
        builder.AddContent(3, GridItem(TextField("Job", VM.FindJob, value => VM.FindJob = value)));
        builder.AddContent(4, GridItem(TextField("Heat #", VM.FindHeat, value => VM.FindHeat = value)));
        builder.AddContent(5, GridItem(TextField("PO #", VM.FindPO, value => VM.FindPO = value)));
        builder.AddContent(6, GridItem(DatePicker("Date From", VM.DateStart, value => VM.DateStart = value)));
        builder.AddContent(7, GridItem(DatePicker("Date To", VM.DateEnd, value => VM.DateEnd = value)));
        builder.AddContent(8, GridItem(CheckBox("Active", VM.FindActive, value => VM.FindActive = value)));
    }

    void RenderColumns(RenderTreeBuilder builder)
    {
        AddColumn(builder, 0, x => x.number, "PO #");
        AddColumn(builder, 1, x => x.job, "Job");
        AddColumn(builder, 2, x => x.type, "Type");
        AddColumn(builder, 3, x => x.size, "Size");
        AddColumn(builder, 4, x => x.grade, "Grade");
        AddColumn(builder, 5, x => x.quan, "Qty");
        AddColumn(builder, 6, x => x.length, "Length");
        AddColumn(builder, 7, x => x.heatnumber, "Heat #");
        AddColumn(builder, 8, x => x.orderedOn, "Ordered", "d");
    }

    /// <summary>
    /// Sizes are on the 12-column MudGrid: full width on extra-small screens, half on small, and 2
    /// of 12 from medium up. That fits six fields per row at medium, so the nine fields wrap onto
    /// two rows.
    /// </summary>
    static RenderFragment GridItem(RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 6);
        builder.AddComponentParameter(3, "md", 2);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Creating the callback with this as receiver makes Blazor re-render this page after setValue
    /// runs, so the field shows the stored value.
    /// </summary>
    RenderFragment TextField(string label, string value, Action<string> setValue) => builder =>
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Clearable", true);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// Date is nullable and Clearable is on, so clearing the picker stores null in the view model.
    /// </summary>
    RenderFragment DatePicker(string label, DateTime? value, Action<DateTime?> setValue) => builder =>
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Clearable", true);
        builder.AddComponentParameter(3, "Date", value);
        builder.AddComponentParameter(4, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
        builder.CloseComponent();
    };

    RenderFragment CheckBox(string label, bool value, Action<bool> setValue) => builder =>
    {
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// OpenRegion gives each column its own sequence space, so the inner numbers 0 to 3 can repeat
    /// across calls without clashing with the outer sequence passed by RenderColumns.
    /// </summary>
    static void AddColumn<TProperty>(RenderTreeBuilder builder, int sequence, Expression<Func<poitem, TProperty>> property, string title, string? format = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PropertyColumn<poitem, TProperty>>(0);
        builder.AddComponentParameter(1, "Property", property);
        builder.AddComponentParameter(2, "Title", title);
        // Format is added only when supplied, so the other columns keep PropertyColumn's default
        // formatting. Only Ordered passes "d", the standard short date format.
        if (format != null)
        {
            builder.AddComponentParameter(3, "Format", format);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }
    #endregion
}
