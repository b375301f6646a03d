/*
 * Renders a schedule-of-values grid whose row type and columns depend on the kind of CurrentItem.
 * A job shows job SOVs, a job SOV shows prices, and a price, group, nest or link shows SovWrapper
 * rows. Items is filtered by type for the first two grids and wrapped in cached SovWrapper rows
 * for the third. Selection flows both ways: each parameter update rebuilds the local selected sets
 * from the view model's selected ids, and each grid selection change is pushed back to the view
 * model. Cell edits go through editor fragments to Set methods, which change the item and then
 * commit the edit or recalculate the current job.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.Components;

public class JobSOVDataGrid : ComponentBase
{
    /// <summary>
    /// Cascaded from an ancestor and used by every setter and selection handler, so the component
    /// assumes it is present before parameters are set.
    /// </summary>
    [CascadingParameter]
    public SOVTakeoffViewModel VM { get; set; } = default!;

    /// <summary>
    /// Every value of the enum, in declaration order; the "Per" editor offers these and shows each
    /// with its default text.
    /// </summary>
    private static readonly costdesig[] CostDesigs = Enum.GetValues<costdesig>();
    /// <summary>
    /// Options for the Status editor, in this order and with these labels; only these sixteen
    /// values are offered in the dropdown.
    /// </summary>
    private static readonly (SOVStatus Value, string Name)[] Statuses =
    [
        (SOVStatus.AUTO, "Auto"),
        (SOVStatus.APPROVAL, "Approval"),
        (SOVStatus.BACK, "Back"),
        (SOVStatus.BIDDING, "Bidding"),
        (SOVStatus.BILLED, "Billed"),
        (SOVStatus.CANCELED, "Canceled"),
        (SOVStatus.COMPLETED, "Completed"),
        (SOVStatus.DETAIL, "Detail"),
        (SOVStatus.FABRICATE, "Fabricate"),
        (SOVStatus.FIELD, "Field"),
        (SOVStatus.GALVPAINT, "Galv/Paint"),
        (SOVStatus.HOLD, "Hold"),
        (SOVStatus.NEW, "New"),
        (SOVStatus.ORDER, "Order"),
        (SOVStatus.READYTOSHIP, "Ready to Ship"),
        (SOVStatus.RETENTION, "Retention"),
    ];

    [Parameter]
    public IDocument? CurrentItem { get; set; }

    [Parameter]
    public IEnumerable<ISOV> Items { get; set; } = Enumerable.Empty<ISOV>();

    /// <summary>
    /// Selected rows for each grid. They are reassigned, not mutated, both when the grid reports a
    /// change and when OnParametersSet re-syncs from the view model.
    /// </summary>
    private HashSet<IJobSOV> _selectedJobSovs = [];
    private HashSet<ISOVPrice> _selectedPrices = [];
    private HashSet<SovWrapper> _selectedWrappers = [];
    /// <summary>
    /// Keeps one wrapper per item Id across renders, so each call to SovWrapperItems hands out the
    /// same instances while the underlying items are unchanged.
    /// </summary>
    private readonly Dictionary<string, SovWrapper> _sovWrappersById = [];

    private IEnumerable<ISOVPrice> SOVPriceItems => Items.OfType<ISOVPrice>();
    private IEnumerable<IJobSOV> JobSOVItems => Items.OfType<IJobSOV>();
    /// <summary>
    /// Not cached: every read runs GetSovWrappers. The dictionary is what keeps the returned
    /// instances stable between the selection sync and the render.
    /// </summary>
    private IEnumerable<SovWrapper> SovWrapperItems => GetSovWrappers();

    /// <summary>
    /// Runs on every parameter update, so a new Items list or an outside selection change is
    /// reflected before the next render.
    /// </summary>
    protected override void OnParametersSet() => SyncGridSelectionFromVm();

    /// <summary>
    /// The row index argument is ignored. Only group wrappers get a CSS class, so they can be
    /// styled apart from ordinary rows.
    /// </summary>
    private Func<SovWrapper, int, string> SovRowClassFunc => (item, _) =>
        item.IsGroup ? "sov-group-row" : string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Type pattern order matters: an object matching several interfaces takes the first case.
        // A null CurrentItem, or any other type, renders nothing.
        switch (CurrentItem)
        {
            case IJob:
                BuildJobSovGrid(builder);
                break;
            case IJobSOV:
                BuildPriceGrid(builder);
                break;
            case ISOVPrice or ISOVGroup or ISOVNest or ISOVLink:
                BuildWrapperGrid(builder);
                break;
        }
    }

    /// <summary>
    /// Job-level grid. The two Bid/Actual columns stack the calculated bid hours above the recorded
    /// actual hours, each formatted to two decimals.
    /// </summary>
    private void BuildJobSovGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SylanexDataGrid<IJobSOV>>(0);
        builder.AddComponentParameter(1, "Items", JobSOVItems);
        builder.AddComponentParameter(2, "CanEdit", true);
        builder.AddComponentParameter(3, "SelectedItems", _selectedJobSovs);
        builder.AddComponentParameter(4, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<IJobSOV>>(this, OnJobSovSelectionChanged));
        builder.AddComponentParameter(5, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<SelectColumn<IJobSOV>>(6);
            columns.CloseComponent();
            AddPropertyColumn<IJobSOV, string>(columns, 8, i => i.SOVName, "Name");
            AddPropertyColumn<IJobSOV, string>(columns, 13, i => i.Scope, "Description", wrapClass: "sylanex-col-wrap");
            AddPropertyColumn<IJobSOV, decimal>(columns, 20, i => i.grandtotal, "Total", format: "C2");
            AddPropertyColumn<IJobSOV, string>(columns, 26, i => i.JobType, "Job Type");
            // The row is already an ISOV, so identity selectors are passed. The wrapper grid
            // instead passes each row's inner Sov.
            columns.AddContent(31, PercentColumn<IJobSOV>(i => i));
            columns.AddContent(33, StatusColumn<IJobSOV>(i => i));
            columns.AddContent(35, FlagColumn<IJobSOV>("Active", i => i.IsActive));
            AddPropertyColumn<IJobSOV, decimal>(columns, 37, i => i.SOVDifference, "SOV Diff", format: "C2");
            AddTemplateColumn<IJobSOV>(columns, 43, "SHOP Bid/Actual", context => cell =>
            {
                AddText(cell, 0, context.Item.Calculation.ShopTotalHours.ToString("N2"));
                AddText(cell, 1, context.Item.ShopActualHours.ToString("N2"));
            });
            AddTemplateColumn<IJobSOV>(columns, 55, "FIELD Bid/Actual", context => cell =>
            {
                AddText(cell, 0, context.Item.Calculation.FieldTotalHours.ToString("N2"));
                AddText(cell, 1, context.Item.FieldActualHours.ToString("N2"));
            });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Price-level grid. Only the FOB flag is editable here, through SetPriceFob; the Active and
    /// Round checkboxes get no setter and are display only.
    /// </summary>
    private void BuildPriceGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SylanexDataGrid<ISOVPrice>>(66);
        builder.AddComponentParameter(67, "Items", SOVPriceItems);
        builder.AddComponentParameter(68, "CanEdit", true);
        builder.AddComponentParameter(69, "SelectedItems", _selectedPrices);
        builder.AddComponentParameter(70, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<ISOVPrice>>(this, OnPriceSelectionChanged));
        builder.AddComponentParameter(71, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<SelectColumn<ISOVPrice>>(72);
            columns.CloseComponent();
            AddPropertyColumn<ISOVPrice, string>(columns, 74, i => i.Name, "Name");
            columns.AddContent(79, FlagColumn<ISOVPrice>("FOB", i => i.fob, SetPriceFob));
            columns.AddContent(81, FlagColumn<ISOVPrice>("Active", i => i.IsActive));
            AddPropertyColumn<ISOVPrice, AUTO>(columns, 83, i => i.Galvanized, "Galvanized");
            AddPropertyColumn<ISOVPrice, decimal>(columns, 88, i => i.grandtotal, "Total", format: "C2");
            columns.AddContent(94, FlagColumn<ISOVPrice>("Round", i => i.RoundPrice));
            AddPropertyColumn<ISOVPrice, string>(columns, 96, i => i.JobType, "Job Type");
            columns.AddContent(101, PercentColumn<ISOVPrice>(i => i));
            columns.AddContent(103, StatusColumn<ISOVPrice>(i => i));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Grid over wrapped items. RowClassFunc marks group rows. Percent and status read and write
    /// the wrapper's Sov, so those edits land on the underlying item, not on the wrapper.
    /// </summary>
    private void BuildWrapperGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SylanexDataGrid<SovWrapper>>(104);
        builder.AddComponentParameter(105, "Items", SovWrapperItems);
        builder.AddComponentParameter(106, "Class", "sov-data-grid");
        builder.AddComponentParameter(107, "CanEdit", true);
        builder.AddComponentParameter(108, "SelectedItems", _selectedWrappers);
        builder.AddComponentParameter(109, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<SovWrapper>>(this, OnWrapperSelectionChanged));
        builder.AddComponentParameter(110, "RowClassFunc", SovRowClassFunc);
        builder.AddComponentParameter(111, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<SelectColumn<SovWrapper>>(112);
            columns.CloseComponent();
            AddPropertyColumn<SovWrapper, string>(columns, 114, i => i.Description, "Description", wrapClass: "sylanex-col-wrap");
            // The cell stacks the quantity with a caption line for totalquan, but sorting uses
            // quan alone.
            AddTemplateColumn<SovWrapper>(columns, 121, "Quan", context => cell =>
            {
                AddText(cell, 0, context.Item.quan, align: Align.Center);
                AddText(cell, 1, $"Total: {context.Item.totalquan}", Typo.caption, Align.Center);
            }, sortBy: i => i.quan, sortable: true, filterable: true);
            AddPropertyColumn<SovWrapper, string>(columns, 140, i => i.type, "Type", filterable: false);
            AddPropertyColumn<SovWrapper, string>(columns, 146, i => i.size, "Size", filterable: false);
            AddPropertyColumn<SovWrapper, string>(columns, 152, i => i.grade, "Grade", filterable: false);
            AddTemplateColumn<SovWrapper>(columns, 158, "Length", context => cell =>
            {
                AddText(cell, 0, Length.New(context.Item.length));
            }, sortBy: i => i.length, sortable: true);
            AddPropertyColumn<SovWrapper, decimal>(columns, 168, i => i.fieldhours, "Field Hours", format: "N2");
            AddPropertyColumn<SovWrapper, decimal>(columns, 174, i => i.shophours, "Shop Hours", format: "N2");
            AddPropertyColumn<SovWrapper, decimal>(columns, 180, i => i.costper, "Cost", format: "C2");
            // Rendered by CostDesigCell, so the per-unit designation is editable while sorting
            // still works on the raw costdesig value.
            AddTemplateColumn<SovWrapper>(columns, 186, "Per", CostDesigCell, sortBy: i => i.costdesig);
            AddPropertyColumn<SovWrapper, decimal>(columns, 207, i => i.SubTotal, "Sub Total", format: "C2");
            AddPropertyColumn<SovWrapper, decimal>(columns, 213, i => i.Total, "Total", format: "C2");
            columns.AddContent(219, FlagColumn<SovWrapper>("FOB", i => i.fob));
            AddPropertyColumn<SovWrapper, AUTO>(columns, 221, i => i.Galvanized, "Galvanized");
            columns.AddContent(226, FlagColumn<SovWrapper>("Active", i => i.IsActive, SetWrapperIsActive));
            columns.AddContent(228, PercentColumn<SovWrapper>(i => i.Sov));
            columns.AddContent(230, StatusColumn<SovWrapper>(i => i.Sov));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Displays the current designation. The editor lists every enum value and routes a pick to
    /// SetWrapperCostDesig, which ignores an unchanged value.
    /// </summary>
    private RenderFragment CostDesigCell(CellContext<SovWrapper> context) => cell =>
    {
        cell.OpenComponent<SylanexGridCell<SovWrapper>>(0);
        cell.AddComponentParameter(1, "Item", context.Item);
        cell.AddComponentParameter(2, "Field", nameof(SovWrapper.costdesig));
        cell.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            content.AddContent(0, context.Item.costdesig)));
        cell.AddComponentParameter(4, "Editor", (RenderFragment)(editor =>
        {
            editor.OpenComponent<SylanexSelectCell<costdesig>>(0);
            editor.AddComponentParameter(1, "Value", context.Item.costdesig);
            editor.AddComponentParameter(2, "ValueChanged",
                EventCallback.Factory.Create<costdesig>(this, v => SetWrapperCostDesig(context.Item, v)));
            editor.AddComponentParameter(3, "Label", "Per");
            editor.AddComponentParameter(4, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var designation in CostDesigs)
                {
                    options.OpenComponent<MudSelectItem<costdesig>>(0);
                    options.AddComponentParameter(1, "Value", designation);
                    options.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
                        item.AddContent(0, designation)));
                    options.CloseComponent();
                }
            }));
            editor.CloseComponent();
        }));
        cell.CloseComponent();
    };

    /// <summary>
    /// Each optional parameter is emitted only when supplied, so the column keeps its own default
    /// otherwise. The region scopes the fixed child sequence numbers 0 to 7 under the caller's
    /// sequence, which lets one helper be called many times in the same fragment.
    /// </summary>
    private static void AddPropertyColumn<TRow, TValue>(RenderTreeBuilder builder, int sequence,
        Expression<Func<TRow, TValue>> property, string title, string? format = null,
        string? wrapClass = null, bool? filterable = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PropertyColumn<TRow, TValue>>(0);
        builder.AddComponentParameter(1, "Property", property);
        builder.AddComponentParameter(2, "Title", title);
        if (format != null)
            builder.AddComponentParameter(3, "Format", format);
        // Property columns never edit inline; editable values go through template columns with
        // SylanexGridCell editors.
        builder.AddComponentParameter(4, "Editable", false);
        if (wrapClass != null)
        {
            builder.AddComponentParameter(5, "CellClass", wrapClass);
            builder.AddComponentParameter(6, "HeaderClass", wrapClass);
        }
        if (filterable.HasValue)
            builder.AddComponentParameter(7, "Filterable", filterable.Value);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same region approach as AddPropertyColumn. Sortable, SortBy and Filterable are sent only
    /// when given, and the cell content comes entirely from cellTemplate.
    /// </summary>
    private static void AddTemplateColumn<TRow>(RenderTreeBuilder builder, int sequence, string title,
        RenderFragment<CellContext<TRow>> cellTemplate, Func<TRow, object>? sortBy = null,
        bool? sortable = null, bool? filterable = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TemplateColumn<TRow>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Editable", false);
        if (sortable.HasValue)
            builder.AddComponentParameter(3, "Sortable", sortable.Value);
        if (sortBy != null)
            builder.AddComponentParameter(4, "SortBy", sortBy);
        if (filterable.HasValue)
            builder.AddComponentParameter(5, "Filterable", filterable.Value);
        builder.AddComponentParameter(6, "CellTemplate", cellTemplate);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddText(RenderTreeBuilder builder, int sequence, object? text, Typo? typo = null, Align? align = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        if (typo.HasValue)
            builder.AddComponentParameter(1, "Typo", typo.Value);
        if (align.HasValue)
            builder.AddComponentParameter(2, "Align", align.Value);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The editor works in display percent while the item stores a fraction. Entering 45 stores
    /// 0.45, and entering 150 is clamped to 1. Changes below 0.000001 are dropped, so re-entering
    /// the same figure does not commit an edit.
    /// </summary>
    private void SetPercentComplete(ISOV item, decimal displayPercent)
    {
        var value = Math.Clamp(displayPercent / 100m, 0m, 1m);
        if (Math.Abs(value - item.PercentComplete) < 0.000001m)
            return;

        item.PercentComplete = value;
        VM.CommitTakeoffEdit(item, nameof(ISOV.PercentComplete));
    }

    /// <summary>
    /// Equal values return early, so CommitTakeoffEdit is called only for a real change, with the
    /// property name identifying the field.
    /// </summary>
    private void SetStatus(ISOV item, SOVStatus value)
    {
        if (item.Status == value)
            return;

        item.Status = value;
        VM.CommitTakeoffEdit(item, nameof(ISOV.Status));
    }

    /// <summary>
    /// The sov selector maps a grid row to the item being edited. The cell shows the stored
    /// fraction with P2 formatting, so 0.4567 shows as 45.67%. The number editor is bounded 0 to
    /// 100 and starts from the fraction times 100.
    /// </summary>
    private RenderFragment PercentColumn<TRow>(Func<TRow, ISOV> sov) where TRow : class => builder =>
    {
        builder.OpenComponent<TemplateColumn<TRow>>(0);
        builder.AddComponentParameter(1, "Title", "% Complete");
        builder.AddComponentParameter(2, "SortBy", new Func<TRow, object>(r => sov(r).PercentComplete));
        // Column-level editing is off. Edits go through the Editor fragment of SylanexGridCell and
        // the Set methods, which notify the view model.
        builder.AddComponentParameter(3, "Editable", false);
        builder.AddComponentParameter(4, "CellStyle", "text-align: right;");
        builder.AddComponentParameter(5, "CellTemplate", (RenderFragment<CellContext<TRow>>)(context => cell =>
        {
            cell.OpenComponent<SylanexGridCell<TRow>>(0);
            cell.AddComponentParameter(1, "Item", context.Item);
            cell.AddComponentParameter(2, "Field", nameof(ISOV.PercentComplete));
            cell.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, sov(context.Item).PercentComplete.ToString("P2"))));
            cell.AddComponentParameter(4, "Editor", (RenderFragment)(editor =>
            {
                editor.OpenComponent<SylanexNumberCell>(0);
                editor.AddComponentParameter(1, "Percent", true);
                editor.AddComponentParameter(2, "Format", "0.00");
                editor.AddComponentParameter(3, "Min", (decimal?)0m);
                editor.AddComponentParameter(4, "Max", (decimal?)100m);
                editor.AddComponentParameter(5, "Label", "% Complete");
                // Scaled to match the editor's 0 to 100 range. SetPercentComplete divides by 100
                // on the way back.
                editor.AddComponentParameter(6, "Value", sov(context.Item).PercentComplete * 100m);
                editor.AddComponentParameter(7, "ValueChanged",
                    EventCallback.Factory.Create<decimal>(this, v => SetPercentComplete(sov(context.Item), v)));
                editor.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Sorting and display use the raw enum value, while the dropdown options take their labels
    /// from Statuses. A pick goes through SetStatus, which skips unchanged values.
    /// </summary>
    private RenderFragment StatusColumn<TRow>(Func<TRow, ISOV> sov) where TRow : class => builder =>
    {
        builder.OpenComponent<TemplateColumn<TRow>>(0);
        builder.AddComponentParameter(1, "Title", "Status");
        builder.AddComponentParameter(2, "SortBy", new Func<TRow, object>(r => sov(r).Status));
        builder.AddComponentParameter(3, "Editable", false);
        builder.AddComponentParameter(4, "CellTemplate", (RenderFragment<CellContext<TRow>>)(context => cell =>
        {
            cell.OpenComponent<SylanexGridCell<TRow>>(0);
            cell.AddComponentParameter(1, "Item", context.Item);
            cell.AddComponentParameter(2, "Field", nameof(ISOV.Status));
            cell.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, sov(context.Item).Status)));
            cell.AddComponentParameter(4, "Editor", (RenderFragment)(editor =>
            {
                editor.OpenComponent<SylanexSelectCell<SOVStatus>>(0);
                editor.AddComponentParameter(1, "Label", "Status");
                editor.AddComponentParameter(2, "Value", sov(context.Item).Status);
                editor.AddComponentParameter(3, "ValueChanged",
                    EventCallback.Factory.Create<SOVStatus>(this, v => SetStatus(sov(context.Item), v)));
                editor.AddComponentParameter(4, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var status in Statuses)
                    {
                        options.OpenComponent<MudSelectItem<SOVStatus>>(0);
                        options.AddComponentParameter(1, "Value", status.Value);
                        options.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
                            item.AddContent(0, status.Name)));
                        options.CloseComponent();
                    }
                }));
                editor.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// No equality check: every toggle writes the flag and recalculates the whole current job, not
    /// a single committed field edit.
    /// </summary>
    private void SetPriceFob(ISOVPrice item, bool value)
    {
        item.fob = value;
        VM.ReCalcCurrentJob();
    }

    /// <summary>
    /// Also recalculates the current job on each toggle, whether or not the value differs.
    /// </summary>
    private void SetWrapperIsActive(SovWrapper item, bool value)
    {
        item.IsActive = value;
        VM.ReCalcCurrentJob();
    }

    /// <summary>
    /// Returns early on an unchanged value, so reselecting the same designation does not trigger a
    /// recalculation.
    /// </summary>
    private void SetWrapperCostDesig(SovWrapper item, costdesig value)
    {
        if (item.costdesig == value)
            return;

        item.costdesig = value;
        VM.ReCalcCurrentJob();
    }

    /// <summary>
    /// Stores the grid's new set and passes it to the view model, which holds the shared selection
    /// that SyncGridSelectionFromVm reads back.
    /// </summary>
    private void OnJobSovSelectionChanged(HashSet<IJobSOV> selected)
    {
        _selectedJobSovs = selected;
        VM.SetTakeoffSelection(_selectedJobSovs);
    }

    private void OnPriceSelectionChanged(HashSet<ISOVPrice> selected)
    {
        _selectedPrices = selected;
        VM.SetTakeoffSelection(_selectedPrices);
    }

    /// <summary>
    /// The view model is given the wrapped items rather than the wrappers, so its selection refers
    /// to the same objects as in the other grids.
    /// </summary>
    private void OnWrapperSelectionChanged(HashSet<SovWrapper> selected)
    {
        _selectedWrappers = selected;
        VM.SetTakeoffSelection(_selectedWrappers.Select(w => w.Sov));
    }

    /// <summary>
    /// All three sets are rebuilt from the view model's Id collection, matching rows by Id. An Id
    /// with no row among Items is simply absent from the sets.
    /// </summary>
    private void SyncGridSelectionFromVm()
    {
        var ids = VM.SelectedTakeoffItemIds;
        _selectedJobSovs = JobSOVItems.Where(i => ids.Contains(i.Id)).ToHashSet();
        _selectedPrices = SOVPriceItems.Where(i => ids.Contains(i.Id)).ToHashSet();
        // Goes through GetSovWrappers, so the selected wrappers are the cached instances the grid
        // will render.
        _selectedWrappers = SovWrapperItems.Where(w => ids.Contains(w.Id)).ToHashSet();
    }

    /// <summary>
    /// Reuses a cached wrapper only when its Id is present and it still wraps the very same object.
    /// A new or replaced item gets a fresh wrapper. For example, if Items is reloaded with new
    /// objects under the same Ids, every wrapper is rebuilt.
    /// </summary>
    private IEnumerable<SovWrapper> GetSovWrappers()
    {
        var ids = new HashSet<string>();
        var wrappers = new List<SovWrapper>();

        foreach (var sov in Items)
        {
            ids.Add(sov.Id);
            if (!_sovWrappersById.TryGetValue(sov.Id, out var wrapper) || !ReferenceEquals(wrapper.Sov, sov))
                _sovWrappersById[sov.Id] = wrapper = new SovWrapper(sov);

            wrappers.Add(wrapper);
        }

        // Ids missing from the current Items are removed so the cache only holds live rows. The
        // key list is copied with ToList first because removing entries while enumerating the
        // dictionary's keys would throw.
        foreach (var removedId in _sovWrappersById.Keys.Where(id => !ids.Contains(id)).ToList())
            _sovWrappersById.Remove(removedId);

        return wrappers;
    }

    /// <summary>
    /// With no setter the checkbox is display only. With one, it gets a ValueChanged that calls set
    /// with the row. The two branches use different sequence numbers, so switching between them is
    /// diffed as a different component rather than a parameter change.
    /// </summary>
    private RenderFragment FlagColumn<TRow>(string title, Func<TRow, bool> value, Action<TRow, bool>? set = null) where TRow : class => builder =>
    {
        builder.OpenComponent<TemplateColumn<TRow>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "SortBy", new Func<TRow, object>(r => value(r)));
        builder.AddComponentParameter(3, "Editable", false);
        builder.AddComponentParameter(4, "CellTemplate", (RenderFragment<CellContext<TRow>>)(context => cell =>
        {
            if (set == null)
            {
                cell.OpenComponent<SylanexCheckCell>(0);
                cell.AddComponentParameter(1, "Value", value(context.Item));
                cell.AddComponentParameter(2, "Label", title);
                cell.CloseComponent();
            }
            else
            {
                cell.OpenComponent<SylanexCheckCell>(3);
                cell.AddComponentParameter(4, "Value", value(context.Item));
                cell.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, v => set(context.Item, v)));
                cell.AddComponentParameter(6, "Label", title);
                cell.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };
}
