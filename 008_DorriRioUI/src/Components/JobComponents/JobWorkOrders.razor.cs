/*
 * Shows the job's work orders in a grid with a reload button, single-row highlighting, a summed
 * Amount footer and navigation to a work order on double click. The cascading JobInfoViewModel
 * supplies the rows and the reload action. Its OnChange event triggers a re-render and is
 * unsubscribed in Dispose. Selection is local: CurrentItemChanged stores the row in _selected, and
 * the next render passes it both as CurrentItem and to the row-class function that highlights it.
 */
using System.Linq.Expressions;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Cards.Documents;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents;

public class JobWorkOrders : ComponentBase, IDisposable {
    [CascadingParameter]
    public required JobInfoViewModel VM { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    // Single-select row state for the grid highlight.
    private workorder? _selected;

    /// <summary>
    /// Created once per component, so the grid gets the same aggregate instance on every render.
    /// The {value:C} placeholder shows the summed Total as currency.
    /// </summary>
    private readonly AggregateDefinition<workorder> _sumTotal = new() {
        Type = AggregateType.Sum,
        DisplayFormat = "Total {value:C}"
    };

    protected override void OnInitialized() {
        VM.OnChange += OnVMChanged;
    }
    /// <summary>
    /// InvokeAsync puts the re-render on the renderer's context, whichever thread raised OnChange.
    /// </summary>
    private void OnVMChanged() => InvokeAsync(StateHasChanged);

    // A single click only selects the row; the second click of a double-click opens the
    // work order. Ctrl/Meta clicks are left alone.
    private Task OnRowClick(DataGridRowClickEventArgs<workorder> args) {
        if (args.MouseEventArgs.CtrlKey || args.MouseEventArgs.MetaKey) return Task.CompletedTask;
        // mouseDetail >= 2 distinguishes the 2nd click of a double-click from a single click.
        if (args.MouseEventArgs.Detail >= 2) OpenWo(args.Item);
        return Task.CompletedTask;
    }

    private void OpenWo(workorder wo) {
        // forceLoad false keeps navigation inside the Blazor router, and replace false adds a
        // history entry. For example, work order 1234 opens /wo/1234.
        Navigation.NavigateTo($"/wo/{wo.number}", forceLoad: false, replace: false);
    }

    public void Dispose() => VM.OnChange -= OnVMChanged;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Class", "pa-2");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack => {
            stack.OpenComponent<MudToolBar>(3);
            stack.AddComponentParameter(4, "Dense", true);
            stack.AddAttribute(5, "ChildContent", (RenderFragment)(toolbar => {
                toolbar.OpenComponent<MudIconButton>(6);
                toolbar.AddComponentParameter(7, "Icon", Icons.Material.Filled.Refresh);
                // Calls the view model directly. New rows only reach the grid on a later render,
                // which this component does when VM raises OnChange.
                toolbar.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.ReloadJobWorkOrders));
                toolbar.AddComponentParameter(9, "Title", "Reload Work Orders");
                toolbar.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<SylanexDataGrid<workorder>>(10);
            stack.AddComponentParameter(11, "Items", VM.WorkOrders);
            stack.AddComponentParameter(12, "CurrentItem", _selected);
            // Only stores the row. Because the callback is created with this as receiver, Blazor
            // re-renders the component after it runs, and that render moves the highlight.
            stack.AddComponentParameter(13, "CurrentItemChanged", EventCallback.Factory.Create<workorder>(this, w => { _selected = w; }));
            stack.AddComponentParameter(14, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<workorder>>(this, OnRowClick));
            // Built from the _selected value captured at this render, so the highlight tracks
            // selection only because each selection change causes a new render.
            stack.AddComponentParameter(15, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<workorder>(_selected));
            stack.AddAttribute(16, "Columns", (RenderFragment)(columns => {
                columns.OpenComponent<PropertyColumn<workorder, long>>(17);
                columns.AddComponentParameter(18, "Property", (Expression<Func<workorder, long>>)(w => w.number));
                columns.AddComponentParameter(19, "Title", "WO#");
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<workorder, string>>(20);
                columns.AddComponentParameter(21, "Property", (Expression<Func<workorder, string>>)(w => w.vender.Name));
                columns.AddComponentParameter(22, "Title", "Vendor");
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<workorder, DateTime?>>(23);
                columns.AddComponentParameter(24, "Property", (Expression<Func<workorder, DateTime?>>)(w => w.date));
                columns.AddComponentParameter(25, "Title", "Date");
                // "d" is the current culture's short date pattern.
                columns.AddComponentParameter(26, "Format", "d");
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<workorder, decimal>>(27);
                columns.AddComponentParameter(28, "Property", (Expression<Func<workorder, decimal>>)(w => w.Total));
                columns.AddComponentParameter(29, "Title", "Amount");
                columns.AddComponentParameter(30, "Format", "C");
                // Attaches the sum footer to the Amount column only.
                columns.AddComponentParameter(31, "AggregateDefinition", _sumTotal);
                columns.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
