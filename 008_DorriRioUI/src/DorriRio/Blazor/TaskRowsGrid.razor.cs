/*
 * Renders the workbench's task rows as a data grid with inline cell editors, a per-row select
 * button and editor dialog, and an optional column order picker. Cell edits write straight to each
 * ITaskRow, while selection flows between the local _selected set, the grid and VM.SelectedTask.
 * Each open cell edit takes a row hold, and the first one snapshots every row's sort rank into
 * _frozen, which PinnedRank serves to the grid until a delay after the last edit closes. A
 * one-minute PeriodicTimer refreshes the time handed to due cells, and Dispose stops it and
 * releases the cell edits' holds.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Blazor;

/// <summary>Task workbench rows on the Mud data grid: cell editing, selection, and the row editor dialog.</summary>
public class TaskRowsGrid : ViewModelComponentBase<ITaskWorkbench>
{
    /// <summary>
    /// Builds the markup by hand with RenderTreeBuilder. The sequence numbers are literal constants
    /// that rise in code order, and Blazor's diffing relies on them to match frames between
    /// renders, so new frames need fresh literal numbers rather than renumbering or computed
    /// values. Gaps in the numbering are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null class value makes Blazor leave the attribute out, so without Fill the host div
        // carries no class at all.
        builder.AddAttribute(1, "class", Fill ? "tasks-grid-host" : null);
        if (ShowColumnOrderMenu)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tasks-standalone-tools sc-menu-bar");
            // The picker only reports a mode. SetColumnOrder stores it, and the EventCallback
            // bound to this component then re-renders it, so the grid below picks up the new order
            // unless the Order parameter is set.
            builder.OpenComponent<TaskColumnOrderPicker>(4);
            builder.AddComponentParameter(5, "UserKey", VM.ColumnOrderUserKey);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<TaskColumnOrderMode>(this, SetColumnOrder));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.OpenComponent<SylanexDataGrid<ITaskRow>>(7);
        // Order wins over the picker's choice. While Order is set, picking in the menu still
        // updates _columnOrder, but nothing visible changes until Order becomes null.
        builder.AddComponentParameter(8, "ColumnOrder", TaskColumnOrder.Keys(Order ?? _columnOrder));
        builder.AddComponentParameter(9, "Items", VM.Tasks);
        // PinnedRank is the same cached delegate on every render. It reads _frozen at call time,
        // so freezing and releasing ranks change the order without a new function being passed.
        builder.AddComponentParameter(10, "PinnedOrder", PinnedRank);
        builder.AddComponentParameter(11, "HorizontalScrollbar", false);
        builder.AddComponentParameter(12, "Filterable", false);
        // The grid gets the current _selected set and reports changes through OnSelected.
        // SelectLine and SyncSelected also replace the set, and the next render hands the
        // replacement in.
        builder.AddComponentParameter(13, "SelectedItems", _selected);
        builder.AddComponentParameter(14, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<ITaskRow>>(this, OnSelected));
        // CurrentItem follows the workbench's SelectedTask, and OnCurrent writes the grid's choice
        // back to it, so either side can move the current row.
        builder.AddComponentParameter(15, "CurrentItem", VM.SelectedTask);
        builder.AddComponentParameter(16, "CurrentItemChanged", EventCallback.Factory.Create<ITaskRow>(this, OnCurrent));
        builder.AddComponentParameter(17, "RowClassFunc", new Func<ITaskRow, int, string>(RowClass));
        builder.AddComponentParameter(18, "CanEdit", VM.IsEditable);
        // This is a plain Action rather than an EventCallback, so the grid's report of the row
        // under edit does not by itself re-render this component. OnEditRow only updates holds and
        // frozen ranks.
        builder.AddComponentParameter(19, "EditRowChanged", new Action<ITaskRow>(OnEditRow));
        builder.AddComponentParameter(20, "Virtualize", false);
        // With 100 rows per page and virtualization off, every row on the current page is
        // rendered. The pager fragment is attached only when Paginate is set.
        builder.AddComponentParameter(21, "RowsPerPage", 100);
        builder.AddComponentParameter(22, "PagerContent", Paginate ? TaskPager : null);
        // Fill drives the host class, the fixed footer, the 100% height and the flex column style
        // together, so the grid stretches to its container and keeps its footer in view.
        builder.AddComponentParameter(23, "FixedFooter", Fill);
        builder.AddComponentParameter(24, "Height", Fill ? "100%" : null);
        builder.AddComponentParameter(25, "Class", GridClass);
        builder.AddComponentParameter(26, "FilterCaseSensitivity", DataGridFilterCaseSensitivity.CaseInsensitive);
        builder.AddComponentParameter(27, "Style", Fill ? "height: 100%; display: flex; flex-direction: column;" : null);
        builder.AddAttribute(28, "Columns", (RenderFragment)(columns =>
        {
            // row actions: select, then edit
            columns.OpenComponent<TemplateColumn<ITaskRow>>(29);
            columns.AddComponentParameter(30, "Tag", "task-actions");
            columns.AddComponentParameter(31, "Sortable", false);
            columns.AddComponentParameter(32, "Filterable", false);
            columns.AddComponentParameter(33, "Editable", false);
            columns.AddComponentParameter(34, "Hideable", false);
            columns.AddComponentParameter(35, "ShowColumnOptions", false);
            columns.AddComponentParameter(36, "HeaderClass", "tasks-actions-col");
            columns.AddComponentParameter(37, "CellClass", "tasks-actions-col");
            columns.AddComponentParameter(38, "FooterClass", "tasks-actions-col");
            columns.AddAttribute(39, "HeaderTemplate", (RenderFragment<HeaderContext<ITaskRow>>)(context => header =>
                header.AddMarkupContent(40, "<span class=\"mud-sr-only\">Row actions</span>")));
            columns.AddAttribute(41, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenElement(42, "div");
                cell.AddAttribute(43, "class", "tasks-row-actions");
                cell.OpenElement(44, "button");
                cell.AddAttribute(45, "type", "button");
                cell.AddAttribute(46, "class", "tasks-row-select");
                cell.AddAttribute(47, "title", "Select row");
                cell.AddAttribute(48, "aria-label", "Select row");
                // aria-pressed is recomputed from _selected on each render, so it follows
                // selection changes made through the grid, SelectLine and SyncSelected alike.
                cell.AddAttribute(49, "aria-pressed", _selected.Contains(context.Item) ? "true" : "false");
                // The click passes its MouseEventArgs so SelectLine can read Ctrl or Meta for
                // additive selection. Stopping propagation keeps the same click from also acting
                // as a click on the row beneath.
                cell.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => { SelectLine(context.Item, e); }));
                cell.AddEventStopPropagationAttribute(51, "onclick", true);
                cell.AddContent(52, (MarkupString)"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M30.49788,3.0910078L31.999873,4.4820083 14.811948,23.051016 5.3329883,12.811012 6.8339816,11.420011 14.811948,20.040014z M14.574,0C18.976962,-9.4518327E-08,22.927043,2.0010055,25.600997,5.1530112L24.241986,6.6220044 24.163007,6.6220044C21.862954,3.8280002 18.419955,2.0460189 14.574,2.0460192 7.6670061,2.0460189 2.0460241,7.7830141 2.0460244,14.835011 2.0460241,21.887985 7.6670061,27.624981 14.574,27.624981 21.480996,27.624981 27.101001,21.887985 27.101001,14.835011 27.101001,14.125996 27.041064,13.431997 26.92998,12.754995L28.617971,10.930992C28.954032,12.176993 29.148002,13.482992 29.148002,14.835011 29.148002,23.016004 22.610026,29.670999 14.574,29.670999 6.5379754,29.670999 0,23.016004 0,14.835011 0,6.6549939 6.5379754,-9.4518327E-08 14.574,0z\" /></svg>");
                cell.CloseElement();
                cell.AddMarkupContent(53, " ");
                cell.OpenComponent<MudTooltip>(54);
                cell.AddComponentParameter(55, "Text", "Edit");
                cell.AddComponentParameter(56, "ShowOnFocus", true);
                cell.AddAttribute(57, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(58, "button");
                    content.AddAttribute(59, "type", "button");
                    content.AddAttribute(60, "class", "tasks-edit-open");
                    content.AddAttribute(61, "title", "Edit");
                    content.AddAttribute(62, "aria-label", "Edit");
                    // OpenEditor is async and the EventCallback awaits it, so an exception from
                    // showing the dialog surfaces through Blazor's event handling.
                    content.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditor(context.Item)));
                    content.AddEventStopPropagationAttribute(64, "onclick", true);
                    content.OpenComponent<MudIcon>(65);
                    content.AddComponentParameter(66, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                    content.AddComponentParameter(67, "Size", Size.Small);
                    content.CloseComponent();
                    content.CloseElement();
                }));
                cell.CloseComponent();
                cell.CloseElement();
            }));
            columns.CloseComponent();

            // assignee
            columns.OpenComponent<TemplateColumn<ITaskRow>>(69);
            columns.AddComponentParameter(70, "Tag", "task-assigned");
            columns.AddComponentParameter(71, "Title", "Assigned To");
            columns.AddComponentParameter(72, "Sortable", true);
            // A row with no assignee compares as an empty name rather than null when sorting.
            columns.AddComponentParameter(73, "SortBy", new Func<ITaskRow, object>(t => t.AssignedTo?.DisplayName ?? string.Empty));
            columns.AddComponentParameter(74, "Editable", false);
            columns.AddComponentParameter(75, "HeaderClass", "tasks-col-assigned");
            columns.AddComponentParameter(76, "CellClass", "tasks-col-assigned");
            columns.AddComponentParameter(77, "FooterClass", "tasks-col-assigned");
            columns.AddAttribute(78, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<SylanexGridCell<ITaskRow>>(79);
                cell.AddComponentParameter(80, "Item", context.Item);
                cell.AddComponentParameter(81, "Field", "AssignedTo");
                // CanEdit is evaluated per row on each render, so a row that becomes completed, or
                // a page that stops being editable, turns this cell read-only at the next render.
                cell.AddComponentParameter(82, "CanEdit", CanEdit(context.Item));
                cell.AddAttribute(83, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(84, "span");
                    content.AddAttribute(85, "class", "tasks-ellipsis");
                    content.AddAttribute(86, "title", context.Item.AssignedTo?.DisplayName);
                    content.AddContent(87, context.Item.AssignedTo?.DisplayName);
                    content.CloseElement();
                }));
                cell.AddAttribute(88, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexAutocompleteCell<UserLink>>(89);
                    editor.AddComponentParameter(90, "Value", context.Item.AssignedTo);
                    // Whatever UserLink the editor reports, null included, is written straight
                    // onto the row.
                    editor.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<UserLink>(this, v => { context.Item.AssignedTo = v; }));
                    // SearchUsers caps its results at 25, matching MaxItems below.
                    editor.AddComponentParameter(92, "SearchFunc", new Func<string, System.Threading.CancellationToken, Task<IEnumerable<UserLink>>>(SearchUsers));
                    editor.AddComponentParameter(93, "ToStringFunc", new Func<UserLink, string>(u => u?.DisplayName ?? string.Empty));
                    editor.AddComponentParameter(94, "Placeholder", "Name");
                    editor.AddComponentParameter(95, "Label", "Assigned To");
                    editor.AddComponentParameter(96, "MaxItems", 25);
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            columns.AddAttribute(97, "FooterTemplate", (RenderFragment<FooterContext<ITaskRow>>)(context => footer =>
                footer.AddContent(98, VM.Tasks?.Count ?? 0)));
            columns.CloseComponent();

            // due date
            columns.OpenComponent<TemplateColumn<ITaskRow>>(100);
            columns.AddComponentParameter(101, "Tag", "task-due");
            columns.AddComponentParameter(102, "Title", "Due Date");
            columns.AddComponentParameter(103, "Sortable", true);
            columns.AddComponentParameter(104, "SortBy", new Func<ITaskRow, object>(t => t.DateDue));
            columns.AddComponentParameter(105, "HeaderClass", "tasks-col-due");
            columns.AddComponentParameter(106, "CellClass", "tasks-col-due");
            columns.AddComponentParameter(107, "FooterClass", "tasks-col-due");
            columns.AddComponentParameter(108, "Editable", false);
            columns.AddAttribute(109, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<TaskDueCell>(110);
                cell.AddComponentParameter(111, "Date", context.Item.DateDue);
                cell.AddComponentParameter(112, "DueTimeSet", context.Item.DueTimeSet);
                // Every due cell gets the same _dueNow, refreshed once a minute by
                // RefreshDueAsync, so a due cell's view of the present is at most about a minute
                // old.
                cell.AddComponentParameter(113, "CurrentTime", (DateTime?)_dueNow);
                cell.AddComponentParameter(114, "Completed", context.Item.Completed);
                // A commit carries both the date and whether a time of day was set, and
                // TaskDueTime.Apply writes them to the row together.
                cell.AddComponentParameter(115, "Committed", EventCallback.Factory.Create<TaskDueTime.DueCommit>(this, commit => { TaskDueTime.Apply(context.Item, commit.Due, commit.DueTimeSet); }));
                // Opening the due editor registers an edit under the due key through NoteEdit,
                // which holds the row and freezes ranks. Closing it releases that edit, so the row
                // does not move while a date is being picked.
                cell.AddComponentParameter(116, "EditingChanged", new Action<bool>(open => NoteEdit(DueEdit, context.Item, open)));
                cell.AddComponentParameter(117, "Editable", CanEdit(context.Item));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // glue
            columns.OpenComponent<TemplateColumn<ITaskRow>>(119);
            columns.AddComponentParameter(120, "Tag", "task-glue");
            columns.AddComponentParameter(121, "Title", "Glued to");
            columns.AddComponentParameter(122, "Sortable", true);
            columns.AddComponentParameter(123, "SortBy", new Func<ITaskRow, object>(t => t.GlueText));
            columns.AddComponentParameter(124, "HeaderClass", "tasks-col-glue");
            columns.AddComponentParameter(125, "CellClass", "tasks-col-glue");
            columns.AddComponentParameter(126, "FooterClass", "tasks-col-glue");
            columns.AddComponentParameter(127, "Editable", false);
            columns.AddAttribute(128, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<TaskGlueButton>(129);
                cell.AddComponentParameter(130, "Item", context.Item);
                // The glue button gets the page the rows belong to, which is null when
                // ParentDocument is not set.
                cell.AddComponentParameter(131, "ParentDocument", ParentDocument);
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // completed
            columns.OpenComponent<TemplateColumn<ITaskRow>>(133);
            columns.AddComponentParameter(134, "Tag", "task-completed");
            columns.AddComponentParameter(135, "Title", "Completed");
            columns.AddComponentParameter(136, "Sortable", true);
            columns.AddComponentParameter(137, "SortBy", new Func<ITaskRow, object>(t => t.Completed));
            columns.AddComponentParameter(138, "HeaderClass", "tasks-col-completed");
            columns.AddComponentParameter(139, "CellClass", "tasks-col-completed");
            columns.AddComponentParameter(140, "FooterClass", "tasks-col-completed");
            columns.AddComponentParameter(141, "Editable", false);
            columns.AddAttribute(142, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenElement(143, "span");
                // Stopping click propagation on the wrapping span keeps a checkbox toggle from
                // also counting as a click on the row.
                cell.AddEventStopPropagationAttribute(144, "onclick", true);
                cell.OpenComponent<SylanexCheckCell>(145);
                cell.AddComponentParameter(146, "Value", context.Item.Completed);
                // SetCompleted returns a Task that may wait on a confirmation dialog, and the
                // EventCallback awaits it before re-rendering.
                cell.AddComponentParameter(147, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => SetCompleted(context.Item, v)));
                cell.AddComponentParameter(148, "Label", "Completed");
                cell.CloseComponent();
                cell.CloseElement();
            }));
            columns.CloseComponent();

            // description
            columns.OpenComponent<TemplateColumn<ITaskRow>>(150);
            columns.AddComponentParameter(151, "Tag", "task-description");
            columns.AddComponentParameter(152, "Title", "Description");
            columns.AddComponentParameter(153, "Sortable", true);
            columns.AddComponentParameter(154, "SortBy", new Func<ITaskRow, object>(t => t.Description));
            columns.AddComponentParameter(155, "Editable", false);
            columns.AddComponentParameter(156, "HeaderStyle", "min-width:220px");
            columns.AddComponentParameter(157, "HeaderClass", "tasks-col-desc");
            columns.AddComponentParameter(158, "CellClass", "tasks-col-desc");
            columns.AddComponentParameter(159, "FooterClass", "tasks-col-desc");
            columns.AddAttribute(160, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<SylanexGridCell<ITaskRow>>(161);
                cell.AddComponentParameter(162, "Item", context.Item);
                cell.AddComponentParameter(163, "Field", "Description");
                cell.AddComponentParameter(164, "CanEdit", CanEdit(context.Item));
                cell.AddAttribute(165, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(166, "div");
                    content.AddAttribute(167, "class", "tasks-desc");
                    content.AddAttribute(168, "title", context.Item.Description);
                    content.AddContent(169, context.Item.Description);
                    content.CloseElement();
                }));
                cell.AddAttribute(170, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexTextCell>(171);
                    editor.AddComponentParameter(172, "Value", context.Item.Description);
                    // A cleared editor stores an empty string rather than null, so Description
                    // stays non-null after an edit here.
                    editor.AddComponentParameter(173, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { context.Item.Description = v ?? string.Empty; }));
                    editor.AddComponentParameter(174, "Lines", 1);
                    editor.AddComponentParameter(175, "Sizing", InputSizing.Auto);
                    editor.AddComponentParameter(176, "Label", "Description");
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // private lock
            columns.OpenComponent<TemplateColumn<ITaskRow>>(178);
            columns.AddComponentParameter(179, "Tag", "task-private");
            columns.AddComponentParameter(180, "Sortable", false);
            columns.AddComponentParameter(181, "Filterable", false);
            columns.AddComponentParameter(182, "Editable", false);
            columns.AddComponentParameter(183, "Hideable", false);
            columns.AddComponentParameter(184, "ShowColumnOptions", false);
            columns.AddComponentParameter(185, "HeaderClass", "tasks-col-private");
            columns.AddComponentParameter(186, "CellClass", "tasks-col-private");
            columns.AddComponentParameter(187, "FooterClass", "tasks-col-private");
            columns.AddAttribute(188, "HeaderTemplate", (RenderFragment<HeaderContext<ITaskRow>>)(context => header =>
                header.AddMarkupContent(189, "<span class=\"mud-sr-only\">Private</span>")));
            columns.AddAttribute(190, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<MudTooltip>(191);
                cell.AddComponentParameter(192, "Text", context.Item.Private ? "Private" : "Public");
                cell.AddComponentParameter(193, "ShowOnFocus", true);
                cell.AddAttribute(194, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(195, "button");
                    content.AddAttribute(196, "type", "button");
                    content.AddAttribute(197, "class", "tasks-private-lock " + (context.Item.Private ? "tasks-private-on" : "tasks-private-public"));
                    // Blazor drops a boolean attribute set to false and any attribute set to null.
                    // Editable rows therefore render data-sc-editable="true" without disabled, and
                    // read-only rows render disabled without the marker.
                    content.AddAttribute(198, "disabled", !CanEdit(context.Item));
                    content.AddAttribute(199, "data-sc-editable", CanEdit(context.Item) ? "true" : null);
                    content.AddAttribute(200, "data-sc-focus-only", "true");
                    content.AddAttribute(201, "aria-label", context.Item.Private ? "Private" : "Public");
                    content.AddAttribute(202, "aria-pressed", context.Item.Private ? "true" : "false");
                    // TogglePrivate checks CanEdit again, so the flag cannot change on a read-only
                    // row even if a click reaches the handler.
                    content.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { TogglePrivate(context.Item); }));
                    content.AddEventStopPropagationAttribute(204, "onclick", true);
                    content.OpenComponent<MudIcon>(205);
                    content.AddComponentParameter(206, "Icon", context.Item.Private
                        ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>"
                        : "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6h2c0-1.66 1.34-3 3-3s3 1.34 3 3v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm0 12H6V10h12v10zm-6-3c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2z\"/>");
                    content.AddComponentParameter(207, "Size", Size.Small);
                    content.CloseComponent();
                    content.CloseElement();
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // bucket
            columns.OpenComponent<PropertyColumn<ITaskRow, string>>(209);
            columns.AddComponentParameter(210, "Tag", "task-bucket");
            columns.AddComponentParameter(211, "Property", (Expression<Func<ITaskRow, string>>)(t => t.Bucket));
            columns.AddComponentParameter(212, "Title", "Bucket");
            columns.AddComponentParameter(213, "Sortable", true);
            columns.AddComponentParameter(214, "Filterable", true);
            columns.AddComponentParameter(215, "Editable", false);
            // Sorting uses TaskBuckets.SortComparer over the bucket strings, while grouping keys
            // come from TaskBuckets.GroupKey instead of the raw Bucket text.
            columns.AddComponentParameter(216, "Comparer", TaskBuckets.SortComparer);
            columns.AddComponentParameter(217, "GroupBy", new Func<ITaskRow, object>(row => TaskBuckets.GroupKey(row.Bucket)));
            columns.AddComponentParameter(218, "HeaderClass", "tasks-col-bucket");
            columns.AddComponentParameter(219, "CellClass", "tasks-col-bucket");
            columns.AddComponentParameter(220, "FooterClass", "tasks-col-bucket");
            columns.AddAttribute(221, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<SylanexGridCell<ITaskRow>>(222);
                cell.AddComponentParameter(223, "Item", context.Item);
                cell.AddComponentParameter(224, "Field", "Bucket");
                cell.AddComponentParameter(225, "CanEdit", CanEdit(context.Item));
                cell.AddAttribute(226, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(227, "span");
                    content.AddAttribute(228, "class", "tasks-ellipsis");
                    content.AddAttribute(229, "title", context.Item.Bucket);
                    content.AddContent(230, context.Item.Bucket);
                    content.CloseElement();
                }));
                cell.AddAttribute(231, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexAutocompleteCell<string>>(232);
                    editor.AddComponentParameter(233, "Value", context.Item.Bucket);
                    editor.AddComponentParameter(234, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        // Blank input clears the bucket to null. Other text is trimmed and passed,
                        // with the page's existing names, to TaskBuckets.MatchCase; for example "
                        // Backlog " becomes "Backlog" before matching.
                        context.Item.Bucket = TaskBuckets.MatchCase(string.IsNullOrWhiteSpace(v) ? null : v.Trim(), BucketNames());
                    }));
                    editor.AddComponentParameter(235, "SearchFunc", new Func<string, System.Threading.CancellationToken, Task<IEnumerable<string>>>(SearchBuckets));
                    // CreateValue returns the typed text unchanged, so a name not among the
                    // suggestions can still be chosen, and it then goes through the ValueChanged
                    // normalization above.
                    editor.AddComponentParameter(236, "CreateValue", new Func<string, string>(text => text));
                    editor.AddComponentParameter(237, "Placeholder", "Bucket");
                    editor.AddComponentParameter(238, "Label", "Bucket");
                    editor.AddComponentParameter(239, "MaxItems", 25);
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // completed on
            columns.OpenComponent<TemplateColumn<ITaskRow>>(241);
            columns.AddComponentParameter(242, "Tag", "task-completed-on");
            columns.AddComponentParameter(243, "Title", "Completed On");
            columns.AddComponentParameter(244, "Sortable", true);
            columns.AddComponentParameter(245, "SortBy", new Func<ITaskRow, object>(t => t.CompletedOn));
            columns.AddComponentParameter(246, "Editable", false);
            columns.AddComponentParameter(247, "HeaderClass", "tasks-col-completed-on");
            columns.AddComponentParameter(248, "CellClass", "tasks-col-completed-on");
            columns.AddComponentParameter(249, "FooterClass", "tasks-col-completed-on");
            columns.AddAttribute(250, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenElement(251, "span");
                cell.AddAttribute(252, "class", "tasks-ellipsis");
                cell.AddAttribute(253, "title", TaskDueEdit.CompletedText(context.Item.CompletedOn));
                // The same TaskDueEdit.CompletedText result fills both the tooltip title and the
                // visible text, so the two always agree.
                cell.AddContent(254, TaskDueEdit.CompletedText(context.Item.CompletedOn));
                cell.CloseElement();
            }));
            columns.CloseComponent();

            // priority
            columns.OpenComponent<TemplateColumn<ITaskRow>>(256);
            columns.AddComponentParameter(257, "Tag", "task-priority");
            columns.AddComponentParameter(258, "Title", "Priority");
            columns.AddComponentParameter(259, "Sortable", true);
            // Sorting goes by the integer value of the TaskPriority derived from Importance, not
            // by the raw double, so importances that map to the same priority sort as equal.
            columns.AddComponentParameter(260, "SortBy", new Func<ITaskRow, object>(t => (int)TaskPriority.FromImportance(t.Importance)));
            columns.AddComponentParameter(261, "Editable", false);
            columns.AddComponentParameter(262, "HeaderClass", "tasks-col-importance");
            columns.AddComponentParameter(263, "CellClass", "tasks-col-importance");
            columns.AddComponentParameter(264, "FooterClass", "tasks-col-importance");
            columns.AddAttribute(265, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<TaskPriorityCell>(266);
                cell.AddComponentParameter(267, "Value", context.Item.Importance);
                cell.AddComponentParameter(268, "ValueChanged", EventCallback.Factory.Create<double>(this, v => { context.Item.Importance = v; }));
                // This cell takes a ReadOnly flag, the inverse of CanEdit, where the other cells
                // take an editable flag.
                cell.AddComponentParameter(269, "ReadOnly", !CanEdit(context.Item));
                // Priority edits hold the row and freeze ranks under their own priority key,
                // independently of any due or description edit open on the same row.
                cell.AddComponentParameter(270, "EditingChanged", new Action<bool>(open => NoteEdit(PriorityEdit, context.Item, open)));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // attachments
            columns.OpenComponent<TemplateColumn<ITaskRow>>(272);
            columns.AddComponentParameter(273, "Tag", "task-attach");
            columns.AddComponentParameter(274, "Title", "Attach");
            columns.AddComponentParameter(275, "Sortable", false);
            columns.AddComponentParameter(276, "Filterable", false);
            columns.AddComponentParameter(277, "Editable", false);
            columns.AddComponentParameter(278, "HeaderClass", "tasks-col-attach");
            columns.AddComponentParameter(279, "CellClass", "tasks-col-attach");
            columns.AddComponentParameter(280, "FooterClass", "tasks-col-attach");
            columns.AddAttribute(281, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<TaskAttachButton>(282);
                cell.AddComponentParameter(283, "Item", context.Item);
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // row menu
            columns.OpenComponent<TemplateColumn<ITaskRow>>(285);
            columns.AddComponentParameter(286, "Tag", "task-menu");
            columns.AddComponentParameter(287, "Sortable", false);
            columns.AddComponentParameter(288, "Filterable", false);
            columns.AddComponentParameter(289, "Editable", false);
            columns.AddComponentParameter(290, "HeaderClass", "tasks-col-menu");
            columns.AddComponentParameter(291, "CellClass", "tasks-col-menu");
            columns.AddComponentParameter(292, "FooterClass", "tasks-col-menu");
            columns.AddAttribute(293, "CellTemplate", (RenderFragment<CellContext<ITaskRow>>)(context => cell =>
            {
                cell.OpenComponent<TaskRowMenu>(294);
                cell.AddComponentParameter(295, "Item", context.Item);
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        // BeginEditAsync uses the captured grid, and the field stays null until the grid has first
        // rendered.
        builder.AddComponentReferenceCapture(296, grid => _grid = (SylanexDataGrid<ITaskRow>)grid);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>Column order that overrides the one chosen in the column order menu.</summary>
    [Parameter] public TaskColumnOrderMode? Order { get; set; }

    /// <summary>The grid claims the space it is given, fills it with rows, and scrolls inside and holds its pager inside.</summary>
    [Parameter] public bool Fill { get; set; }

    /// <summary>Page through the rows with the grid's pager under them.</summary>
    [Parameter] public bool Paginate { get; set; }

    /// <summary>The open page the rows live on, handed to the glue buttons and the editor dialog.</summary>
    [Parameter] public IDocument? ParentDocument { get; set; }

    /// <summary>
    /// Pager without a page size selector, attached only when Paginate is set, so the page size
    /// stays at the grid's 100 rows.
    /// </summary>
    RenderFragment TaskPager => builder =>
    {
        builder.OpenComponent<MudDataGridPager<ITaskRow>>(297);
        builder.AddComponentParameter(298, "PageSizeSelector", false);
        builder.AddComponentParameter(299, "ShowPageNumber", true);
        builder.CloseComponent();
    };

    /// <summary>
    /// Shows the editor dialog and, through SetCompleted, the confirmation before descendants are
    /// completed.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Both the initial _dueNow reading and the refresh timer use DueClock, so overriding it
    /// changes both.
    /// </summary>
    protected virtual TimeProvider DueClock => TimeProvider.System;

    /// <summary>The current moment for due date display. Refreshed on a one-minute timer.</summary>
    private DateTime _dueNow;
    /// <summary>
    /// Created in OnInitialized and disposed in Dispose, which ends RefreshDueAsync's loop.
    /// </summary>
    private PeriodicTimer? _dueTimer;

    /// <summary>Description cell edit, opened through the grid's own edit.</summary>
    private const string CellEdit = "cell";
    /// <summary>Due date cell edit.</summary>
    private const string DueEdit = "due";
    /// <summary>Priority cell edit.</summary>
    private const string PriorityEdit = "priority";

    /// <summary>Open task edits, keyed by the editing cell. Each holds its row in place while the cell is open, even past a lost pointer hover.</summary>
    private readonly Dictionary<(string Source, ITaskRow Row), IDisposable> _edits = new();
    /// <summary>
    /// No-op hold used when the VM is not an ITaskRowEditHold or HoldRow returns null, so every
    /// open edit still has an entry in _edits to count and dispose. One shared instance serves all
    /// rows, since disposing it does nothing.
    /// </summary>
    private static class NoHold { public static readonly IDisposable Row = new Hold(); private sealed class Hold : IDisposable { public void Dispose() { } } }

    /// <summary>Grid sort ranks, captured when the first row opens an edit and held until the last closes, so an edited row keeps its position past the grid's sort reapply.</summary>
    private Dictionary<ITaskRow, int>? _frozen;
    /// <summary>The order rank with its row's sorted place held back while a cell on it is open.</summary>
    private Func<ITaskRow, int>? _pinnedRank;
    /// <summary>
    /// Rows found in _frozen use their captured rank, and any other row, including one added after
    /// the capture, uses its live TaskCompletedOrder.Rank. Example: A, B and C are captured as 0, 1
    /// and 2 while B's due cell is open; if B's live rank changes, the grid still sees 1 until the
    /// release.
    /// </summary>
    private Func<ITaskRow, int> PinnedRank => _pinnedRank ??= row =>
        (_frozen?.TryGetValue(row, out var frozen) ?? false) ? frozen : TaskCompletedOrder.Rank(row);

    /// <summary>Seconds a closed cell's row stays in place, settling lost edits and trailing grid sort reapplies, before it resorts.</summary>
    protected virtual Task EditReleaseDelay() => Task.Delay(TimeSpan.FromSeconds(1));

    /// <summary>Only the row being edited keeps its sorted place: the landmark cell editor is opened by the grid's own edit,
    /// without a click or any watch of the VM, so naming a new landmark row releases the previous one, its cell remounting as a label.</summary>
    private void OnEditRow(ITaskRow row)
    {
        // The keys are copied with ToList because NoteEdit removes entries from _edits, and
        // changing the dictionary while enumerating it directly would throw. Only description
        // edits are released here; due and priority edits stay open.
        foreach (var key in _edits.Keys.Where(key => key.Source == CellEdit).ToList())
            NoteEdit(CellEdit, key.Row, false);
        // A null row only releases, leaving no description edit open.
        if (row != null) NoteEdit(CellEdit, row, true);
    }

    private void NoteEdit(string source, ITaskRow row, bool open)
    {
        // Null rows are ignored, so callers can pass whatever the grid reports.
        if (row == null) return;
        // Any existing hold for the same source and row is disposed first, so reopening replaces
        // the hold instead of stacking a second one, and closing disposes it exactly once.
        if (_edits.Remove((source, row), out var hold)) hold.Dispose();
        // disposed cells close from their own dispose, which renders while teardown must not reach
        if (open && !IsDisposed) _edits[(source, row)] = (VM as ITaskRowEditHold)?.HoldRow(row, true) ?? NoHold.Row;
        // Every open or close re-evaluates the snapshot, including a close that found no entry.
        SyncFrozenRanks();
    }

    /// <summary>Capture ranks when the first edit opens; drop them once the last closes and any late sort has
    /// passed. Switching the open one releases the row it left through OnEditRow.</summary>
    private void SyncFrozenRanks()
    {
        // While any edit is open, an existing snapshot is kept as it is, so switching between
        // edits never recaptures ranks in the middle of editing.
        if (_edits.Count > 0)
        {
            if (_frozen == null)
            {
                // Ranks are keyed by reference, so two rows that compare equal still keep separate
                // ranks. A null VM or task list gives an empty snapshot, in which case every row
                // falls back to its live rank.
                _frozen = new Dictionary<ITaskRow, int>(ReferenceEqualityComparer.Instance);
                foreach (var task in VM?.Tasks ?? [])
                    _frozen[task] = TaskCompletedOrder.Rank(task);
            }
        }
        else if (_frozen != null) _ = ReleaseFrozenRanksAsync(++_releaseRequest);
    }
    /// <summary>
    /// Generation counter for delayed releases. Each release started increments it, and only the
    /// release holding the latest value may clear _frozen. Example: the last edit closes at 0 s
    /// (request 1), and another opens and closes at 0.5 s (request 2); at 1 s request 1 sees 2 and
    /// returns, and at 1.5 s request 2 clears.
    /// </summary>
    private int _releaseRequest;

    /// <summary>
    /// Runs fire-and-forget after EditReleaseDelay, then moves to the component's dispatcher
    /// through InvokeAsync, where the state is checked again before anything changes.
    /// </summary>
    private async Task ReleaseFrozenRanksAsync(int request)
    {
        try
        {
            await EditReleaseDelay();
            // Skips the dispatcher round trip when the component went away during the delay.
            if (IsDisposed) return;
            await InvokeAsync(() =>
            {
                // a later open or close supersedes this release
                if (IsDisposed || request != _releaseRequest || _edits.Count > 0 || _frozen == null) return;
                // Clearing the snapshot makes PinnedRank fall back to live ranks for every row,
                // and StateHasChanged re-renders so the grid applies that order.
                _frozen = null;
                StateHasChanged();
            });
        }
        catch (Exception ex) { if (!IsDisposed) await DispatchExceptionAsync(ex); }
    }

    /// <summary>
    /// Grid selection, which can hold several rows while VM.SelectedTask names only one.
    /// OnSelected, SelectLine and SyncSelected replace it as a whole rather than editing it in
    /// place here.
    /// </summary>
    private HashSet<ITaskRow> _selected = new();

    /// <summary>Chooses how the columns are ordered.</summary>
    private void SetColumnOrder(TaskColumnOrderMode mode) => _columnOrder = mode;
    /// <summary>
    /// Picker's choice, used only while the Order parameter is null. It starts at the enum's
    /// default value.
    /// </summary>
    private TaskColumnOrderMode _columnOrder;
    private SylanexDataGrid<ITaskRow>? _grid;

    /// <summary>
    /// Example: with Fill set and no tasks, the class is "tasks-grid tasks-rows-grid
    /// tasks-grid-fill sc-grid-empty". A null task list counts as empty.
    /// </summary>
    private string GridClass => (Fill ? "tasks-grid tasks-rows-grid tasks-grid-fill" : "tasks-grid tasks-rows-grid")
                              + ((VM.Tasks?.Count ?? 0) == 0 ? " sc-grid-empty" : "");

    /// <summary>
    /// Passes the new view model's TaskSource to Observe, then brings the VM's current task into
    /// the grid selection. A null VM leaves everything as it was.
    /// </summary>
    protected override void OnViewModelChanged()
    {
        if (VM == null) return;
        Observe(VM.TaskSource, true);
        SyncSelected();
    }

    protected override void OnObservedPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // A null property name is the INotifyPropertyChanged convention for all properties
        // changed, so it also resyncs. "SelectedItem" is matched as a literal name alongside
        // SelectedTask.
        if (args.PropertyName is nameof(ITaskWorkbench.SelectedTask) or "SelectedItem" or null) SyncSelected();
    }

    /// <summary>Keeps the workbench row selected in the grid selection.</summary>
    private void SyncSelected()
    {
        // Only adds the workbench's task to the selection and never removes other rows. It does
        // nothing when no task is selected or the task is already in the set.
        if (VM?.SelectedTask is { } task && !_selected.Contains(task))
            _selected = MudDataGridSelection.Apply(_selected, task, false);
    }

    private void OnSelected(HashSet<ITaskRow> selected)
    {
        // The grid's set is adopted as is and passed on through RememberSelection, while
        // VM.SelectedTask is left to OnCurrent.
        _selected = selected;
        RememberSelection();
    }

    private void OnCurrent(ITaskRow? item)
    {
        if (VM == null) return;
        // A null current row clears the workbench selection only if one exists, so a null report
        // with nothing selected skips the write.
        if (item != null || VM.SelectedTask != null) VM.SelectedTask = item;
    }

    /// <summary>Handles selection clicks: plain for the workbench, additive with a modifier.</summary>
    private void SelectLine(ITaskRow item, MouseEventArgs e)
    {
        if (VM == null) return;
        // Either Ctrl or Meta (Command on macOS) makes the click additive.
        var additive = e.CtrlKey || e.MetaKey;
        // Apply receives the current set, the clicked row and whether the click is additive, and
        // its result becomes _selected.
        _selected = MudDataGridSelection.Apply(_selected, item, additive);
        // If the clicked row ended up selected, it becomes the workbench task. If it left the set,
        // the first remaining row takes over, or null when none remain; HashSet order is
        // unspecified, so which remaining row that is cannot be relied on.
        VM.SelectedTask = _selected.Contains(item) ? item : _selected.FirstOrDefault();
        RememberSelection();
    }

    private void RememberSelection()
    {
        // Only a WebTaskWorkbench is told about the multi-row selection; other view models see
        // only VM.SelectedTask.
        if (VM is WebTaskWorkbench wb) wb.NoteSelection(_selected);
    }

    /// <summary>
    /// The index argument is unused. Completed rows get tasks-completed, and other rows get no
    /// extra class.
    /// </summary>
    private string RowClass(ITaskRow item, int index) => item.Completed ? "tasks-completed" : string.Empty;

    /// <summary>Whether a displayed task can change: only on editable pages, and completed rows stay as displayed.</summary>
    private bool CanEdit(ITaskRow item) => (VM?.IsEditable ?? false) && !item.Completed;

    /// <summary>Checks or unchecks tasks, asking before a checked parent also completes open descendants.</summary>
    private Task SetCompleted(ITaskRow row, bool completed)
    {
        // With no edits open, any snapshot left is only waiting out its release delay, so the
        // checked row's frozen rank is dropped and it resorts at once. While edits are open, it
        // keeps its frozen place.
        if (_edits.Count == 0) _frozen?.Remove(row);
        // The confirm callback receives a count from TaskSubtaskCompletion and shows the
        // confirmation through DialogService.
        return TaskSubtaskCompletion.ApplyCheckedAsync(row, completed, count => TaskSubtaskCompletion.ConfirmAsync(DialogService, count));
    }

    /// <summary>Assignee autocomplete suggestions, the page store's display name snapshot filtered to matches.</summary>
    private Task<IEnumerable<UserLink>> SearchUsers(string value, System.Threading.CancellationToken _)
    {
        // A null VM or null UserLinks gives no suggestions.
        IEnumerable<UserLink> users = VM?.UserLinks ?? [];
        // Blank input returns the first 25 users unfiltered. Otherwise the trimmed term is matched
        // case-insensitively anywhere in the display name; for example " lead" matches "Team
        // Lead".
        if (!string.IsNullOrWhiteSpace(value))
        {
            var term = value.Trim();
            // Null users and null display names never match, because the result is compared with
            // true.
            users = users.Where(user => user?.DisplayName?.Contains(term, StringComparison.OrdinalIgnoreCase) == true);
        }
        // The cancellation token is ignored because the filtering runs synchronously. Take(25)
        // agrees with the editor's MaxItems.
        return Task.FromResult(users.Take(25));
    }

    /// <summary>Bucket autocomplete suggestions, matching the tasks already on the page.</summary>
    private Task<IEnumerable<string>> SearchBuckets(string? value, System.Threading.CancellationToken _)
        => Task.FromResult<IEnumerable<string>>(TaskBuckets.Suggest(BucketNames(), value, 25));

    /// <summary>Bucket names already used on the page.</summary>
    private IEnumerable<string> BucketNames() => VM?.Tasks?.Select(task => task.Bucket!) ?? [];

    /// <summary>Opens the full-size editor dialog for the row.</summary>
    private async Task OpenEditor(ITaskRow item)
    {
        // Without a view model there is no Manager to hand the dialog, so nothing opens.
        if (VM == null) return;
        // The row becomes the workbench's selected task before the dialog opens.
        VM.SelectedTask = item;
        // The dialog gets the row, the workbench as its Manager, and the page document.
        var dialogParameters = new DialogParameters<TaskEditDialog>
        {
            { dialog => dialog.Item, item },
            { dialog => dialog.Manager, VM },
            { dialog => dialog.ParentDocument, ParentDocument },
        };
        // Width settings come from TaskEditorDialog.Options, and the other dialog options are
        // fixed below.
        var options = TaskEditorDialog.Options();
        // Escape and backdrop clicks leave the dialog open, and it shows no title bar close button.
        var dialogOptions = new DialogOptions
        {
            BackdropClick = false,
            CloseOnEscapeKey = false,
            CloseButton = false,
            FullWidth = options.FullWidth,
            MaxWidth = options.MaxWidth,
        };
        // Page-synced tasks hold their locally displayed edits until the editor dialog closes, so the
        // task holds its list place while the dialog is open and releases it at exactly that close
        IDisposable? hold = (VM as ITaskRowEditHold)?.HoldRow(item, false);
        try
        {
            // ShowAsync returns once the dialog is shown, not when it closes, so the release is
            // handed to ReleaseWhenClosed rather than done here. The title is built from the row's
            // description.
            var dialog = await DialogService.ShowAsync<TaskEditDialog>(TaskDialogHeading.Title(item.Description), dialogParameters, dialogOptions);
            // Without a hold there is nothing to release, so no watcher is started.
            if (hold != null) _ = ReleaseWhenClosed(dialog, hold);
        }
        catch
        {
            // If showing the dialog throws, the hold is released right away, since no close will
            // ever release it, and the exception is rethrown.
            hold?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Awaits the dialog's result and disposes the hold in finally, so the row is released whether
    /// the dialog closes normally or its result faults.
    /// </summary>
    private static async Task ReleaseWhenClosed(MudBlazor.IDialogReference dialog, IDisposable hold)
    {
        try { await dialog.Result; }
        finally { hold.Dispose(); }
    }

    /// <summary>Locks a task private or unlocks it public from its lock cell, editable pages only.</summary>
    private void TogglePrivate(ITaskRow item)
    {
        if (CanEdit(item)) item.Private = !item.Private;
    }

    /// <summary>Starts the one-minute refresh of the due date display.</summary>
    protected override void OnInitialized()
    {
        // base.OnInitialized runs first, then the local time is read so due cells have a value
        // before the first tick.
        base.OnInitialized();
        _dueNow = DueClock.GetLocalNow().DateTime;
        // Ticks every minute on DueClock, so an overridden clock drives the ticks as well.
        _dueTimer = new PeriodicTimer(TimeSpan.FromMinutes(1), DueClock);
        // The refresh loop runs fire-and-forget for the component's lifetime.
        _ = RefreshDueAsync(_dueTimer);
    }

    private async Task RefreshDueAsync(PeriodicTimer timer)
    {
        try
        {
            // WaitForNextTickAsync returns false once the timer is disposed, which ends the loop
            // after Dispose.
            while (await timer.WaitForNextTickAsync())
            {
                // The tick continuation can run off the renderer's thread, so the update and
                // StateHasChanged go through InvokeAsync.
                await InvokeAsync(() =>
                {
                    // disposal can land between the tick and the queued refresh
                    if (IsDisposed) return;
                    // Takes the local wall-clock time with its offset dropped.
                    _dueNow = DueClock.GetLocalNow().DateTime;
                    StateHasChanged();
                });
            }
        }
        catch (Exception ex) { if (!IsDisposed) await DispatchExceptionAsync(ex); }
    }

    /// <summary>
    /// Disposes the timer, which ends RefreshDueAsync, then releases every open edit's hold and
    /// clears _edits, so no row stays held after the grid is gone.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _dueTimer?.Dispose();
        foreach (var hold in _edits.Values) hold.Dispose();
        _edits.Clear();
    }

    /// <summary>Lets keyboard editing open the description cell on the selected row.</summary>
    public Task BeginEditAsync()
    {
        // Does nothing before the grid reference is captured, when no task is selected, or when
        // the selected task cannot be edited.
        if (_grid == null) return Task.CompletedTask;
        var item = VM?.SelectedTask;
        // Asks the grid to begin editing the selected row's Description field.
        return item != null && CanEdit(item) ? _grid.BeginEditAsync(item, "Description") : Task.CompletedTask;
    }

    /// <summary>
    /// Defaults to true, so the column order picker shows unless a parent turns it off.
    /// </summary>
    [Parameter] public bool ShowColumnOrderMenu { get; set; } = true;
}
