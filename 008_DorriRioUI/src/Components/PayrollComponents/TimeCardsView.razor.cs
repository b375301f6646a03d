/*
 * Renders the payroll time-cards screen by building its render tree in code, and hands every
 * change back to the caller through callbacks instead of storing anything itself. BuildRenderTree
 * puts WeekBar and EmployeeTree on the left, and on the right the caller's toolbar above two tabs.
 * TimeCardsGrid and TimeCardColumns build the editable grid from the Number, TextEdit, Choice and
 * Check column factories, with each editable cell going through GridCell. DailyGrid shows the rows
 * that DailyTimeSheetSummary builds from the same cards. Every inline edit goes through Edit,
 * which changes the row in place and raises TimeCardEdited only while CanEdit is set and IsBusy is
 * off. Selection state is held in _selected and _current, and _skipRender drops the one render
 * that an unchanged selection would cause.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Payroll;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Calteto.Tools;

namespace Dorririo.UI.Components.PayrollComponents;

/// <summary>
/// The payroll time-cards screen. On the left are the week ending
/// picker, with previous and next week buttons, and the department
/// and employee tree. On the right is the caller's toolbar above two
/// tabs: the selected employee's time cards, grouped by day and
/// edited in place, and the daily time sheet that sums them by day
/// of the week.
/// </summary>
public class TimeCardsView : ComponentBase
{
    /// <summary>
    /// The current week's last day. A pick goes out through
    /// <c>WeekEndingChanged</c>; clearing the picker is refused and
    /// the old date shows again.
    /// </summary>
    [Parameter]
    public DateTime? WeekEnding { get; set; }

    /// <summary>
    /// Receives each non-null date picked in the week ending picker. The component never assigns
    /// WeekEnding itself, so the shown week changes only when the caller passes a new value back
    /// in.
    /// </summary>
    [Parameter]
    public EventCallback<DateTime?> WeekEndingChanged { get; set; }

    /// <summary>
    /// Wired to the back arrow in WeekBar, which is disabled while IsBusy is set.
    /// </summary>
    [Parameter]
    public EventCallback PreviousWeek { get; set; }

    /// <summary>
    /// Wired to the forward arrow in WeekBar, which is disabled while IsBusy is set.
    /// </summary>
    [Parameter]
    public EventCallback NextWeek { get; set; }

    /// <summary>The departments, each with its employees, shown as
    /// the tree on the left.</summary>
    [Parameter]
    public IReadOnlyList<ClockPunchDepartmentItem> Departments { get; set; }

    /// <summary>The employee whose rows show in the grid, and the one
    /// picked through Departments.</summary>
    [Parameter]
    public string SelectedEmployeeId { get; set; }

    /// <summary>
    /// Raised with the clicked employee's Id. The highlight in the tree follows SelectedEmployeeId,
    /// not the click, so it moves only once the caller updates that parameter.
    /// </summary>
    [Parameter]
    public EventCallback<string> EmployeeSelected { get; set; }

    /// <summary>The current employee's time cards for the week.</summary>
    [Parameter]
    public IReadOnlyList<timecard> TimeCards { get; set; }

    /// <summary>
    /// Raised from OnSelectionChanged when the current row changes by reference. It carries null
    /// once the selection has been emptied.
    /// </summary>
    [Parameter]
    public EventCallback<timecard> CurrentTimeCardChanged { get; set; }

    /// <summary>
    /// Raised with a list copy of the checked rows, and only when the set of rows differs from the
    /// previous one.
    /// </summary>
    [Parameter]
    public EventCallback<IReadOnlyCollection<timecard>> SelectedTimeCardsChanged { get; set; }

    /// <summary>
    /// Disables the week navigation and the picker, and through Editable it also turns off all
    /// inline editing and the editable check boxes.
    /// </summary>
    [Parameter]
    public bool IsBusy { get; set; }

    /// <summary>The caller's controls, laid out above the tabs.</summary>
    [Parameter]
    public RenderFragment Toolbar { get; set; }

    /// <summary>Whether the grid's cells may be edited.</summary>
    [Parameter]
    public bool CanEdit { get; set; }

    /// <summary>The job codes a row may carry, keyed on the row.</summary>
    [Parameter]
    public Func<timecard, IReadOnlyList<jobcode>> CodesFor { get; set; }

    /// <summary>After an inline edit lands, for the caller to save.</summary>
    [Parameter]
    public EventCallback<timecard> TimeCardEdited { get; set; }

    /// <summary>
    /// A null TimeCards is treated as no rows, so the grid, the footers and DailyRows never
    /// enumerate null.
    /// </summary>
    private IReadOnlyList<timecard> Rows =>
        TimeCards ?? System.Array.Empty<timecard>();

    /// <summary>
    /// Gates both the grid's CanEdit flag and every write in Edit, so a busy caller cannot have a
    /// row changed under it while it works.
    /// </summary>
    private bool Editable => CanEdit && !IsBusy;

    /// <summary>Commits the grid's open edit, for the caller's
    /// buttons outside the component.</summary>
    public Task CommitEditAsync() =>
        _grid?.CommitEditAsync() ?? Task.CompletedTask;

    // The day runs midnight to midnight; a timestamp the picker hands
    // over carries the user's own time of day, so the bound is read
    // from the dates' own level, after that time is stripped.
    private DateTime? WeekStart =>
        WeekEnding?.Date.AddDays(-6);

    // A card's pick list: the caller's job codes for it, or none when
    // the caller handed no lookup over.
    private IReadOnlyList<jobcode> Codes(timecard card) =>
        CodesFor?.Invoke(card) ?? System.Array.Empty<jobcode>();

    /// <summary>
    /// Builds the value and label pairs for the Code editor's drop-down. For example, a card
    /// holding code X9 with lookup codes A1 "Alpha", a second A1, and B2 with no description yields
    /// (X9,X9), (A1,Alpha), (B2,B2).
    /// </summary>
    internal IReadOnlyList<(string Value, string Label)> CodeChoices(timecard card)
    {
        // Goes through Codes, so a missing CodesFor lookup gives an empty list and only a stale
        // code, if any, is offered.
        var codes = Codes(card);
        var choices = new List<(string Value, string Label)>(codes.Count + 1);
        // A null code is treated as empty, and an empty code adds no entry of its own.
        var current = card.Code ?? string.Empty;
        // A stale code stays pickable until the change is saved.
        if (current.Length > 0 && !codes.Any(c =>
                string.Equals(c.Code, current, System.StringComparison.Ordinal)))
            choices.Add((current, current));
        // Later duplicates of a value, including one equal to the stale code added above, are
        // skipped, so each value appears once and keeps the label it first got.
        foreach (var code in codes)
        {
            // Lookup entries with a null or empty code are left out of the list.
            var value = code.Code ?? string.Empty;
            if (value.Length > 0 && !choices.Any(c => c.Value == value))
                choices.Add((value, code.DescriptionString ?? value));
        }
        // The stale code, when present, always comes first, followed by the lookup codes in the
        // order the caller gave them.
        return choices;
    }

    // An unset pay date is stored as zero and shows as blank.
    private static DateTime? PayDate(timecard card) =>
        card.PayDate > 0 ? card.PayDate.ToDate() : null;

    // A blank cell still needs a line of its own to click into; the
    // no-break space sizes one without rendering anything.
    private static string Cell(string value) =>
        string.IsNullOrEmpty(value) ? "\u00A0" : value;

    // A write the row takes only while the grid is editable.
    private Task Edit(timecard card, System.Action<timecard> write)
    {
        // When the grid is not editable, the write delegate is never run, so the row stays
        // unchanged and no TimeCardEdited is raised.
        if (!Editable) return Task.CompletedTask;
        // The row is changed in place before the caller hears of it, so the caller's handler
        // already sees the new value.
        write(card);
        return TimeCardEdited.InvokeAsync(card);
    }

    // TIME IN cannot be cleared; an empty value is ignored.
    private Task SetTimeIn(timecard card, DateTime? value) =>
        value is DateTime stamp
            ? Edit(card, t => t.TimeIn = stamp)
            : Task.CompletedTask;

    /// <summary>
    /// This is recomputed on every read from the current Rows, so the daily sheet reflects in-place
    /// edits at the next render without a separate refresh.
    /// </summary>
    private IReadOnlyList<DailyTimeSheetRow> DailyRows =>
        DailyTimeSheetSummary.Build(Rows.Cast<ITimecard>());

    /// <summary>
    /// Holds the names of the folded departments. Keys are names compared ordinally, so two
    /// departments sharing a name fold and open together.
    /// </summary>
    private readonly HashSet<string> _collapsed =
        new(System.StringComparer.Ordinal);

    /// <summary>
    /// Toggles a department open or shut with one set lookup per click.
    /// </summary>
    private void ToggleDepartment(string name)
    {
        // Add returns false when the name is already present, meaning the department was folded,
        // so the name is removed and it opens again.
        if (!_collapsed.Add(name)) _collapsed.Remove(name);
    }

    // A cleared picker is re-keyed, so it shows the old date again.
    private Task OnWeekEndingPicked(DateTime? date)
    {
        // A null date comes from clearing the editable text field. It is not passed on, so
        // WeekEndingChanged only ever carries a real date.
        if (date is null)
        {
            // Changing the key passed to SetKey in WeekBar makes Blazor discard the picker and
            // build a fresh one, which reads WeekEnding again instead of keeping its emptied text.
            _pickerReset++;
            return Task.CompletedTask;
        }
        // Only a non-null pick reaches the caller.
        return WeekEndingChanged.InvokeAsync(date);
    }

    // Skips the one render a selection callback that changed nothing
    // would trigger.
    protected override bool ShouldRender()
    {
        // The flag is one-shot. Only the render directly after OnSelectionChanged sets it is
        // dropped, and every later render goes ahead.
        if (!_skipRender) return true;
        // Clearing the flag before returning false ensures that parameter updates or other events
        // after that one render are never suppressed.
        _skipRender = false;
        return false;
    }

    // The grid's checked rows, bound two-way.
    private HashSet<timecard> _selected = new();
    // The row the caller's detail follows.
    private timecard _current;
    /// <summary>
    /// Set only by OnSelectionChanged when neither the checked rows nor the current row changed,
    /// and consumed by ShouldRender.
    /// </summary>
    private bool _skipRender;
    // Bumped to re-key the week ending picker after it was cleared.
    private int _pickerReset;
    /// <summary>
    /// Captured through the grid's component reference. It is null until the grid first renders,
    /// which is why CommitEditAsync falls back to a completed task.
    /// </summary>
    private SylanexDataGrid<timecard> _grid;

    /// <summary>
    /// Handles the grid's checkbox changes. It works out the new current row, raises only the
    /// callbacks whose value really changed, and skips the render when nothing did.
    /// </summary>
    private async Task OnSelectionChanged(HashSet<timecard> selected)
    {
        // This is compared before _selected is replaced, because the new set would otherwise be
        // compared with itself.
        var unchanged = _selected.SetEquals(selected);
        // A private copy is stored, so later changes to the set the grid handed over do not alter
        // what is compared next time.
        _selected = new HashSet<timecard>(selected);
        // Among several selected rows the current one stays current;
        // otherwise the first selected row becomes it.
        var current = selected.Contains(_current) && selected.Count > 1
            ? _current
            : selected.FirstOrDefault();
        // For example, with _current A and the grid sending {A, B} again, nothing has changed, so
        // both callbacks are skipped and the automatic render after this handler is dropped.
        if (ReferenceEquals(current, _current) && unchanged)
        {
            _skipRender = true;
            return;
        }
        // SelectedTimeCardsChanged is raised before CurrentTimeCardChanged, so a caller sees the
        // new set before the new current row.
        if (!unchanged)
        {
            await SelectedTimeCardsChanged.InvokeAsync(selected.ToList());
        }
        // A single-row selection that already holds _current picks that same row through
        // FirstOrDefault, so no change is raised. An empty selection sets _current to null and
        // raises null.
        if (!ReferenceEquals(current, _current))
        {
            _current = current;
            await CurrentTimeCardChanged.InvokeAsync(current);
        }
    }

    /// <summary>
    /// The selected employee's button also carries the grid's selected-row class, so it is styled
    /// the same way as a selected grid row.
    /// </summary>
    private static string EmployeeClass(bool selected) => selected
        ? "timecards-employee sc-datagrid-row-selected"
        : "timecards-employee";

    // A custom aggregate that yields nothing, so each summed column
    // shows its own AggregateTemplate in the footer.
    private static readonly AggregateDefinition<timecard> FooterRows = new()
    {
        Type = AggregateType.Custom,
        CustomAggregate = _ => string.Empty
    };

    /// <summary>
    /// Every BreakType value is offered in the BREAK editor, in declaration order.
    /// </summary>
    private static readonly BreakType[] BreakTypes =
        System.Enum.GetValues<BreakType>();

    /// <summary>
    /// The values are cast to the nullable type, so the CALC select's TValue matches the nullable
    /// HoursType property that it reads and writes.
    /// </summary>
    private static readonly HoursType?[] HoursTypes =
        System.Enum.GetValues<HoursType>().Select(v => (HoursType?)v).ToArray();

    // A column footer with nothing in it.
    private static readonly RenderFragment<FooterContext<timecard>> EmptyFooter =
        context => builder => { };

    // The card's own clock stamps, to the minute.
    internal static string Stamp(DateTime value) =>
        value.ToString("M/d/yyyy h:mm tt", CultureInfo.InvariantCulture);

    // Zero hours and zero cost read as blank, not 0.00.
    internal static string Hours(decimal value) =>
        value.ToString("#0.00;-#0.00;''", CultureInfo.InvariantCulture);

    /// <summary>
    /// Formats the same way as Hours but with a dollar sign after any minus sign. For example, 12
    /// gives $12.00, -3.5 gives -$3.50, and zero gives an empty string.
    /// </summary>
    internal static string Money(decimal value) =>
        value.ToString("$#0.00;-$#0.00;''", CultureInfo.InvariantCulture);

    /// <summary>
    /// The sequence numbers are fixed per source position, which lets Blazor's diff match frames
    /// from one render to the next. New frames need numbers of their own and should not reuse
    /// existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer id and the class names here and below are the hooks the page's styles use.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "timecards");
        builder.AddAttribute(2, "id", "TimeCards");

        builder.OpenElement(3, "aside");
        builder.AddAttribute(4, "class", "timecards-employees");
        builder.AddAttribute(5, "aria-label", "Employees");
        // WeekBar and EmployeeTree are method groups converted to RenderFragment, so each renders
        // inside the aside on every render of this component.
        builder.AddContent(6, WeekBar);
        builder.AddContent(7, EmployeeTree);
        builder.CloseElement();

        builder.OpenElement(8, "section");
        builder.AddAttribute(9, "class", "timecards-main");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "timecards-toolbar sc-menu-bar");
        // A null Toolbar renders nothing, which leaves the bar empty.
        builder.AddContent(12, Toolbar);
        builder.CloseElement();
        builder.OpenComponent<MudTabs>(13);
        builder.AddComponentParameter(14, "Class", "timecards-tabs");
        builder.AddComponentParameter(15, "PanelClass", "timecards-panel");
        builder.AddComponentParameter(16, "Elevation", 0);
        builder.AddComponentParameter(17, "ApplyEffectsToContainer", false);
        // Keeping both panels alive keeps the time-cards grid, and the _grid reference captured
        // from it, in place while the Daily Time Sheet tab is shown.
        builder.AddComponentParameter(18, "KeepPanelsAlive", true);
        // The tab panels use their own builder with sequence numbers that start again at zero,
        // because they belong to a separate RenderFragment.
        builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(0);
            tabs.AddComponentParameter(1, "Text", "Time Cards");
            tabs.AddComponentParameter(2, "ChildContent", (RenderFragment)TimeCardsGrid);
            tabs.CloseComponent();
            tabs.OpenComponent<MudTabPanel>(3);
            tabs.AddComponentParameter(4, "Text", "Daily Time Sheet");
            tabs.AddComponentParameter(5, "ChildContent", (RenderFragment)DailyGrid);
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    // The week ending picker between its previous and next week buttons.
    private void WeekBar(RenderTreeBuilder builder)
    {
        // Contains the back button, the picker and the forward button, each disabled while IsBusy
        // is set.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "timecards-date");

        builder.OpenComponent<MudIconButton>(2);
        builder.AddComponentParameter(3, "Class", "timecards-week-nav");
        builder.AddComponentParameter(4, "Icon", Icons.Material.Filled.ArrowBack);
        builder.AddComponentParameter(5, "title", "Previous week");
        builder.AddComponentParameter(6, "aria-label", "Previous week");
        // Wraps the caller's PreviousWeek callback so the click raises it, with this component as
        // the receiver, which then renders again.
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousWeek));
        builder.AddComponentParameter(8, "Disabled", IsBusy);
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(9);
        // The picker is bound one way: it shows WeekEnding, and picks go through
        // OnWeekEndingPicked rather than writing back directly.
        builder.AddComponentParameter(10, "Date", WeekEnding);
        builder.AddComponentParameter(11, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnWeekEndingPicked));
        // The invariant culture, together with the M/d/yyyy format, makes the typed and shown
        // dates independent of the user's locale.
        builder.AddComponentParameter(12, "DateFormat", "M/d/yyyy");
        builder.AddComponentParameter(13, "Culture", CultureInfo.InvariantCulture);
        builder.AddComponentParameter(14, "IconSize", Size.Small);
        // Typing is allowed, so the field can still be emptied by hand even without the clear
        // button. OnWeekEndingPicked handles that case.
        builder.AddComponentParameter(15, "Editable", true);
        builder.AddComponentParameter(16, "Clearable", false);
        builder.AddComponentParameter(17, "Margin", Margin.Dense);
        builder.AddComponentParameter(18, "Placeholder", "Week ending");
        builder.AddComponentParameter(19, "title", "Week ending");
        builder.AddComponentParameter(20, "Disabled", IsBusy);
        builder.AddComponentParameter(21, "Class", "timecards-date-field");
        // The key is _pickerReset, so only OnWeekEndingPicked's increment makes Blazor rebuild the
        // picker.
        builder.SetKey(_pickerReset);
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(22);
        builder.AddComponentParameter(23, "Class", "timecards-week-nav");
        builder.AddComponentParameter(24, "Icon", Icons.Material.Filled.ArrowForward);
        builder.AddComponentParameter(25, "title", "Next week");
        builder.AddComponentParameter(26, "aria-label", "Next week");
        builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextWeek));
        builder.AddComponentParameter(28, "Disabled", IsBusy);
        builder.CloseComponent();

        builder.CloseElement();
    }

    // Each department folds open or shut; its employees pick the grid's rows.
    private void EmployeeTree(RenderTreeBuilder builder)
    {
        // Lists each department as a toggle button, followed by its employees unless the
        // department is folded. A null Departments gives an empty tree.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "timecards-tree");
        builder.AddAttribute(2, "id", "TimeCardsEmployeeTree");
        foreach (var department in Departments ?? System.Array.Empty<ClockPunchDepartmentItem>())
        {
            // Read once per department, so the arrow icon, the aria-expanded value and whether the
            // employees are shown all agree.
            var collapsed = _collapsed.Contains(department.Name);
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "timecards-dept");
            builder.AddAttribute(6, "aria-expanded", collapsed ? "false" : "true");
            // In C#, each foreach iteration gets a fresh loop variable, so each button's lambda
            // toggles its own department.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDepartment(department.Name)));
            builder.OpenComponent<MudIcon>(8);
            builder.AddComponentParameter(9, "Icon", collapsed ? Icons.Material.Filled.ArrowRight : Icons.Material.Filled.ArrowDropDown);
            builder.AddComponentParameter(10, "Size", Size.Small);
            builder.CloseComponent();
            builder.OpenElement(11, "span");
            builder.AddContent(12, department.Name);
            builder.CloseElement();
            builder.CloseElement();

            // A folded department shows only its header button, so its employees are not rendered
            // at all.
            if (collapsed) continue;
            foreach (var employee in department.Employees)
            {
                // Employee Ids are compared exactly and case-sensitively, so an Id that differs
                // only in case is not highlighted.
                var selected = string.Equals(employee.Id, SelectedEmployeeId, StringComparison.Ordinal);
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "class", EmployeeClass(selected));
                builder.AddAttribute(16, "aria-pressed", selected ? "true" : "false");
                // The same per-iteration capture applies here, so each button reports its own
                // employee's Id.
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EmployeeSelected.InvokeAsync(employee.Id)));
                builder.AddContent(18, employee.Name);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Hosts the time-cards grid, grouped by day with groups open, with sorting, filtering and
    /// column options turned off.
    /// </summary>
    private void TimeCardsGrid(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "timecards-grid");
        builder.OpenComponent<SylanexDataGrid<timecard>>(2);
        // The grid shows the rows in the order the caller supplied them, since sorting is off.
        builder.AddComponentParameter(3, "Items", Rows);
        builder.AddComponentParameter(4, "GroupExpanded", true);
        builder.AddComponentParameter(5, "GroupClass", "timecards-day-header");
        // The grid gets a copy of the set, and OnSelectionChanged keeps a copy of the one the grid
        // hands back.
        builder.AddComponentParameter(6, "SelectedItems", new HashSet<timecard>(_selected));
        // Checkbox changes come back through OnSelectionChanged, which holds the copy used in the
        // next render.
        builder.AddComponentParameter(7, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<timecard>>(this, OnSelectionChanged));
        // Editable is passed rather than CanEdit, so a busy caller also locks the grid's own edit
        // mode.
        builder.AddComponentParameter(8, "CanEdit", Editable);
        builder.AddComponentParameter(9, "Bordered", true);
        builder.AddComponentParameter(10, "Filterable", false);
        builder.AddComponentParameter(11, "SortMode", SortMode.None);
        builder.AddComponentParameter(12, "ShowColumnOptions", false);
        builder.AddComponentParameter(13, "Columns", (RenderFragment)TimeCardColumns);
        // The reference is captured on each render, so CommitEditAsync always targets the grid
        // currently on screen.
        builder.AddComponentReferenceCapture(14, grid => _grid = (SylanexDataGrid<timecard>)grid);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Declares the grid's columns in display order. Apart from the hidden day column, each
    /// editable cell routes its changes through Edit.
    /// </summary>
    private void TimeCardColumns(RenderTreeBuilder builder)
    {
        // The rows group by day, on a column of their own that stays hidden.
        builder.OpenComponent<PropertyColumn<timecard, int>>(0);
        // Groups on the raw DateIn value, so rows with the same DateIn fall under one day header.
        builder.AddComponentParameter(1, "Property", (Expression<Func<timecard, int>>)(x => x.DateIn));
        builder.AddComponentParameter(2, "Grouping", true);
        builder.AddComponentParameter(3, "Groupable", (bool?)true);
        builder.AddComponentParameter(4, "Hidden", true);
        builder.CloseComponent();

        // TIME IN's footer holds the total of AllHours across the rows passed to its
        // AggregateTemplate.
        builder.OpenComponent<TemplateColumn<timecard>>(5);
        builder.AddComponentParameter(6, "Title", "TIME IN");
        builder.AddComponentParameter(7, "HeaderClass", "sylanex-col-date");
        builder.AddComponentParameter(8, "CellClass", "sylanex-col-date");
        builder.AddComponentParameter(9, "FooterClass", "timecards-foot");
        builder.AddComponentParameter(10, "AggregateDefinition", FooterRows);
        builder.AddComponentParameter(11, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context => GridCell(
            context.Item,
            "timein",
            text => text.AddContent(0, Stamp(context.Item.TimeIn)),
            editor =>
            {
                // The editor's lower bound is WeekStart, the start of the sixth day before the
                // week-ending date, and its upper bound is WeekEnding as given.
                editor.OpenComponent<SylanexDateTimeCell>(0);
                editor.AddComponentParameter(1, "Value", (DateTime?)context.Item.TimeIn);
                // Goes through SetTimeIn, so clearing the editor leaves the stored time in
                // unchanged.
                editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => SetTimeIn(context.Item, v)));
                editor.AddComponentParameter(3, "Label", "Time in");
                editor.AddComponentParameter(4, "MinDate", WeekStart);
                editor.AddComponentParameter(5, "MaxDate", WeekEnding);
                editor.CloseComponent();
            })));
        // For example, rows with AllHours of 8 and 4.5 show "Total Hours: 12.50". A total of zero
        // shows only the label, because Hours formats zero as an empty string.
        builder.AddComponentParameter(12, "AggregateTemplate", (RenderFragment<IEnumerable<timecard>>)(items => footer =>
        {
            footer.AddContent(0, "Total Hours: ");
            footer.AddContent(1, Hours(items.Sum(t => t.AllHours)));
        }));
        builder.CloseComponent();

        // TIME OUT's footer shows the total of AllCost rather than a time, formatted with Money.
        builder.OpenComponent<TemplateColumn<timecard>>(13);
        builder.AddComponentParameter(14, "Title", "TIME OUT");
        builder.AddComponentParameter(15, "HeaderClass", "sylanex-col-date");
        builder.AddComponentParameter(16, "CellClass", "sylanex-col-date");
        builder.AddComponentParameter(17, "FooterClass", "timecards-foot");
        builder.AddComponentParameter(18, "AggregateDefinition", FooterRows);
        builder.AddComponentParameter(19, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context => GridCell(
            context.Item,
            "timeout",
            text => text.AddContent(0, context.Item.TimeOut is DateTime timeOut ? Stamp(timeOut) : "-"),
            editor =>
            {
                editor.OpenComponent<SylanexDateTimeCell>(0);
                editor.AddComponentParameter(1, "Value", context.Item.TimeOut);
                // Unlike TIME IN, this write accepts null, so clearing the editor removes the time
                // out.
                editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => Edit(context.Item, t => t.TimeOut = v)));
                editor.AddComponentParameter(3, "Label", "Time out");
                editor.CloseComponent();
            })));
        builder.AddComponentParameter(20, "AggregateTemplate", (RenderFragment<IEnumerable<timecard>>)(items => footer =>
        {
            footer.AddContent(0, "Total Cost: ");
            footer.AddContent(1, Money(items.Sum(t => t.AllCost)));
        }));
        builder.CloseComponent();

        // The Code column has no aggregate; its footer is EmptyFooter.
        builder.OpenComponent<TemplateColumn<timecard>>(21);
        builder.AddComponentParameter(22, "Title", "Code");
        builder.AddComponentParameter(23, "HeaderStyle", "min-width:180px");
        builder.AddComponentParameter(24, "CellStyle", "min-width:180px");
        builder.AddComponentParameter(25, "FooterClass", "timecards-foot");
        builder.AddComponentParameter(26, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context => GridCell(
            context.Item,
            "code",
            text => text.AddContent(0, Cell(ClockPunchFormatting.CodeLabel(context.Item.Code, Codes(context.Item)))),
            editor =>
            {
                editor.OpenComponent<SylanexSelectCell<string>>(0);
                editor.AddComponentParameter(1, "Label", "Code");
                // A null code is shown as the empty value, matching how CodeChoices treats it.
                editor.AddComponentParameter(2, "Value", context.Item.Code ?? string.Empty);
                editor.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Edit(context.Item, t => t.Code = v)));
                editor.AddComponentParameter(4, "ChildContent", (RenderFragment)(list =>
                {
                    // The list is rebuilt from CodeChoices on each render, so a stale code remains
                    // selectable until the row holds a listed code.
                    foreach (var (value, label) in CodeChoices(context.Item))
                    {
                        list.OpenComponent<MudSelectItem<string>>(0);
                        list.AddComponentParameter(1, "Value", value);
                        list.AddComponentParameter(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, label)));
                        list.CloseComponent();
                    }
                }));
                editor.CloseComponent();
            })));
        builder.AddComponentParameter(27, "FooterTemplate", EmptyFooter);
        builder.CloseComponent();

        // RATE passes false for sum, so it is the only numeric column whose footer stays empty.
        // The other numeric columns pass true and total themselves.
        builder.AddContent(28, Number("RATE", "rate", t => t.Rate, (t, v) => t.Rate = v, Hours, false));
        builder.AddContent(29, Number("HOURS", "hours", t => t.AdjustedHours, (t, v) => t.AdjustedHours = v, Hours, true));
        builder.AddContent(30, Number("COST", "cost", t => t.AdjustedCost, (t, v) => t.AdjustedCost = v, Money, true));
        builder.AddContent(31, Number("OT HOURS", "othours", t => t.AdjustedOtHours, (t, v) => t.AdjustedOtHours = v, Hours, true));
        builder.AddContent(32, Number("OT COST", "otcost", t => t.AdjustedOtCost, (t, v) => t.AdjustedOtCost = v, Money, true));
        builder.AddContent(33, Number("DT HOURS", "dthours", t => t.AdjustedDtHours, (t, v) => t.AdjustedDtHours = v, Hours, true));
        builder.AddContent(34, Number("DT COST", "dtcost", t => t.AdjustedDtCost, (t, v) => t.AdjustedDtCost = v, Money, true));
        builder.AddContent(35, Number("TRAVEL", "travel", t => t.Travel, (t, v) => t.Travel = v, Money, true));
        builder.AddContent(36, Number("SUBS", "subs", t => t.Subs, (t, v) => t.Subs = v, Money, true));
        // The T&M, Exclude OT, EX HOURS and FOREMAN check boxes write back through Edit like the
        // other columns.
        builder.AddContent(37, Check("T&M", t => t.TnM, (t, v) => t.TnM = v));
        // A null from the text editor is stored as an empty string, and the same holds for DEPT
        // below.
        builder.AddContent(38, TextEdit("JOB#", "job", t => t.Job, (t, v) => t.Job = v ?? string.Empty));
        builder.AddContent(39, Choice<BreakType>("BREAK", "break", t => t.BreakType, (t, v) => t.BreakType = v,
            BreakTypes, v => v.ToString().ToUpperInvariant()));
        // A null HoursType is shown as blank through Cell, and it is not one of the choices in the
        // editor list.
        builder.AddContent(40, Choice<HoursType?>("CALC", "calc", t => t.HoursType, (t, v) => t.HoursType = v,
            HoursTypes, v => v?.ToString().ToUpperInvariant() ?? string.Empty));
        builder.AddContent(41, Check("Exclude OT", t => t.ExcludeOTCalc, (t, v) => t.ExcludeOTCalc = v));
        builder.AddContent(42, TextEdit("DEPT", "dept", t => t.Department, (t, v) => t.Department = v ?? string.Empty));
        // ADJ has no write delegate, so its check box is always read-only and any change to it is
        // ignored.
        builder.AddContent(43, Check("ADJ", t => t.Adjustment, null));
        builder.AddContent(44, Check("EX HOURS", t => t.ExHours, (t, v) => t.ExHours = v));
        builder.AddContent(45, Check("FOREMAN", t => t.Foreman, (t, v) => t.Foreman = v));
        builder.AddContent(46, Number("LUNCH", "lunch", t => t.Lunch, (t, v) => t.Lunch = v, Hours, true));

        // PAY DATE stores a number, with zero meaning unset. PayDate turns it into a date for
        // display and editing.
        builder.OpenComponent<TemplateColumn<timecard>>(47);
        builder.AddComponentParameter(48, "Title", "PAY DATE");
        builder.AddComponentParameter(49, "HeaderClass", "sylanex-col-date");
        builder.AddComponentParameter(50, "CellClass", "sylanex-col-date");
        builder.AddComponentParameter(51, "FooterClass", "timecards-foot");
        builder.AddComponentParameter(52, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context => GridCell(
            context.Item,
            "paydate",
            text => text.AddContent(0, Cell(PayDate(context.Item)?.ToString("M/d/yyyy", CultureInfo.InvariantCulture))),
            editor =>
            {
                editor.OpenComponent<SylanexDateCell>(0);
                editor.AddComponentParameter(1, "Value", PayDate(context.Item));
                editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this,
                    v => Edit(context.Item, t => t.PayDate = v.HasValue ? v.Value.ToLong() : 0)));
                editor.AddComponentParameter(3, "Label", "Pay date");
                editor.CloseComponent();
            })));
        builder.AddComponentParameter(53, "FooterTemplate", EmptyFooter);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the daily time sheet as a read-only grid of DailyRows, one column per weekday from
    /// Sunday through Saturday plus a total, with sorting and filtering off.
    /// </summary>
    private void DailyGrid(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "timecards-grid");
        builder.OpenComponent<SylanexDataGrid<DailyTimeSheetRow>>(2);
        // Each render reads DailyRows, which calls Build again on the current cards.
        builder.AddComponentParameter(3, "Items", DailyRows);
        builder.AddComponentParameter(4, "Filterable", false);
        builder.AddComponentParameter(5, "SortMode", SortMode.None);
        builder.AddComponentParameter(6, "ShowColumnOptions", false);
        builder.AddComponentParameter(7, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<TemplateColumn<DailyTimeSheetRow>>(0);
            columns.AddComponentParameter(1, "Title", "RATE");
            columns.AddComponentParameter(2, "CellTemplate", (RenderFragment<CellContext<DailyTimeSheetRow>>)(context => cell =>
                cell.AddContent(0, Hours(context.Item.Rate))));
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<DailyTimeSheetRow>>(3);
            columns.AddComponentParameter(4, "Title", "TYPE");
            columns.AddComponentParameter(5, "CellTemplate", (RenderFragment<CellContext<DailyTimeSheetRow>>)(context => cell =>
                cell.AddContent(0, context.Item.HoursType)));
            columns.CloseComponent();

            columns.AddContent(6, Day("SUN", r => r.Sunday));
            columns.AddContent(7, Day("MON", r => r.Monday));
            columns.AddContent(8, Day("TUE", r => r.Tuesday));
            columns.AddContent(9, Day("WED", r => r.Wednesday));
            columns.AddContent(10, Day("THU", r => r.Thursday));
            columns.AddContent(11, Day("FRI", r => r.Friday));
            columns.AddContent(12, Day("SAT", r => r.Saturday));
            // The TOTAL column reads the row's own Total and is summed in the footer like each day
            // column.
            columns.AddContent(13, Day("TOTAL", r => r.Total));
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    // A grid cell: the text it shows, and the editor it opens.
    private static RenderFragment GridCell(timecard item, string field, RenderFragment display, RenderFragment editor) => builder =>
    {
        // Wraps the display fragment and the editor fragment in a SylanexGridCell, along with the
        // row and the field name it is given.
        builder.OpenComponent<SylanexGridCell<timecard>>(0);
        builder.AddComponentParameter(1, "Item", item);
        builder.AddComponentParameter(2, "Field", field);
        builder.AddComponentParameter(3, "ChildContent", display);
        builder.AddComponentParameter(4, "Editor", editor);
        builder.CloseComponent();
    };

    // A numeric column; a summed one totals itself in the footer.
    private RenderFragment Number(string title, string field, Func<timecard, decimal> value,
        Action<timecard, decimal> write, Func<decimal, string> format, bool sum = true) => builder =>
    {
        // Every numeric cell is right-aligned through the timecards-num class, and its text blanks
        // out at zero through Hours or Money.
        builder.OpenComponent<TemplateColumn<timecard>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "CellClass", "timecards-num");
        builder.AddComponentParameter(3, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context =>
            NumberCell(context.Item, title, field, value, write, format)));
        // Each branch uses its own sequence numbers, 4 to 6 and 7 to 8, so Blazor's diff can tell
        // the summed layout from the plain one.
        if (sum)
        {
            builder.AddComponentParameter(4, "FooterClass", "timecards-foot timecards-num");
            builder.AddComponentParameter(5, "AggregateDefinition", FooterRows);
            // For example, two rows of 5 and 2.25 hours show 7.25 in the footer, and a total of
            // zero shows nothing.
            builder.AddComponentParameter(6, "AggregateTemplate", (RenderFragment<IEnumerable<timecard>>)(items => footer =>
                footer.AddContent(0, format(items.Sum(value)))));
        }
        else
        {
            builder.AddComponentParameter(7, "FooterClass", "timecards-foot");
            builder.AddComponentParameter(8, "FooterTemplate", EmptyFooter);
        }
        builder.CloseComponent();
    };

    /// <summary>
    /// Builds one numeric cell. It shows the value formatted, or a no-break space at zero, and
    /// edits the value with two decimals.
    /// </summary>
    private RenderFragment NumberCell(timecard card, string title, string field, Func<timecard, decimal> value,
        Action<timecard, decimal> write, Func<decimal, string> format) => GridCell(
        card,
        field,
        text => text.AddContent(0, Cell(format(value(card)))),
        editor =>
        {
            editor.OpenComponent<SylanexNumberCell>(0);
            editor.AddComponentParameter(1, "Value", value(card));
            // The captured card and write delegate go through Edit, so the number is stored only
            // while the grid is editable.
            editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => Edit(card, t => write(t, v))));
            // The editor always shows two decimals, including for money columns, whose display
            // adds a dollar sign.
            editor.AddComponentParameter(3, "Format", "0.00");
            editor.AddComponentParameter(4, "Label", title);
            editor.CloseComponent();
        });

    /// <summary>
    /// A text column with no footer. The display blanks out null or empty text through Cell.
    /// </summary>
    private RenderFragment TextEdit(string title, string field, Func<timecard, string> value,
        Action<timecard, string> write) => builder =>
    {
        builder.OpenComponent<TemplateColumn<timecard>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "FooterClass", "timecards-foot");
        builder.AddComponentParameter(3, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context => GridCell(
            context.Item,
            field,
            text => text.AddContent(0, Cell(value(context.Item))),
            editor =>
            {
                editor.OpenComponent<SylanexTextCell>(0);
                editor.AddComponentParameter(1, "Value", value(context.Item));
                editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Edit(context.Item, t => write(t, v))));
                editor.AddComponentParameter(3, "Label", title);
                editor.CloseComponent();
            })));
        builder.AddComponentParameter(4, "FooterTemplate", EmptyFooter);
        builder.CloseComponent();
    };

    /// <summary>
    /// A drop-down column shared by BREAK and CALC. label supplies both the cell text and each
    /// option's text.
    /// </summary>
    private RenderFragment Choice<TValue>(string title, string field, Func<timecard, TValue> value,
        Action<timecard, TValue> write, IEnumerable<TValue> choices, Func<TValue, string> label) => builder =>
    {
        builder.OpenComponent<TemplateColumn<timecard>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "FooterClass", "timecards-foot");
        builder.AddComponentParameter(3, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context => GridCell(
            context.Item,
            field,
            text => text.AddContent(0, Cell(label(value(context.Item)))),
            editor =>
            {
                editor.OpenComponent<SylanexSelectCell<TValue>>(0);
                editor.AddComponentParameter(1, "Label", title);
                editor.AddComponentParameter(2, "Value", value(context.Item));
                editor.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<TValue>(this, v => Edit(context.Item, t => write(t, v))));
                editor.AddComponentParameter(4, "ChildContent", (RenderFragment)(list =>
                {
                    // choices is enumerated again on every render of the editor. Both callers pass
                    // arrays, so the list stays the same.
                    foreach (var choice in choices)
                    {
                        list.OpenComponent<MudSelectItem<TValue>>(0);
                        list.AddComponentParameter(1, "Value", choice);
                        // An option whose label is empty, such as a null choice, still gets a line
                        // of its own through Cell.
                        list.AddComponentParameter(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, Cell(label(choice)))));
                        list.CloseComponent();
                    }
                }));
                editor.CloseComponent();
            })));
        builder.AddComponentParameter(4, "FooterTemplate", EmptyFooter);
        builder.CloseComponent();
    };

    // A check box column; without a write it only shows the value.
    private RenderFragment Check(string title, Func<timecard, bool> value, Action<timecard, bool> write) => builder =>
    {
        // Unlike the other columns, the check box sits directly in the cell with no separate
        // editor, wrapped in SylanexRowPaint with its row.
        builder.OpenComponent<TemplateColumn<timecard>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "CellClass", "timecards-check-cell");
        builder.AddComponentParameter(3, "FooterClass", "timecards-foot");
        builder.AddComponentParameter(4, "CellTemplate", (RenderFragment<CellContext<timecard>>)(context => cell =>
        {
            cell.OpenComponent<SylanexRowPaint<timecard>>(0);
            cell.AddComponentParameter(1, "Item", context.Item);
            cell.AddComponentParameter(2, "ChildContent", (RenderFragment)(box =>
            {
                box.OpenComponent<MudCheckBox<bool>>(0);
                box.AddComponentParameter(1, "Value", value(context.Item));
                // A null write makes the handler a no-op, and Edit still blocks changes while the
                // grid is not editable.
                box.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, v =>
                    write != null
                        ? Edit(context.Item, t => write(t, v))
                        : Task.CompletedTask));
                // Read-only whenever there is nothing to write or the grid is locked, so the box
                // and the handler above agree.
                box.AddComponentParameter(3, "ReadOnly", write == null || !Editable);
                box.AddComponentParameter(4, "Dense", true);
                box.AddComponentParameter(5, "Size", Size.Small);
                // The attribute is passed as "true" only for boxes that can be changed, and as
                // null otherwise.
                box.AddComponentParameter(6, "data-sc-focus-only", write != null && Editable ? "true" : null);
                box.AddComponentParameter(7, "aria-label", title);
                box.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.AddComponentParameter(5, "FooterTemplate", EmptyFooter);
        builder.CloseComponent();
    };

    // A day's hours on the daily time sheet, totalled in the footer.
    private RenderFragment Day(string title, Func<DailyTimeSheetRow, decimal> value) => builder =>
    {
        // A read-only hours column. Its footer sums the same selector over the grid's items, so
        // the SUN to SAT footers together should equal the TOTAL footer only if each row's Total
        // is the sum of its days.
        builder.OpenComponent<TemplateColumn<DailyTimeSheetRow>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "CellClass", "timecards-num");
        builder.AddComponentParameter(3, "FooterClass", "timecards-num");
        builder.AddComponentParameter(4, "CellTemplate", (RenderFragment<CellContext<DailyTimeSheetRow>>)(context => cell =>
            cell.AddContent(0, Hours(value(context.Item)))));
        builder.AddComponentParameter(5, "FooterTemplate", (RenderFragment<FooterContext<DailyTimeSheetRow>>)(context => footer =>
            footer.AddContent(0, Hours(context.Items.Sum(value)))));
        builder.CloseComponent();
    };
}
