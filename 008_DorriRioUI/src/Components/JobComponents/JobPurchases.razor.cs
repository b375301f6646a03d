/*
 * Lists a job's purchase orders from VM.Purchases in a grid with a reload button, single-row
 * highlighting and a summed total under the amount column. The component subscribes to VM.OnChange
 * in OnInitialized and unsubscribes in Dispose, re-rendering on each change. A single click
 * selects a row through CurrentItem and _selected, which feed RowClassFunc. A plain double-click
 * navigates to that purchase order's page.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents;

public class JobPurchases : ComponentBase, IDisposable
{
    private const string ReloadIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    [CascadingParameter]
    public required JobInfoViewModel VM { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    // Tracks the single selected row so MudDataGridSelection.SingleRowClassFunc
    // can highlight it.
    private purchaseorder? _selected;

    /// <summary>
    /// Held in one instance so the same aggregate definition is passed on every render; "{value:C}"
    /// formats the column's sum as currency after the "Total " label.
    /// </summary>
    private readonly AggregateDefinition<purchaseorder> _sumTotal = new()
    {
        Type = AggregateType.Sum,
        DisplayFormat = "Total {value:C}"
    };

    protected override void OnInitialized()
    {
        VM.OnChange += OnVMChanged;
    }

    private void OnVMChanged()
    {
        // VM.OnChange can fire from any thread; StateHasChanged must run on
        // the synchronization context, so marshal back.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Detail is the browser's click count, so Detail &gt;= 2 means the second click of a
    /// double-click. Ctrl and Meta clicks are excluded, and a first single click only changes the
    /// selection.
    /// </summary>
    private Task OnRowClick(DataGridRowClickEventArgs<purchaseorder> args)
    {
        if (args.MouseEventArgs is { CtrlKey: false, MetaKey: false, Detail: >= 2 })
        {
            OpenPo(args.Item);
        }

        return Task.CompletedTask;
    }

    private void OpenPo(purchaseorder po)
    {
        // The PO number is a long, so it needs no escaping in the URL; navigation stays in the
        // current tab.
        Navigation.NavigateTo($"/po/{po.number}");
    }

    public void Dispose()
    {
        VM.OnChange -= OnVMChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Class", "pa-2");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildStackContent);
        builder.CloseComponent();
    }

    private void BuildStackContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudIconButton>(0);
            toolbar.AddComponentParameter(1, "Icon", ReloadIcon);
            // Reloading is left to the view model; new rows appear when VM.Purchases changes and
            // the component re-renders.
            toolbar.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.ReloadJobPurchases));
            toolbar.AddComponentParameter(3, "Title", "Reload Purchases");
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SylanexDataGrid<purchaseorder>>(3);
        builder.AddComponentParameter(4, "Items", VM.Purchases);
        builder.AddComponentParameter(5, "CurrentItem", _selected);
        // Writing _selected here, followed by the callback's re-render, rebuilds RowClassFunc with
        // the new selection.
        builder.AddComponentParameter(6, "CurrentItemChanged", EventCallback.Factory.Create<purchaseorder>(this, p => _selected = p));
        builder.AddComponentParameter(7, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<purchaseorder>>(this, OnRowClick));
        builder.AddComponentParameter(8, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<purchaseorder>(_selected));
        builder.AddComponentParameter(9, "Columns", (RenderFragment)BuildColumns);
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PropertyColumn<purchaseorder, long>>(0);
        builder.AddComponentParameter(1, "Property", (Expression<Func<purchaseorder, long>>)(p => p.number));
        builder.AddComponentParameter(2, "Title", "PO#");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<purchaseorder, string>>(3);
        builder.AddComponentParameter(4, "Property", (Expression<Func<purchaseorder, string>>)(p => p.vender.Name));
        builder.AddComponentParameter(5, "Title", "Vendor");
        builder.CloseComponent();

        // Date is nullable; "d" applies the short date pattern when a value is present.
        builder.OpenComponent<PropertyColumn<purchaseorder, DateTime?>>(6);
        builder.AddComponentParameter(7, "Property", (Expression<Func<purchaseorder, DateTime?>>)(p => p.date));
        builder.AddComponentParameter(8, "Title", "Date");
        builder.AddComponentParameter(9, "Format", "d");
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<purchaseorder, decimal>>(10);
        builder.AddComponentParameter(11, "Property", (Expression<Func<purchaseorder, decimal>>)(p => p.Total));
        builder.AddComponentParameter(12, "Title", "Amount");
        builder.AddComponentParameter(13, "Format", "C");
        builder.AddComponentParameter(14, "AggregateDefinition", _sumTotal);
        builder.CloseComponent();
    }
}
