/*
 * Edits one time ticket in a MudBlazor dialog. ShowAsync opens it with the ticket and an employee
 * list, and every editor writes straight into Ticket or one of its crew entries as its value
 * changes. The markup is built by hand in BuildRenderTree, which gives MudDialog three fragments:
 * the title, the form body and the Ok action. The body is put together from small helpers that
 * each wrap their output in a region or an element. The date worked is tied to the ticket's week:
 * WeekEnd parses the week-ending string, WeekStart and the outside-week message come from it, and
 * _weekError holds the latest TimeTicketWeek.Validate result. Ok commits pending typed input,
 * re-checks the week and closes only when no error remains, while the title's close button commits
 * and then cancels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Calteto.Repository;

namespace Dorririo.UI.Components.PayrollComponents;

/// <summary>
/// Dialog component whose whole UI comes from BuildRenderTree instead of Razor markup, so each
/// element, attribute and sequence number is written out explicitly below.
/// </summary>
public class EditTimeTicketDialog : ComponentBase
{
    /// <summary>
    /// Fixed culture so the N2 and C2 formats render the same on any server culture: 1234.5 shows
    /// as 1,234.50 in the ticket's Hours field, and 12.5 shows as $12.50 in a money field.
    /// </summary>
    private static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");

    // Built once — the Hours Type <Select> dropdown reads from this and
    // doesn't change across renders, so there's no reason to recompute it.
    private static readonly IReadOnlyList<HoursType?> HoursTypes = Enum.GetValues<HoursType>().Select<HoursType, HoursType?>(t => t).ToList();

    // Scope attribute the dialog's isolated stylesheet is keyed on.
    private const string CssScope = "b-kfil92ewq0";

    /// <summary>
    /// Raw SVG path markup given to the title's close button as its Icon.
    /// </summary>
    private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    /// <summary>
    /// Supplied by the surrounding MudBlazor dialog host; OkAsync closes through it and CloseAsync
    /// cancels through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// The ticket being edited. Every bound editor assigns into this object directly, so there is
    /// no separate working copy to apply on save.
    /// </summary>
    [Parameter, EditorRequired] public TimeTicket Ticket { get; set; } = null!;
    /// <summary>
    /// Pool searched by each crew row's employee autocomplete; empty by default, which makes every
    /// search return nothing.
    /// </summary>
    [Parameter] public IReadOnlyList<employee> Employees { get; set; } = [];

    /// <summary>
    /// Captured by AddComponentReferenceCapture during rendering. It is null until the first
    /// render, which is why OkAsync and CloseAsync null-check it before committing.
    /// </summary>
    private SylanexDateTimeCell? _dateEditor;
    /// <summary>
    /// Current week-validation message, or null when the week is fine or not yet parseable. A
    /// non-null value both shows the alert under the date and blocks OkAsync from closing.
    /// </summary>
    private string? _weekError;

    /// <summary>
    /// Row that Remove acts on and that renders highlighted. It is set by clicking or focusing into
    /// a row and by AddEntry, and cleared after a removal.
    /// </summary>
    private TimeTicketEnrty? SelectedEntry { get; set; }

    /// <summary>
    /// Computed once on open so that an existing ticket whose date already falls outside its week
    /// shows the error immediately.
    /// </summary>
    protected override void OnInitialized() => _weekError = WeekError();

    // Run the same week checks that Validate() runs on save, but only once the
    // week column holds a parseable date — otherwise they'd just re-flag the
    // "required" error before the user has even typed anything.
    private string? WeekError() =>
        WeekEnd.HasValue ? TimeTicketWeek.Validate(Ticket) : null;

    // TimeIn backs the date column. default(DateTime) (01/01/0001) means "never set".
    private DateTime? DateWorked => Ticket.TimeIn == default ? null : Ticket.TimeIn;

    // Ticket.WeekEndingDate is a plain string; the date editor works in
    // DateTime?, so parse it here.
    private DateTime? WeekEnd =>
        TimeTicketWeek.TryWeekEnding(Ticket.WeekEndingDate, out var we) ? we : null;

    // The valid range for the week — its start through the week-ending date.
    // Recomputed every render, so a newly chosen week is what the next date
    // dialog is limited to.
    private DateTime? WeekStart => WeekEnd is { } we ? TimeTicketWeek.WeekStart(we) : null;

    // The tooltip shown when someone tries to pick outside that range.
    private string? OutsideWeekMessage =>
        WeekEnd is { } we ? TimeTicketWeek.OutsideWeekMessage(we) : null;

    // Fixed-size edit dialog: Escape closes it, clicking outside doesn't.
    public static DialogOptions Options() => new()
    {
        MaxWidth = MaxWidth.Large,
        FullWidth = true,
        CloseButton = false,   // the title bar carries its own close button
        CloseOnEscapeKey = true,
        BackdropClick = false
    };
    // True on Ok, false on Cancel; clicking outside the dialog doesn't dismiss it.
    public static async Task<bool> ShowAsync(IDialogService dialogs, TimeTicket ticket,
        IReadOnlyList<employee> employees)
    {
        // Typed parameters bind the values to the Ticket and Employees properties by expression,
        // not by string name.
        var parameters = new DialogParameters<EditTimeTicketDialog>
        {
            { d => d.Ticket, ticket },
            { d => d.Employees, employees }
        };
        // The first await opens the dialog and yields its reference; the second waits for the user
        // to close it.
        var result = await (await dialogs.ShowAsync<EditTimeTicketDialog>(
            "Edit Time Ticket", parameters, Options())).Result;
        // A null result or a cancelled one both give false. Only MudDialog.Close with
        // DialogResult.Ok reaches true.
        return result is { Canceled: false };
    }

    /// <summary>
    /// Turns zero into null so a money field shows empty instead of $0.00 while nothing has been
    /// entered.
    /// </summary>
    private static decimal? Blank(decimal value) => value == 0 ? null : value;

    // Set the column's field as the date changes. Also re-check the week, so
    // the dialog reflects a newly entered date immediately — its OnInitialized
    // only ran once, when the dialog opened.
    private void SetDateWorked(DateTime? value)
    {
        // A cleared date (null) leaves TimeIn at its previous value; only a real date is written.
        if (value is { } dateWorked)
            Ticket.TimeIn = dateWorked;
        // Recomputed even when the date was cleared, because the week check reads the ticket as it
        // now stands.
        _weekError = WeekError();
    }

    // Search a name by matching it anywhere, not just from its first letter.
    private Task<IEnumerable<employee>> SearchEmployees(string? text, CancellationToken _)
    {
        // Sorted by name ignoring case, so an empty search lists the crew alphabetically; the
        // autocomplete shows at most 25 of them.
        IEnumerable<employee> list = Employees.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase);
        // Blank or whitespace-only text returns the full sorted list. Otherwise the text is
        // trimmed, so "  ann " matches "Joanne". Employees with a null Name never match, because
        // the null comparison is not true.
        if (!string.IsNullOrWhiteSpace(text))
            list = list.Where(e => e.Name?.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase) == true);
        return Task.FromResult(list);
    }

    // Crew toolbar — select a row's employee below, then Add / Remove.
    private void AddEntry()
    {
        // The id is assigned before the entry joins the ticket, so the ticket never holds an entry
        // without one.
        var entry = new TimeTicketEnrty();
        entry.SetNewId();
        Ticket.AddEntry(entry);
        // Selecting the new row lets Remove undo an accidental Add right away.
        SelectedEntry = entry;
    }

    private void RemoveEntry()
    {
        // Does nothing when no row is selected.
        if (SelectedEntry is { } entry)
        {
            Ticket.RemoveEntry(entry);
            // Cleared so that a second Remove click has nothing to act on instead of pointing at
            // an entry already gone.
            SelectedEntry = null;
        }
    }

    // T flag: off → single (T) → double (T2) → off.
    private static void CycleTravel(TimeTicketEnrty entry)
    {
        // Three states as (Travel, Travel_X2): (off, either) goes to (on, off); (on, off) goes to
        // (on, on); (on, on) goes to (off, off). The first branch also clears a leftover X2 flag.
        if (!entry.Travel)
        {
            entry.Travel = true;
            entry.Travel_X2 = false;
        }
        else if (!entry.Travel_X2)
        {
            entry.Travel_X2 = true;
        }
        else
        {
            entry.Travel = false;
            entry.Travel_X2 = false;
        }
    }

    /// <summary>
    /// Spoken label for the T button, which only shows "T" or "T2" on screen.
    /// </summary>
    private static string TravelLabel(TimeTicketEnrty entry) =>
        entry.Travel ? (entry.Travel_X2 ? "Travel: T2" : "Travel: on") : "Travel: off";

    // Commit any text still being typed into a field before closing: a MudBlazor
    // NumericField's ValueChanged otherwise only fires on Enter (not when tabbing
    // out), so without this the ticket snapshot handed back to the caller would
    // be missing the last value typed, making Save appear to do nothing. The same
    // MudBlazor delay applies to the SylanexDateTimeCell date/time editor, so it's
    // committed explicitly here too.
    private async Task OkAsync()
    {
        // Runs before anything reads the ticket, so the last value typed is already in Ticket when
        // the week is re-checked.
        await FocusedInputCommit.BeforeSave(JS);
        // A failed date commit keeps the dialog open with no further checks; presumably the editor
        // shows its own problem.
        if (_dateEditor is { } && !await _dateEditor.CommitForSaveAsync())
            return;
        // Re-checked here because the commit above may have changed TimeIn after the last check.
        _weekError = WeekError();
        if (_weekError != null)
        {
            // Re-renders so the alert span under the date appears, and returns without closing.
            StateHasChanged();
            return;
        }
        // Ok(true) makes ShowAsync return true.
        MudDialog.Close(DialogResult.Ok(true));
    }

    private async Task CloseAsync()
    {
        await FocusedInputCommit.BeforeSave(JS);
        // The commit result is ignored here; the dialog is cancelled whether or not the date was
        // accepted.
        if (_dateEditor is not null)
            await _dateEditor.CommitForSaveAsync();
        // Cancelling makes ShowAsync return false, but anything already written into Ticket stays
        // written.
        MudDialog.Cancel();
    }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // MudDialog receives its title, body and actions as RenderFragment parameters, each built
        // by one of the methods below.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "ett-dialog");
        builder.AddComponentParameter(2, "ContentClass", "ett-body");
        builder.AddComponentParameter(3, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddComponentParameter(4, "DialogContent", (RenderFragment)RenderContent);
        builder.AddComponentParameter(5, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Title text plus an explicit close button, used in place of MudBlazor's built-in one, which
    /// Options switches off.
    /// </summary>
    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "ett-title");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Edit Time Ticket")));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(4);
        builder.AddComponentParameter(5, "Icon", CloseIcon);
        builder.AddComponentParameter(6, "aria-label", "Close");
        builder.AddComponentParameter(7, "Class", "mud-button-close ett-close");
        // The close button goes through CloseAsync so that pending input is committed before
        // cancelling.
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Four blocks in order: header fields, crew toolbar, crew list, then the ticket-level footer.
    /// OpenDiv leaves each div open, so every OpenDiv is paired with a later CloseElement here.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        OpenDiv(builder, 0, "ett-form");

        OpenDiv(builder, 1, "ett-head");

        OpenDiv(builder, 2, "ett-field ett-job");
        // The label's for value matches the text field's InputId, so clicking "Job#:" focuses that
        // input.
        Label(builder, 3, "label", "ett-job", "Job#:");
        TextField(builder, 4, "ett-job", "Enter job #", "ett-job-input", Ticket.Job, value => Ticket.Job = value);
        builder.CloseElement();

        OpenDiv(builder, 5, "ett-field ett-hours");
        Label(builder, 6, "label", "ett-hours", "Hours:");
        // Non-nullable decimal, so the ticket's Hours always holds a number; an empty field is not
        // represented separately.
        builder.OpenComponent<MudNumericField<decimal>>(7);
        builder.AddComponentParameter(8, "InputId", "ett-hours");
        builder.AddComponentParameter(9, "Placeholder", "Hours");
        builder.AddComponentParameter(10, "Format", "N2");
        builder.AddComponentParameter(11, "Culture", Us);
        builder.AddComponentParameter(12, "HideSpinButtons", true);
        builder.AddComponentParameter(13, "Variant", Variant.Text);
        builder.AddComponentParameter(14, "Underline", false);
        builder.AddComponentParameter(15, "Class", "ett-hours-input");
        builder.AddComponentParameter(16, "Value", Ticket.Hours);
        builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => Ticket.Hours = value));
        builder.CloseComponent();
        builder.CloseElement();

        OpenDiv(builder, 20, "ett-field ett-code");
        Label(builder, 21, "label", "ett-code", "Code:");
        TextField(builder, 22, "ett-code", "Enter code", "ett-code-input", Ticket.Code, value => Ticket.Code = value);
        builder.CloseElement();

        OpenDiv(builder, 23, "ett-field ett-date");
        // Rendered as a span with no for attribute, because the date editor is not given an input
        // id to point at.
        Label(builder, 24, "span", null, "Date Worked:");
        builder.OpenComponent<SylanexDateTimeCell>(25);
        builder.AddComponentParameter(26, "Value", DateWorked);
        builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, SetDateWorked));
        builder.AddComponentParameter(28, "Label", "Date worked");
        builder.AddComponentParameter(29, "Placeholder", "Enter Date Worked");
        // When the week-ending string does not parse, both limits are null and the date is
        // unrestricted.
        builder.AddComponentParameter(30, "MinDate", WeekStart);
        builder.AddComponentParameter(31, "MaxDate", WeekEnd);
        builder.AddComponentParameter(32, "OutsideRangeMessage", OutsideWeekMessage);
        // Keeps a handle on the editor so OkAsync and CloseAsync can force its pending text
        // through before closing.
        builder.AddComponentReferenceCapture(33, editor => _dateEditor = (SylanexDateTimeCell)editor);
        builder.CloseComponent();
        // Rendered only while an error exists; role alert lets screen readers announce it when it
        // appears.
        if (_weekError != null)
        {
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "ett-date-error");
            builder.AddAttribute(36, "role", "alert");
            // Hand-built elements must carry the scope attribute themselves, or the dialog's
            // isolated styles will not match them.
            builder.AddAttribute(37, CssScope);
            builder.AddContent(38, _weekError);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "ett-toolbar");
        builder.AddAttribute(42, "role", "toolbar");
        builder.AddAttribute(43, "aria-label", "Crew");
        builder.AddAttribute(44, CssScope);
        // Both buttons use their own handlers; Remove depends on SelectedEntry having been set by
        // a row click, a row focus or Add.
        ToolButton(builder, 45, "ett-tool ett-add", "Add employee", AddEntry, WpfMenuIconKind.New);
        ToolButton(builder, 46, "ett-tool ett-remove", "Remove selected employee", RemoveEntry, WpfMenuIconKind.Trash);
        builder.CloseElement();

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "ett-crew");
        builder.AddAttribute(52, "role", "list");
        builder.AddAttribute(53, "aria-label", "Employees on this ticket");
        builder.AddAttribute(54, CssScope);
        // With no entries, a hint is shown and the loop below adds nothing.
        if (Ticket.EmployeeTickets.Count == 0)
        {
            builder.OpenElement(55, "p");
            builder.AddAttribute(56, "class", "ett-crew-empty");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, "No employees yet. Use + to add the crew.");
            builder.CloseElement();
        }
        // Each row starts with the same sequence number; RenderEntry sets a key on each one so
        // that rows are matched by entry.
        foreach (var entry in Ticket.EmployeeTickets)
            RenderEntry(builder, entry);
        builder.CloseElement();

        OpenDiv(builder, 70, "ett-foot");
        // Each call opens its own region, so the fixed inner sequence numbers inside MoneyField
        // cannot clash between the three fields.
        MoneyField(builder, 71, "ett-travel", "Travel:", "Travel", Ticket.Travel, value => Ticket.Travel = value);
        MoneyField(builder, 72, "ett-subs", "Subsistence:", "Subsistence", Ticket.Subs, value => Ticket.Subs = value);
        MoneyField(builder, 73, "ett-show", "Show Up:", "Show Up", Ticket.ShowUp, value => Ticket.ShowUp = value);

        OpenDiv(builder, 74, "ett-field ett-type");
        Label(builder, 75, "span", null, "OT/DT");
        // Same select as each crew row uses, bound to the ticket's own HoursType.
        HoursTypeSelect(builder, 76, Ticket.HoursType, value => Ticket.HoursType = value, "Ticket OT/DT", "ett-type-input");
        builder.CloseElement();

        OpenDiv(builder, 77, "ett-field ett-tnm");
        // Gives the label an id that the checkbox's aria-labelledby points to, because a checkbox
        // here has no input id for a for attribute.
        Label(builder, 78, "span", null, "T&M", "ett-tnm-label");
        builder.OpenComponent<MudCheckBox<bool>>(79);
        builder.AddComponentParameter(80, "Dense", true);
        builder.AddComponentParameter(81, "Size", Size.Small);
        builder.AddComponentParameter(82, "aria-labelledby", "ett-tnm-label");
        builder.AddComponentParameter(83, "Class", "ett-tnm-check");
        builder.AddComponentParameter(84, "Value", Ticket.TnM);
        builder.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Ticket.TnM = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    // One crew row. Keyed by its entry, so adding or removing a row keeps
    // every other row's editors in place.
    private void RenderEntry(RenderTreeBuilder builder, TimeTicketEnrty entry)
    {
        // Matched by reference equality unless TimeTicketEnrty overrides ==.
        var selected = entry == SelectedEntry;
        builder.OpenElement(60, "div");
        builder.AddAttribute(1, "role", "listitem");
        // is-selected is added only for the selected row.
        builder.AddAttribute(2, "class", "ett-entry " + (selected ? "is-selected" : null));
        // A null value makes Blazor drop the attribute, so only the selected row carries
        // aria-current.
        builder.AddAttribute(3, "aria-current", selected ? "true" : null);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectedEntry = entry));
        // Focusing any editor inside the row, by tab or by click, also selects it, so Remove
        // targets the row being edited.
        builder.AddAttribute(5, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => SelectedEntry = entry));
        builder.AddAttribute(6, CssScope);
        // The key ties this row's elements and components to the entry, so removing one row does
        // not shift another row's editor state onto it.
        builder.SetKey(entry);

        builder.OpenComponent<MudAutocomplete<employee>>(10);
        builder.AddComponentParameter(11, "Value", entry.Employee);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<employee>(this, e => entry.Employee = e));
        builder.AddComponentParameter(13, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<employee>>>(SearchEmployees));
        builder.AddComponentParameter(14, "ToStringFunc", new Func<employee, string>(e => e?.Name ?? string.Empty));
        // Shows the entry's stored Name as the hint when it has one, otherwise a prompt to choose.
        builder.AddComponentParameter(15, "Placeholder", string.IsNullOrEmpty(entry.Name) ? "Select Employee" : entry.Name);
        builder.AddComponentParameter(16, "aria-label", "Employee");
        builder.AddComponentParameter(17, "MaxItems", (int?)25);
        builder.AddComponentParameter(18, "Immediate", true);
        // Clearing the text does not clear the selected employee.
        builder.AddComponentParameter(19, "ResetValueOnEmptyText", false);
        builder.AddComponentParameter(20, "Adornment", Adornment.None);
        builder.AddComponentParameter(21, "Variant", Variant.Text);
        builder.AddComponentParameter(22, "Underline", false);
        builder.AddComponentParameter(23, "Class", "ett-entry-name");
        builder.CloseComponent();

        // Nullable, unlike the ticket's Hours, so a crew member's hours can be left empty and stay
        // null.
        builder.OpenComponent<MudNumericField<decimal?>>(30);
        builder.AddComponentParameter(31, "Value", entry.Hours);
        builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, h => entry.Hours = h));
        builder.AddComponentParameter(33, "Placeholder", "Hours");
        builder.AddComponentParameter(34, "aria-label", "Hours");
        builder.AddComponentParameter(35, "Format", "0.00");
        builder.AddComponentParameter(36, "Culture", Us);
        builder.AddComponentParameter(37, "HideSpinButtons", true);
        builder.AddComponentParameter(38, "Variant", Variant.Text);
        builder.AddComponentParameter(39, "Underline", false);
        builder.AddComponentParameter(40, "Class", "ett-entry-hours");
        builder.CloseComponent();

        // Highlighted whenever Travel is on; the visible text becomes "T2" only when both flags
        // are set.
        FlagButton(builder, 50, "ett-flag-t", entry.Travel, "Travel (click for T, T2, off)", TravelLabel(entry),
            () => CycleTravel(entry), entry.Travel && entry.Travel_X2 ? "T2" : "T");
        // Subsistence and Foreman are plain on/off toggles.
        FlagButton(builder, 51, "ett-flag-s", entry.Subs, "Subsistance", "Subsistence",
            () => entry.Subs = !entry.Subs, "S");
        HoursTypeSelect(builder, 52, entry.HoursType, t => entry.HoursType = t, "OT/DT", "ett-entry-type");
        FlagButton(builder, 53, "ett-flag-f", entry.Foreman, "Foreman", "Foreman",
            () => entry.Foreman = !entry.Foreman, "F");

        builder.CloseElement();
    }

    /// <summary>
    /// The only action button is Ok; closing without saving goes through the title bar's close
    /// button or Escape.
    /// </summary>
    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "DropShadow", false);
        builder.AddComponentParameter(3, "Ripple", false);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OkAsync));
        builder.AddComponentParameter(5, "Class", "ett-ok");
        builder.AddComponentParameter(6, "data-sylanex-save", "true");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Ok")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens a div with its class and scope attribute but leaves it open; the caller closes it.
    /// </summary>
    private static void OpenDiv(RenderTreeBuilder builder, int sequence, string cssClass)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, CssScope);
    }

    private static void Label(RenderTreeBuilder builder, int sequence, string tag, string? forId, string text, string? id = null)
    {
        builder.OpenElement(sequence, tag);
        builder.AddAttribute(1, "class", "ett-label");
        // Blazor drops a null-valued attribute, so a null forId renders no for attribute at all.
        builder.AddAttribute(2, "for", forId);
        // Only set when another element must refer to this label by id, as the T&M checkbox does.
        builder.AddAttribute(3, "id", id);
        builder.AddAttribute(4, CssScope);
        builder.AddContent(5, text);
        builder.CloseElement();
    }

    private void TextField(RenderTreeBuilder builder, int sequence, string inputId, string placeholder,
        string cssClass, string? value, Action<string> set)
    {
        // A region starts its own sequence numbering, so the fixed numbers inside cannot collide
        // with the caller's numbers; the caller's sequence identifies the region as a whole.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "InputId", inputId);
        builder.AddComponentParameter(2, "Placeholder", placeholder);
        builder.AddComponentParameter(3, "Variant", Variant.Text);
        builder.AddComponentParameter(4, "Underline", false);
        builder.AddComponentParameter(5, "Class", cssClass);
        builder.AddComponentParameter(6, "Value", value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, set));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // A ticket-level amount: shown blank while zero, stored as zero when cleared.
    private void MoneyField(RenderTreeBuilder builder, int sequence, string inputId, string label,
        string placeholder, decimal value, Action<decimal> set)
    {
        // Wrapping in a region lets all three money fields share these inner sequence numbers.
        builder.OpenRegion(sequence);
        OpenDiv(builder, 0, "ett-field ett-money");
        Label(builder, 1, "label", inputId, label);
        builder.OpenComponent<MudNumericField<decimal?>>(2);
        builder.AddComponentParameter(3, "Value", Blank(value));
        // A cleared field reports null, which is stored as 0, so an amount is never null on the
        // ticket: clearing $12.50 writes 0, and the field then shows blank again.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => set(v.GetValueOrDefault())));
        builder.AddComponentParameter(5, "InputId", inputId);
        builder.AddComponentParameter(6, "Placeholder", placeholder);
        builder.AddComponentParameter(7, "Format", "C2");
        builder.AddComponentParameter(8, "Culture", Us);
        builder.AddComponentParameter(9, "HideSpinButtons", true);
        builder.AddComponentParameter(10, "Variant", Variant.Text);
        builder.AddComponentParameter(11, "Underline", false);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// One select shared by the ticket and the crew rows. Clearable lets the value return to null,
    /// which is why the options are typed as HoursType?.
    /// </summary>
    private void HoursTypeSelect(RenderTreeBuilder builder, int sequence, HoursType? value,
        Action<HoursType?> set, string ariaLabel, string cssClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<HoursType?>>(0);
        builder.AddComponentParameter(1, "Placeholder", "OT/DT");
        builder.AddComponentParameter(2, "aria-label", ariaLabel);
        builder.AddComponentParameter(3, "Clearable", true);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "Variant", Variant.Text);
        builder.AddComponentParameter(6, "Underline", false);
        builder.AddComponentParameter(7, "Class", cssClass);
        builder.AddComponentParameter(8, "Value", value);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<HoursType?>(this, set));
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(items =>
        {
            // One option per enum value, in declaration order, taken from the list built once at
            // startup.
            foreach (var type in HoursTypes)
            {
                items.OpenComponent<MudSelectItem<HoursType?>>(0);
                items.AddComponentParameter(1, "Value", type);
                // The enum value is added as content, so its ToString name is the text shown.
                items.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, type)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A plain toggle button whose aria-pressed state follows isOn. The toggle action decides what
    /// actually changes, such as the three-step travel cycle.
    /// </summary>
    private void FlagButton(RenderTreeBuilder builder, int sequence, string flagClass, bool isOn,
        string title, string ariaLabel, Action toggle, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // is-on is added only when the flag is set.
        builder.AddAttribute(2, "class", "ett-flag " + flagClass + " " + (isOn ? "is-on" : null));
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "aria-label", ariaLabel);
        builder.AddAttribute(5, "aria-pressed", isOn ? "true" : "false");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
        builder.AddAttribute(7, CssScope);
        builder.AddContent(8, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Icon-only toolbar button; the label serves as both tooltip and accessible name, since there
    /// is no visible text.
    /// </summary>
    private void ToolButton(RenderTreeBuilder builder, int sequence, string cssClass, string label,
        Action onClick, WpfMenuIconKind icon)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "title", label);
        builder.AddAttribute(4, "aria-label", label);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(6, CssScope);
        builder.OpenComponent<WpfMenuIcon>(7);
        builder.AddComponentParameter(8, "Kind", icon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
