/*
 * Renders a grid of bid items (prices, groups and parts) by building the whole render tree in
 * code, with two sets of columns. The price set is shown when CurrentItem is a bid, and the item
 * set is shown otherwise. Selection lives in a local set that is rebuilt from SelectedItems by Id
 * on every parameter update, changed through each row's select button with Shift and Ctrl rules,
 * and reported back through SelectedItemsChanged. Every cell edit goes through Edit, which changes
 * the item in place only when CanEdit is true and then raises ItemEdited. Type-switch helpers read
 * and write the fields that differ between item kinds.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Calteto.Repository;

namespace DorriRio.Blazor.Bids;

public class BidTakeoffGrid : ComponentBase
{
    /// <summary>
    /// Enumerated several times: copied to a list for range selection and counted or summed by the
    /// footers. Its order defines which rows a Shift range covers.
    /// </summary>
    [Parameter] public IEnumerable<IBidItem> Items { get; set; } = Enumerable.Empty<IBidItem>();
    /// <summary>
    /// Only its type matters here: an IBid switches the grid to the price columns.
    /// </summary>
    [Parameter] public object? CurrentItem { get; set; }
    /// <summary>
    /// Matched to Items by Id rather than by reference, so the host may pass different instances of
    /// the same rows.
    /// </summary>
    [Parameter] public HashSet<IBidItem> SelectedItems { get; set; } = new();
    /// <summary>
    /// Gates Edit and also disables checkboxes, the rating, the attention toggle and the footer
    /// inputs, so a read-only grid neither changes items nor raises ItemEdited.
    /// </summary>
    [Parameter] public bool CanEdit { get; set; }
    [Parameter] public EventCallback<HashSet<IBidItem>> SelectedItemsChanged { get; set; }
    [Parameter] public EventCallback<IBidItem> ItemOpened { get; set; }
    /// <summary>
    /// Carries no payload and is raised after any accepted change to any row.
    /// </summary>
    [Parameter] public EventCallback ItemEdited { get; set; }

    /// <summary>
    /// The set handed to the grid and its row highlighting. Each change assigns a new set instead
    /// of mutating the current one.
    /// </summary>
    private HashSet<IBidItem> _selected = new();
    /// <summary>
    /// Id of the row last chosen by a plain or Ctrl click, and the fixed start of Shift ranges.
    /// Shift clicks leave it unchanged. While it is null, a Shift click falls through to the Ctrl
    /// or single-select branch.
    /// </summary>
    private string? _anchorId;

    private const string SelectIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M30.49788,3.0910078L31.999873,4.4820083 14.811948,23.051016 5.3329883,12.811012 6.8339816,11.420011 14.811948,20.040014z M14.574,0C18.976962,-9.4518327E-08,22.927043,2.0010055,25.600997,5.1530112L24.241986,6.6220044 24.163007,6.6220044C21.862954,3.8280002 18.419955,2.0460189 14.574,2.0460192 7.6670061,2.0460189 2.0460241,7.7830141 2.0460244,14.835011 2.0460241,21.887985 7.6670061,27.624981 14.574,27.624981 21.480996,27.624981 27.101001,21.887985 27.101001,14.835011 27.101001,14.125996 27.041064,13.431997 26.92998,12.754995L28.617971,10.930992C28.954032,12.176993 29.148002,13.482992 29.148002,14.835011 29.148002,23.016004 22.610026,29.670999 14.574,29.670999 6.5379754,29.670999 0,23.016004 0,14.835011 0,6.6549939 6.5379754,-9.4518327E-08 14.574,0z\" /></svg>";

    private const string EditIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.286 -1.286 34.728 34.728\"><path fill=\"currentColor\" d=\"M1.867051,22.668933L9.3319602,30.132003 0,31.998993z M18.662943,5.8707967L26.128829,13.335851 11.199011,28.266969 3.7330038,20.800907z M25.196997,0C25.605364,-6.895516E-08,26.013352,0.15525171,26.324872,0.46575543L31.532841,5.6748109C32.155762,6.297802,32.155762,7.3078194,31.532841,7.9318176L27.994782,11.470847 20.53085,4.0047846 24.066832,0.46575543C24.379879,0.15525171,24.788628,-6.895516E-08,25.196997,0z\" /></svg>";

    private const string AttentionIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h2v2h-2zm0 4h2v6h-2zm1-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";

    private const string AttentionToggledIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";

    /// <summary>
    /// Parts get no edit button. Every other item kind does.
    /// </summary>
    private static bool CanEditRow(IBidItem item) => item is not IBidPart;
    private bool ShowPriceColumns => CurrentItem is IBid;

    /// <summary>
    /// Used only by the price Galvanized column, whose values other than YES and NO read "Galv".
    /// The item column shows the enum name instead.
    /// </summary>
    private static string GalvText(AUTO value) => value switch
    {
        AUTO.YES => "Yes",
        AUTO.NO => "No",
        _ => "Galv"
    };

    /// <summary>
    /// Prefers IDisplayPrice. Otherwise the direct cast requires the item to implement IGrandTotal.
    /// </summary>
    private static decimal RowTotal(IBidItem item) =>
        item is IDisplayPrice d ? d.DisplayPrice : ((IGrandTotal)item).grandtotal;

    /// <summary>
    /// Rounds to the nearest integer using Math.Round's default to-even rule, then clamps the
    /// result into the rating's 0 to 5 range. For example, 3.6 becomes 4, 2.5 becomes 2, 7.2
    /// becomes 5 and -1 becomes 0.
    /// </summary>
    private static int Rating(double difficulty) => (int)Math.Clamp(Math.Round(difficulty), 0, 5);

    protected override void OnParametersSet()
    {
        // Builds the local selection from the instances in Items, so the grid compares against its
        // own row objects. Selected Ids that are no longer in Items are dropped.
        var ids = SelectedItems.Select(i => i.Id).ToHashSet();
        _selected = Items.Where(i => ids.Contains(i.Id)).ToHashSet();
    }

    /// <summary>
    /// Takes the grid's own selection as the new local set and forwards the same set to the host.
    /// </summary>
    private Task OnSelectionChanged(HashSet<IBidItem> selected)
    {
        _selected = selected;
        return SelectedItemsChanged.InvokeAsync(selected);
    }

    /// <summary>
    /// Shift with a known anchor selects the contiguous range between the anchor and the clicked
    /// row, Ctrl or Meta toggles a single row, and a plain click selects only that row. For
    /// example, with rows A to E, anchor B and E already selected: Shift-click on D gives {B,C,D},
    /// and Shift+Ctrl-click on D gives {B,C,D,E}.
    /// </summary>
    private async Task SelectRow(IBidItem item, MouseEventArgs e)
    {
        // A snapshot of the current order, so the anchor and target indexes refer to the same
        // sequence.
        var list = Items.ToList();
        HashSet<IBidItem> next;
        if (e.ShiftKey && _anchorId != null)
        {
            var anchor = list.FindIndex(i => i.Id == _anchorId);
            var target = list.FindIndex(i => i.Id == item.Id);
            next = e.CtrlKey || e.MetaKey
                    ? new HashSet<IBidItem>(_selected)
                    : new HashSet<IBidItem>();
            // If the anchor row has left Items, or the clicked row is not found, only the clicked
            // row is added.
            if (anchor >= 0 && target >= 0)
            {
                var i = Math.Min(anchor, target);
                var k = Math.Max(anchor, target);
                for (var n = i; n <= k; n++)
                    next.Add(list[n]);
            }
            else next.Add(item);
        }
        else if (e.CtrlKey || e.MetaKey)
        {
            next = new HashSet<IBidItem>(_selected);
            // Looks the row up by Id because the set may hold a different instance with the same
            // Id. The instance it finds is the one removed.
            var existing = next.FirstOrDefault(i => i.Id == item.Id);
            if (existing != null) next.Remove(existing);
            else next.Add(item);
            _anchorId = item.Id;
        }
        else
        {
            next = new HashSet<IBidItem> { item };
            _anchorId = item.Id;
        }

        _selected = next;
        // The host is told about every selection change made here. The grid sees the new set on
        // the next render through _selected.
        await SelectedItemsChanged.InvokeAsync(next);
    }

    private Task EditRow(IBidItem item) => ItemOpened.InvokeAsync(item);

    /// <summary>
    /// Row clicks never change selection, because SelectOnRowClick is off. Only a second or later
    /// click (Detail counts clicks) without Ctrl or Meta opens the item.
    /// </summary>
    private Task OnRowClick(DataGridRowClickEventArgs<IBidItem> args)
    {
        if (args.MouseEventArgs is { CtrlKey: false, MetaKey: false, Detail: >= 2 })
            return ItemOpened.InvokeAsync(args.Item);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Validation callback for the length editor: null means the text is acceptable, and anything
    /// else is the message to show.
    /// </summary>
    private static string? LengthError(string value) =>
        BidTakeoffFormat.TryParseLength(value, out _)
            ? null
            : "Enter a length such as 10'-6\"."; 

    /// <summary>
    /// Accepts a real bool, or text such as "true" or "True". A null or unparseable value counts as
    /// unchecked.
    /// </summary>
    private static bool Checked(ChangeEventArgs e) =>
        e.Value is bool value ? value : bool.TryParse(e.Value?.ToString(), out var parsed) && parsed;

    /// <summary>
    /// Both flag setters pass straight through to Edit, so they share its CanEdit gate and its
    /// ItemEdited notification.
    /// </summary>
    private Task SetFlag(IBidItem item, Action assign) => Edit(assign);

    private Task SetPriceFlag(IBidItem item, Action assign) => Edit(assign);

    /// <summary>
    /// The assignment runs before ItemEdited is raised, so the host sees the new value. When
    /// CanEdit is false, the item is left unchanged and no event fires, even if an editor still
    /// calls in.
    /// </summary>
    private Task Edit(Action assign)
    {
        if (!CanEdit) return Task.CompletedTask;
        assign();
        return ItemEdited.InvokeAsync();
    }

    /// <summary>
    /// The first matching case wins, so an object implementing several of these interfaces reads
    /// the field of the earliest one listed. Null fields show as empty text.
    /// </summary>
    private static string ItemName(IBidItem item) => item switch
    {
        IBidPrice p => p.Name ?? string.Empty,
        IBidGroup g => g.mark ?? string.Empty,
        IBidPart p => p.mark ?? string.Empty,
        IBid b => b.name ?? string.Empty,
        _ => string.Empty
    };

    /// <summary>
    /// Uses the same case order as ItemName, so the field written is the field that was shown. For
    /// kinds that match no case nothing changes, but ItemEdited is still raised.
    /// </summary>
    private Task SetItemName(IBidItem item, string value) => Edit(() =>
    {
        switch (item)
        {
            case IBidPrice p:
                p.Name = value;
                break;
            case IBidGroup g:
                g.mark = value;
                break;
            case IBidPart p:
                p.mark = value;
                break;
            case IBid b:
                b.name = value;
                break;
        }
    });

    private static string FooterWidth(string value)
    {
        // Estimates 7px per character plus 24px, then clamps the result to 200 through 500. Empty
        // text counts as 12 characters, giving 108 and then 200. Forty characters give 304. Eighty
        // characters give 584, which is capped at 500.
        var width = Math.Clamp((string.IsNullOrEmpty(value)
            ? 12
            : value.Length) * 7 + 24, 200, 500);
        return $"width:{width}px";
    }

    /// <summary>
    /// Only groups and parts have a reference, matching the row footer, which is drawn only for
    /// those kinds.
    /// </summary>
    private static string ItemReference(IBidItem item) => item switch
    {
        IBidGroup g => g.reference ?? string.Empty,
        IBidPart p => p.reference ?? string.Empty,
        _ => string.Empty
    };

    private Task SetItemReference(IBidItem item, string value) => Edit(() =>
    {
        switch (item)
        {
            case IBidGroup g:
                g.reference = value;
                break;
            case IBidPart p:
                p.reference = value;
                break;
        }
    });

    private static string ItemNotes(IBidItem item) => item switch
    {
        IBidGroup g => g.notes ?? string.Empty,
        IBidPart p => p.notes ?? string.Empty,
        _ => string.Empty
    };

    private Task SetItemNotes(IBidItem item, string value) => Edit(() =>
    {
        switch (item)
        {
            case IBidGroup g:
                g.notes = value;
                break;
            case IBidPart p:
                p.notes = value;
                break;
        }
    });

    /// <summary>
    /// A part shows its per-unit quanPer and a group shows its quan, in the current culture.
    /// </summary>
    private static string ItemQuan(IBidItem item) => item switch
    {
        IBidPart p => p.quanPer.ToString(),
        IBidGroup g => g.quan.ToString(),
        _ => string.Empty
    };

    /// <summary>
    /// The total is the part's quan but the group's totalquan. A null value means no "Total:" line
    /// is drawn and the row counts as 0 in the footer sum.
    /// </summary>
    private static int? ItemTotalQuan(IBidItem item) => item switch
    {
        IBidPart p => p.quan,
        IBidGroup g => g.totalquan,
        _ => null
    };

    private static decimal ItemWeight(IBidItem item) => item switch
    {
        IBidPart p => p.weight,
        IBidGroup g => g.weight,
        _ => 0
    };

    /// <summary>
    /// Numeric counterpart of ItemQuan, read by the editor. SetItemQuan writes back to the same two
    /// fields.
    /// </summary>
    private static int ItemQuanValue(IBidItem item) => item switch
    {
        IBidPart p => p.quanPer,
        IBidGroup g => g.quan,
        _ => 0
    };

    private Task SetItemQuan(IBidItem item, int value) => Edit(() =>
    {
        switch (item)
        {
            case IBidPart p:
                p.quanPer = value;
                break;
            case IBidGroup g:
                g.quan = value;
                break;
        }
    });

    /// <summary>
    /// Text that does not parse is dropped without raising ItemEdited. The editor's LengthError
    /// validation and KeepOld setting keep the old length on screen.
    /// </summary>
    private Task SetLength(IBidPart part, string value)
    {
        if (!BidTakeoffFormat.TryParseLength(value, out var length)) return Task.CompletedTask;
        return Edit(() => part.length = length);
    }

    /// <summary>
    /// Groups show their formula's edit text. Parts show formatted minutes only when their field
    /// labor is not read-only, and otherwise fall through to an empty cell.
    /// </summary>
    private static string FieldHours(IBidItem item) => item switch
    {
        IBidGroup g => g.FieldHoursFormula.EditText,
        IBidPart p when !p.FieldLaborReadOnly => BidTakeoffFormat.MinutesText(p.FieldMinutesOT),
        _ => string.Empty
    };

    private static string ShopHours(IBidItem item) => item switch
    {
        IBidGroup g => g.ShopHoursFormula.EditText,
        IBidPart p when !p.ShopLaborReadOnly => BidTakeoffFormat.MinutesText(p.ShopMinutesOT),
        _ => string.Empty
    };

    /// <summary>
    /// The parsing runs inside the Edit lambda, so it happens only when CanEdit allows the change.
    /// </summary>
    private Task SetPartFieldMinutes(IBidPart part, string value) =>
        Edit(() => part.FieldMinutesOT = BidTakeoffFormat.ParseMinutes(value));

    private Task SetPartShopMinutes(IBidPart part, string value) =>
        Edit(() => part.ShopMinutesOT = BidTakeoffFormat.ParseMinutes(value));

    /// <summary>
    /// Sequence numbers are fixed literals for each position, as Blazor's diffing needs. Both
    /// column sets are always emitted and only their Hidden flags flip, so the column list keeps
    /// the same shape when CurrentItem changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-grid");
        builder.OpenComponent<SylanexDataGrid<IBidItem>>(2);
        builder.AddComponentParameter(3, "Items", Items);
        builder.AddComponentParameter(4, "CanEdit", CanEdit);
        // Selection changes only through the select button in each row. The row click handler only
        // handles double clicks.
        builder.AddComponentParameter(5, "SelectOnRowClick", false);
        // The grid is given the local set rather than the SelectedItems parameter, so it reflects
        // clicks right away.
        builder.AddComponentParameter(6, "SelectedItems", _selected);
        builder.AddComponentParameter(7, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<IBidItem>>(this, OnSelectionChanged));
        // Row highlighting is built from the set as of this render. Replacing _selected and
        // re-rendering refreshes it.
        builder.AddComponentParameter(8, "RowClassFunc", MudDataGridSelection.MultiRowClassFunc<IBidItem>(_selected));
        builder.AddComponentParameter(9, "RowClick",
            EventCallback.Factory.Create<DataGridRowClickEventArgs<IBidItem>>(this, OnRowClick));
        builder.AddComponentParameter(10, "Style", "height: 100%; display: flex; flex-direction: column;");
        builder.AddComponentParameter(11, "Columns", (RenderFragment)(columns =>
        {
            AddSelectColumn(columns);
            BuildPriceColumns(columns);
            BuildItemColumns(columns);
        }));
        // Each row gets a footer row, which BuildRowFooter leaves empty except for parts and
        // groups.
        builder.AddComponentParameter(12, "ChildRowContent",
            (RenderFragment<CellContext<IBidItem>>)(context => row => BuildRowFooter(row, context.Item)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// A narrow, non-sortable, non-editable column that holds the per-row select and edit buttons.
    /// </summary>
    private void AddSelectColumn(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TemplateColumn<IBidItem>>(0);
        builder.AddComponentParameter(1, "Sortable", false);
        builder.AddComponentParameter(2, "Editable", false);
        builder.AddComponentParameter(3, "HeaderClass", "bh-select-col");
        builder.AddComponentParameter(4, "CellClass", "bh-select-col");
        builder.AddComponentParameter(5, "CellTemplate",
            (RenderFragment<CellContext<IBidItem>>)(context => cell => AddRowActions(cell, context.Item)));
        builder.CloseComponent();
    }

    private void AddRowActions(RenderTreeBuilder builder, IBidItem item)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "bh-row-actions");
        // Stops clicks on the buttons from reaching the row, so double-clicking the select button
        // does not also open the item through OnRowClick.
        builder.AddEventStopPropagationAttribute(2, "onclick", true);
        builder.OpenComponent<MudIconButton>(3);
        builder.AddComponentParameter(4, "Icon", SelectIcon);
        builder.AddComponentParameter(5, "Size", Size.Small);
        builder.AddComponentParameter(6, "Title", "Select row");
        builder.AddComponentParameter(7, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, e => SelectRow(item, e)));
        builder.CloseComponent();
        if (CanEditRow(item))
        {
            builder.OpenComponent<MudIconButton>(8);
            builder.AddComponentParameter(9, "Icon", EditIcon);
            builder.AddComponentParameter(10, "Size", Size.Small);
            builder.AddComponentParameter(11, "Title", "Edit row");
            builder.AddComponentParameter(12, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => EditRow(item)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void BuildPriceColumns(RenderTreeBuilder builder)
    {
        // Price columns are hidden unless CurrentItem is a bid. BuildItemColumns uses the opposite
        // flag.
        var hidden = !ShowPriceColumns;

        // The footer shows the row count, which enumerates Items again on each render.
        AddColumn(builder, "Name", hidden, context => cell => AddPriceNameCell(cell, context.Item),
            _ => footer => footer.AddContent(0, Items.Count()));

        AddColumn(builder, "Is Base", hidden, context => cell =>
        {
            if (context.Item is IBidPrice price)
                AddCheckBox(cell, price.IsBase, e => SetPriceFlag(price, () => price.IsBase = Checked(e)));
        });

        AddColumn(builder, "Include in Base", hidden, context => cell =>
        {
            if (context.Item is IBidPrice price)
                AddCheckBox(cell, price.IncludeInBase, e => SetPriceFlag(price, () => price.IncludeInBase = Checked(e)));
        });

        // Only rows of the concrete type bidPriceVM get this checkbox. Other price rows leave the
        // cell empty.
        AddColumn(builder, "Breakout", hidden, context => cell =>
        {
            if (context.Item is bidPriceVM price)
                AddCheckBox(cell, price.BreakoutPrice, e => SetPriceFlag(price, () => price.BreakoutPrice = Checked(e)));
        });

        // The FOB, Active, Auto Scope, Galvanized and attention cells cast each row straight to
        // their interface, unlike the columns above, which test with is.
        AddFlagColumn(builder, "FOB", hidden, i => ((IJustFob)i).fob, (i, v) => ((IJustFob)i).fob = v);
        AddFlagColumn(builder, "Active", hidden, i => ((IIsActive)i).IsActive, (i, v) => ((IIsActive)i).IsActive = v);

        AddColumn(builder, "Galvanized", hidden, context => cell =>
        {
            var item = context.Item;
            // A null canEdit leaves the cell's own default in place, so every row gets an editor
            // here.
            AddGridCell(cell, item, "PriceGalvanized", null, content =>
            {
                var value = ((IGalvanized)item).Galvanized;
                content.OpenElement(0, "span");
                // The enum's default value is shown in placeholder style. A null class leaves the
                // attribute off.
                content.AddAttribute(1, "class", value == default ? "bh-placeholder" : null);
                content.AddContent(2, GalvText(value));
                content.CloseElement();
            }, GalvEditor(item, GalvText));
        });

        // Cells use currency format (C2), while the footer sum of the same RowTotal values uses
        // plain N2.
        AddColumn(builder, "Total", hidden,
            context => cell => AddNumber(cell, RowTotal(context.Item).ToString("C2")),
            _ => footer => AddNumber(footer, Items.Sum(i => RowTotal(i)).ToString("N2")));

        AddColumn(builder, "Round", hidden, context => cell =>
        {
            var item = context.Item;
            if (item is IRoundPrice round)
                AddCheckBox(cell, round.RoundPrice, e => SetFlag(item, () => round.RoundPrice = Checked(e)));
        });

        AddColumn(builder, "Job Type", hidden, context => cell =>
            cell.AddContent(0, context.Item is IBidPrice price ? price.JobType : string.Empty));

        AddFlagColumn(builder, "Auto Scope", hidden,
            i => ((IJobScope)i).AutoCombineScope, (i, v) => ((IJobScope)i).AutoCombineScope = v);

        // Only price rows get a rating. The stored difficulty is rounded and clamped for display,
        // and a chosen star count is written back as a whole number.
        AddColumn(builder, "Difficulty", hidden, context => cell =>
        {
            if (context.Item is not IBidPrice price) return;
            cell.OpenComponent<MudRating>(0);
            cell.AddComponentParameter(1, "SelectedValue", Rating(price.difficulty));
            cell.AddComponentParameter(2, "ReadOnly", !CanEdit);
            cell.AddComponentParameter(3, "SelectedValueChanged",
                EventCallback.Factory.Create<int>(this, v => SetPriceFlag(price, () => price.difficulty = v)));
            cell.AddComponentParameter(4, "MaxValue", 5);
            cell.AddComponentParameter(5, "Size", Size.Small);
            cell.AddComponentParameter(6, "Color", Color.Info);
            cell.CloseComponent();
        });

        // Built by hand instead of through AddColumn because it needs an icon header and a fixed
        // width.
        builder.OpenComponent<TemplateColumn<IBidItem>>(0);
        builder.AddComponentParameter(1, "Title", "");
        builder.AddComponentParameter(2, "Editable", false);
        builder.AddComponentParameter(3, "Sortable", false);
        builder.AddComponentParameter(4, "HeaderStyle", "width: 28px;");
        builder.AddComponentParameter(5, "Hidden", hidden);
        builder.AddComponentParameter(6, "HeaderTemplate", (RenderFragment<HeaderContext<IBidItem>>)(_ => header =>
        {
            header.OpenComponent<MudIcon>(0);
            header.AddComponentParameter(1, "Icon", AttentionIcon);
            header.AddComponentParameter(2, "Size", Size.Small);
            header.AddComponentParameter(3, "Title", "Needs attention");
            header.CloseComponent();
        }));
        builder.AddComponentParameter(7, "CellTemplate", (RenderFragment<CellContext<IBidItem>>)(context => cell =>
        {
            var item = context.Item;
            cell.OpenComponent<MudToggleIconButton>(0);
            cell.AddComponentParameter(1, "Toggled", ((INeedsAttention)item).NeedsAttention);
            cell.AddComponentParameter(2, "Disabled", !CanEdit);
            // Toggling goes through SetFlag, so it respects CanEdit and raises ItemEdited like the
            // checkboxes do.
            cell.AddComponentParameter(3, "ToggledChanged",
                EventCallback.Factory.Create<bool>(this, v => SetFlag(item, () => ((INeedsAttention)item).NeedsAttention = v)));
            cell.AddComponentParameter(4, "Icon", AttentionIcon);
            cell.AddComponentParameter(5, "ToggledIcon", AttentionToggledIcon);
            cell.AddComponentParameter(6, "Size", Size.Small);
            cell.AddComponentParameter(7, "title", "Needs attention");
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void AddPriceNameCell(RenderTreeBuilder builder, IBidItem item)
    {
        // Only price rows are editable. Other kinds show their ItemName read-only, with "Price
        // Name" as the placeholder when it is empty.
        var name = item is IBidPrice price ? price.Name : ItemName(item);
        AddGridCell(builder, item, "Name", item is IBidPrice,
            content => AddPlaceholderText(content, name, "Price Name"),
            editor =>
            {
                if (item is IBidPrice editPrice)
                    AddTextCell(editor, editPrice.Name, v => Edit(() => editPrice.Name = v), "Name", "Price Name");
            });
    }

    private void BuildItemColumns(RenderTreeBuilder builder)
    {
        // The item columns are visible exactly when the price columns are hidden.
        var hidden = ShowPriceColumns;

        AddColumn(builder, "Description", hidden, context => cell =>
        {
            var item = context.Item;
            var name = ItemName(item);
            // The editor writes through SetItemName, which picks the field by item kind. A null
            // value is stored as empty text.
            AddGridCell(cell, item, "Description", null,
                content => AddPlaceholderText(content, name, "Description"),
                editor => AddTextCell(editor, name, v => SetItemName(item, v ?? string.Empty), "Description", "Description"));
        }, _ => footer => footer.AddContent(0, Items.Count()));

        AddColumn(builder, "Quan", hidden, context => cell =>
        {
            var item = context.Item;
            // Only parts and groups can edit quantity, which is per-unit for parts and the group's
            // own quan for groups.
            AddGridCell(cell, item, "Quan", item is IBidPart or IBidGroup,
                content =>
                {
                    AddCenteredText(content, ItemQuan(item));
                    if (ItemTotalQuan(item) is int total)
                        AddSubLine(content, $"Total: {total}");
                },
                editor =>
                {
                    editor.OpenComponent<SylanexNumberCell>(0);
                    editor.AddComponentParameter(1, "Value", (decimal)ItemQuanValue(item));
                    editor.AddComponentParameter(2, "ValueChanged",
                        EventCallback.Factory.Create<decimal>(this, v => SetItemQuan(item, (int)v)));
                    editor.AddComponentParameter(3, "Format", "0");
                    editor.AddComponentParameter(4, "IntBacked", true);
                    editor.AddComponentParameter(5, "Validation", (Func<decimal, string>)SylanexGridFormat.WholeNumber);
                    editor.AddComponentParameter(6, "InvalidOnSave", SylanexInvalidSave.KeepOld);
                    editor.AddComponentParameter(7, "Label", "Quan");
                    editor.CloseComponent();
                });
        }, _ => footer => footer.AddContent(0, Items.Sum(i => ItemTotalQuan(i).GetValueOrDefault()).ToString("N2")));

        // These three columns compute their own Hidden flag from ShowPriceColumns and write
        // through the part's SetType, SetSize and SetGrade methods rather than assigning fields.
        AddPartTextColumn(builder, "Type", p => p.type, (p, v) => p.SetType(v));
        AddPartTextColumn(builder, "Size", p => p.size, (p, v) => p.SetSize(v));
        AddPartTextColumn(builder, "Grade", p => p.grade, (p, v) => p.SetGrade(v));

        AddColumn(builder, "Length", hidden, context => cell =>
        {
            var item = context.Item;
            // Only parts have a length. The displayed and edited text both come from
            // BidTakeoffFormat.Length.
            AddGridCell(cell, item, "Length", item is IBidPart,
                content => content.AddContent(0, item is IBidPart part ? BidTakeoffFormat.Length(part.length) : string.Empty),
                editor =>
                {
                    if (item is not IBidPart editPart) return;
                    editor.OpenComponent<SylanexTextCell>(0);
                    editor.AddComponentParameter(1, "Value", BidTakeoffFormat.Length(editPart.length));
                    editor.AddComponentParameter(2, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, v => SetLength(editPart, v)));
                    editor.AddComponentParameter(3, "Validation", (Func<string, string?>)LengthError);
                    editor.AddComponentParameter(4, "InvalidOnSave", SylanexInvalidSave.KeepOld);
                    editor.AddComponentParameter(5, "Label", "Length");
                    editor.CloseComponent();
                });
        });

        AddColumn(builder, "Field Hours", hidden, context => cell =>
        {
            var item = context.Item;
            // Groups are always editable. Parts are editable only when their field labor is not
            // read-only, which matches what FieldHours displays.
            AddGridCell(cell, item, "FieldHours",
                item is IBidGroup || item is IBidPart { FieldLaborReadOnly: false },
                content =>
                {
                    AddCenteredText(content, FieldHours(item));
                    if (item is IBidPart part && !part.FieldLaborReadOnly)
                        AddSubLine(content, BidTakeoffFormat.FieldHoursLine(part));
                },
                editor =>
                {
                    // Groups edit their formula text directly, while parts edit minutes that are
                    // parsed on save.
                    if (item is IBidGroup editGroup)
                        AddTextCell(editor, editGroup.FieldHoursFormula.EditText,
                            v => Edit(() => editGroup.FieldHoursFormula.EditText = v), "Field Hours");
                    else if (item is IBidPart editPart)
                        AddTextCell(editor, BidTakeoffFormat.MinutesText(editPart.FieldMinutesOT),
                            v => SetPartFieldMinutes(editPart, v), "Field Hours");
                });
        });

        AddColumn(builder, "Shop Hours", hidden, context => cell =>
        {
            var item = context.Item;
            // Follows the same rules as Field Hours, using the shop labor flags and minutes.
            AddGridCell(cell, item, "ShopHours",
                item is IBidGroup || item is IBidPart { ShopLaborReadOnly: false },
                content =>
                {
                    AddCenteredText(content, ShopHours(item));
                    if (item is IBidPart part && !part.ShopLaborReadOnly)
                        AddSubLine(content, BidTakeoffFormat.ShopHoursLine(part));
                },
                editor =>
                {
                    if (item is IBidGroup editGroup)
                        AddTextCell(editor, editGroup.ShopHoursFormula.EditText,
                            v => Edit(() => editGroup.ShopHoursFormula.EditText = v), "Shop Hours");
                    else if (item is IBidPart editPart)
                        AddTextCell(editor, BidTakeoffFormat.MinutesText(editPart.ShopMinutesOT),
                            v => SetPartShopMinutes(editPart, v), "Shop Hours");
                });
        });

        AddColumn(builder, "Cost", hidden, context => cell =>
        {
            var item = context.Item;
            AddGridCell(cell, item, "Cost", item is IBidPart,
                content => content.AddContent(0, item is IBidPart part ? part.costper.ToString("0.0####") : string.Empty),
                editor =>
                {
                    if (item is not IBidPart editPart) return;
                    editor.OpenComponent<SylanexNumberCell>(0);
                    editor.AddComponentParameter(1, "Value", editPart.costper);
                    editor.AddComponentParameter(2, "ValueChanged",
                        EventCallback.Factory.Create<decimal>(this, v => Edit(() => editPart.SetCostPer(v))));
                    editor.AddComponentParameter(3, "Format", "0.0####");
                    editor.AddComponentParameter(4, "Label", "Cost");
                    editor.CloseComponent();
                });
        });

        AddColumn(builder, "Per", hidden, context => cell =>
        {
            var item = context.Item;
            AddGridCell(cell, item, "Per", item is IBidPart,
                content => content.AddContent(0, item is IBidPart part ? part.costdesig.ToString() : string.Empty),
                editor =>
                {
                    if (item is not IBidPart editPart) return;
                    editor.OpenComponent<SylanexSelectCell<costdesig>>(0);
                    editor.AddComponentParameter(1, "Value", editPart.costdesig);
                    editor.AddComponentParameter(2, "ValueChanged",
                        EventCallback.Factory.Create<costdesig>(this, v => Edit(() => editPart.SetCostDesig(v))));
                    editor.AddComponentParameter(3, "Label", "Per");
                    editor.AddComponentParameter(4, "ChildContent", (RenderFragment)(options =>
                    {
                        // Offers every value of the costdesig enum, each labelled with its name.
                        foreach (var option in Enum.GetValues<costdesig>())
                        {
                            options.OpenComponent<MudSelectItem<costdesig>>(0);
                            options.AddComponentParameter(1, "Value", option);
                            options.AddComponentParameter(2, "ChildContent",
                                (RenderFragment)(optionContent => optionContent.AddContent(0, option)));
                            options.CloseComponent();
                        }
                    }));
                    editor.CloseComponent();
                });
        });

        // Only parts have a sub total. Other rows show an empty cell.
        AddColumn(builder, "Sub Total", hidden, context => cell =>
            AddNumber(cell, context.Item is IBidPart part ? part.totalcost.ToString("C2") : string.Empty));

        AddColumn(builder, "Total", hidden, context => cell =>
        {
            var item = context.Item;
            // Uses grandtotal directly rather than RowTotal, so every row must implement
            // IGrandTotal. The weight is shown as a smaller line beneath.
            AddNumber(cell, ((IGrandTotal)item).grandtotal.ToString("C2"));
            AddNumber(cell, BidTakeoffFormat.Weight(ItemWeight(item)), "bh-sub bh-num");
        }, _ => footer => AddNumber(footer, Items.Sum(i => ((IGrandTotal)i).grandtotal).ToString("N2")));

        // FOB, Active and Auto Scope appear in both column sets with the same read and write
        // delegates, and the Hidden flag decides which copy shows.
        AddFlagColumn(builder, "FOB", hidden, i => ((IJustFob)i).fob, (i, v) => ((IJustFob)i).fob = v);

        AddColumn(builder, "Galvanized", hidden, context => cell =>
        {
            var item = context.Item;
            AddGridCell(cell, item, "Galvanized", null,
                content => content.AddContent(0, ((IGalvanized)item).Galvanized),
                GalvEditor(item, option => option.ToString()));
        });

        AddFlagColumn(builder, "Active", hidden, i => ((IIsActive)i).IsActive, (i, v) => ((IIsActive)i).IsActive = v);
        AddFlagColumn(builder, "Auto Scope", hidden,
            i => ((IJobScope)i).AutoCombineScope, (i, v) => ((IJobScope)i).AutoCombineScope = v);

        // The item set shows attention as a checkbox rather than the toggle icon used in the price
        // set.
        AddColumn(builder, "Attention", hidden, context => cell =>
        {
            var item = context.Item;
            AddCheckBox(cell, ((INeedsAttention)item).NeedsAttention, e =>
            {
                // Like the other flags, this checkbox goes through SetFlag, so the host is
                // notified of the change.
                return SetFlag(item, () => ((INeedsAttention)item).NeedsAttention = Checked(e));
            });
        });
    }

    private void BuildRowFooter(RenderTreeBuilder builder, IBidItem item)
    {
        // Groups and parts are the only kinds with a reference and notes. Other rows get an empty
        // footer.
        if (item is not (IBidPart or IBidGroup)) return;
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 2);
        builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(4, "Class", "bh-row-footer");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(fields =>
        {
            AddFooterField(fields, ItemReference(item), "Reference", v => SetItemReference(item, v));
            AddFooterField(fields, ItemNotes(item), "Notes", v => SetItemNotes(item, v));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A plain input whose onchange fires when the value is committed rather than on each
    /// keystroke. A null value is passed on as empty text. It is read-only when CanEdit is false,
    /// and its width follows the text rendered at that time.
    /// </summary>
    private void AddFooterField(RenderTreeBuilder builder, string value, string placeholder, Func<string, Task> changed)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", "bh-input left bh-row-footer-field");
        builder.AddAttribute(2, "readonly", !CanEdit);
        builder.AddAttribute(3, "style", FooterWidth(value));
        builder.AddAttribute(4, "placeholder", placeholder);
        builder.AddAttribute(5, "value", value);
        builder.AddAttribute(6, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => changed(e.Value?.ToString() ?? string.Empty)));
        builder.CloseElement();
    }

    /// <summary>
    /// Built-in grid editing is turned off. Changes come only from the editors and checkboxes that
    /// the cell templates supply, and the footer is added only when one is given.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, string title, bool hidden,
        RenderFragment<CellContext<IBidItem>> cell, RenderFragment<FooterContext<IBidItem>>? footer = null)
    {
        builder.OpenComponent<TemplateColumn<IBidItem>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Editable", false);
        builder.AddComponentParameter(3, "Hidden", hidden);
        builder.AddComponentParameter(4, "CellTemplate", cell);
        if (footer != null)
            builder.AddComponentParameter(5, "FooterTemplate", footer);
        builder.CloseComponent();
    }

    /// <summary>
    /// The read and write delegates pick the flag. A change goes through SetFlag, so CanEdit and
    /// ItemEdited apply.
    /// </summary>
    private void AddFlagColumn(RenderTreeBuilder builder, string title, bool hidden,
        Func<IBidItem, bool> read, Action<IBidItem, bool> write) =>
        AddColumn(builder, title, hidden, context => cell =>
        {
            var item = context.Item;
            AddCheckBox(cell, read(item), e => SetFlag(item, () => write(item, Checked(e))));
        });

    /// <summary>
    /// Takes its Hidden flag from ShowPriceColumns, the same flag BuildItemColumns uses, and only
    /// parts are editable.
    /// </summary>
    private void AddPartTextColumn(RenderTreeBuilder builder, string title,
        Func<IBidPart, string> read, Action<IBidPart, string> write) =>
        AddColumn(builder, title, ShowPriceColumns, context => cell =>
        {
            var item = context.Item;
            AddGridCell(cell, item, title, item is IBidPart,
                content => content.AddContent(0, item is IBidPart part ? read(part) : string.Empty),
                editor =>
                {
                    if (item is IBidPart editPart)
                        AddTextCell(editor, read(editPart), v => Edit(() => write(editPart, v)), title);
                });
        });

    /// <summary>
    /// A null canEdit leaves the CanEdit parameter unset so the cell keeps its own default. The
    /// field name labels which column the cell belongs to.
    /// </summary>
    private static void AddGridCell(RenderTreeBuilder builder, IBidItem item, string field, bool? canEdit,
        RenderFragment content, RenderFragment editor)
    {
        builder.OpenComponent<SylanexGridCell<IBidItem>>(0);
        builder.AddComponentParameter(1, "Item", item);
        builder.AddComponentParameter(2, "Field", field);
        if (canEdit.HasValue)
            builder.AddComponentParameter(3, "CanEdit", canEdit.Value);
        builder.AddComponentParameter(4, "ChildContent", content);
        builder.AddComponentParameter(5, "Editor", editor);
        builder.CloseComponent();
    }

    /// <summary>
    /// The placeholder is passed only when one is given.
    /// </summary>
    private void AddTextCell(RenderTreeBuilder builder, string? value, Func<string, Task> changed,
        string label, string? placeholder = null)
    {
        builder.OpenComponent<SylanexTextCell>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        if (placeholder != null)
            builder.AddComponentParameter(3, "Placeholder", placeholder);
        builder.AddComponentParameter(4, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>
    /// The checked state is written one way from the model. After a change, what is shown depends
    /// on the handler updating the item before the next render.
    /// </summary>
    private void AddCheckBox(RenderTreeBuilder builder, bool value, Func<ChangeEventArgs, Task> changed)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "checkbox");
        builder.AddAttribute(2, "class", "bh-check");
        builder.AddAttribute(3, "disabled", !CanEdit);
        builder.AddAttribute(4, "checked", value);
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, changed));
        builder.CloseElement();
    }

    /// <summary>
    /// Empty or null text shows the placeholder in placeholder style. Otherwise the class attribute
    /// is left off.
    /// </summary>
    private static void AddPlaceholderText(RenderTreeBuilder builder, string? text, string placeholder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", string.IsNullOrEmpty(text) ? "bh-placeholder" : null);
        builder.AddContent(2, string.IsNullOrEmpty(text) ? placeholder : text);
        builder.CloseElement();
    }

    private static void AddCenteredText(RenderTreeBuilder builder, string text)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "bh-center");
        builder.AddContent(2, text);
        builder.CloseElement();
    }

    private static void AddSubLine(RenderTreeBuilder builder, string text)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "bh-sub");
        builder.AddAttribute(2, "style", "text-align: center;");
        builder.AddContent(3, text);
        builder.CloseElement();
    }

    private static void AddNumber(RenderTreeBuilder builder, string text, string cssClass = "bh-num")
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Returns a fragment that both Galvanized columns use as their editor. Only the option labels
    /// differ, and the chosen value is written through Edit.
    /// </summary>
    private RenderFragment GalvEditor(IBidItem item, Func<AUTO, string> text) => builder =>
    {
        builder.OpenComponent<SylanexSelectCell<AUTO>>(0);
        builder.AddComponentParameter(1, "Value", ((IGalvanized)item).Galvanized);
        builder.AddComponentParameter(2, "ValueChanged",
            EventCallback.Factory.Create<AUTO>(this, v => Edit(() => ((IGalvanized)item).Galvanized = v)));
        builder.AddComponentParameter(3, "Label", "Galvanized");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var option in Enum.GetValues<AUTO>())
            {
                options.OpenComponent<MudSelectItem<AUTO>>(0);
                options.AddComponentParameter(1, "Value", option);
                options.AddComponentParameter(2, "ChildContent",
                    (RenderFragment)(optionContent => optionContent.AddContent(0, text(option))));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };
}
