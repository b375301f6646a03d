/*
 * Renders the week-calendar ticket page in C#: a page title, a toolbar of ticket commands, an
 * optional week-ending picker with previous and next steps, and the TimeTicketBoard. Toolbar,
 * picker and board events are routed to the TimeTicketsViewModel passed in as Model, which is also
 * cascaded to descendants and attached to Session whenever parameters arrive. New and pasted
 * tickets reach the model's StoreNew only when EditTimeTicketDialog returns true. One _editing
 * flag keeps a second dialog from opening while one is pending, and nothing renders until Model is
 * set.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.PayrollComponents;

/// <summary>
/// Week-calendar page body: title, toolbar, week picker and the day board. The ViewModel is cascaded to the
/// components below, and it is attached to the host's session.
/// </summary>
public class TimeTicketWeekEditor : ComponentBase
{
    /// <summary>
    /// Bare attribute name stamped onto each element this class opens itself; elements rendered
    /// inside MudBlazor and other child components don't receive it.
    /// </summary>
    const string CssScope = "b-0q1hqftjku";

    [Inject] IDialogService Dialogs { get; set; } = null!;

    [Parameter] public TimeTicketsViewModel? Model { get; set; }

    [Parameter] public ITimeTicketsSession? Session { get; set; }

    /// <summary>
    /// Shared by EditTicketAsync and EditNewAsync, so a double-click, or a board open during
    /// another edit, is ignored instead of stacking dialogs.
    /// </summary>
    bool _editing;

    protected override void OnParametersSet()
    {
        // Runs on every parameter update, not only the first, so Attach can be called again with
        // the same model after each parent re-render.
        if (Model != null) Session?.Attach(Model);
    }

    void SelectTicket(TimeTicket ticket)
    {
        if (Model != null) Model.SelectedTicket = ticket;
    }

    /// <summary>
    /// The board reports a drag as one (ticket, target day) tuple because an EventCallback carries
    /// a single argument; it is unpacked here for the model.
    /// </summary>
    void MoveTicket((TimeTicket Ticket, DateTime Day) move) => Model?.MoveTicket(move.Ticket, move.Day);

    /// <summary>Opens an existing ticket in the editor dialog.</summary>
    async Task EditTicketAsync(TimeTicket ticket)
    {
        if (Model == null || _editing) return;
        _editing = true;

        // The flag is checked and set before the first await, so a second click arriving while
        // PrepareForEditAsync runs already sees it.
        try
        {
            await Model.PrepareForEditAsync(ticket);
            // The dialog's bool result is discarded here, whereas EditNewAsync uses it to decide
            // whether to store.
            await EditTimeTicketDialog.ShowAsync(Dialogs, ticket, Model.Employees);
        }
        finally
        {
            // Cleared in finally so a thrown preparation or dialog error doesn't block every later
            // edit.
            _editing = false;
        }
    }

    async Task AddTicketAsync()
    {
        if (Model != null) await EditNewAsync(Model.NewTicket());
    }

    /// <summary>Opens an unsaved ticket in the editor dialog; it is stored only when the dialog is accepted.</summary>
    async Task EditNewAsync(TimeTicket ticket)
    {
        if (Model == null || _editing) return;
        _editing = true;

        try
        {
            await Model.PrepareForEditAsync(ticket);
            // A false result simply drops the ticket object; in this class StoreNew is the only
            // way new and pasted tickets enter the model.
            if (await EditTimeTicketDialog.ShowAsync(Dialogs, ticket, Model.Employees)) Model.StoreNew(ticket);
        }
        finally
        {
            _editing = false;
        }
    }

    /// <summary>Pastes the copied shift as a new ticket; nothing stored until the dialog is accepted.</summary>
    async Task PasteShiftAsync()
    {
        // A null from PasteTicket skips the dialog; otherwise the paste takes the same path, and
        // the same _editing guard, as a new ticket.
        if (Model?.PasteTicket() is { } ticket) await EditNewAsync(ticket);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Not even the page title renders until Model is set.
        if (Model == null) return;
        // Copied into a local so the fragment lambdas capture this render's model rather than
        // re-reading the property when they run later.
        var model = Model;

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, model.Title)));
        builder.CloseComponent();

        builder.OpenComponent<CascadingValue<TimeTicketsViewModel>>(3);
        builder.AddComponentParameter(4, "Value", model);
        // With IsFixed, descendants read the model once and are not notified if a different
        // instance is later passed.
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(page => RenderPage(page, model)));
        builder.CloseComponent();
    }

    void RenderPage(RenderTreeBuilder builder, TimeTicketsViewModel model)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ftb-page");
        builder.AddAttribute(2, "aria-busy", model.IsBusy ? "true" : "false");
        builder.AddAttribute(3, CssScope);

        // Regions scope sequence numbers, letting each helper number its own frames from zero
        // without clashing with this method's numbers.
        builder.OpenRegion(4);
        RenderToolbar(builder, model);
        builder.CloseRegion();

        if (model.ShowDate)
        {
            builder.OpenRegion(5);
            RenderWeek(builder, model);
            builder.CloseRegion();
        }

        builder.OpenComponent<TimeTicketBoard>(6);
        builder.AddComponentParameter(7, "Days", model.Days);
        builder.AddComponentParameter(8, "Tickets", model.Tickets);
        builder.AddComponentParameter(9, "MiscTickets", model.MiscTickets);
        builder.AddComponentParameter(10, "SelectedTicket", model.SelectedTicket);
        // Selection round-trips: the board raises SelectedTicketChanged, SelectTicket writes
        // Model.SelectedTicket, and the re-render after the callback passes it back down.
        builder.AddComponentParameter(11, "SelectedTicketChanged", EventCallback.Factory.Create<TimeTicket>(this, SelectTicket));
        builder.AddComponentParameter(12, "OpenTicket", EventCallback.Factory.Create<TimeTicket>(this, EditTicketAsync));
        builder.AddComponentParameter(13, "MoveTicket", EventCallback.Factory.Create<(TimeTicket, DateTime)>(this, MoveTicket));
        builder.CloseComponent();

        builder.CloseElement();
    }

    void RenderToolbar(RenderTreeBuilder builder, TimeTicketsViewModel model)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ftb-toolbar");
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddAttribute(3, "aria-label", model.ToolbarLabel);
        builder.AddAttribute(4, CssScope);

        // Creating each callback with this as receiver re-renders the component after the handler,
        // including the view-model methods passed directly for Delete, Save and Copy.
        RenderToolButton(builder, 5, model.IsBusy, "ftb-add", "New", "New ticket",
            EventCallback.Factory.Create<MouseEventArgs>(this, AddTicketAsync), WpfMenuIconKind.New);
        RenderToolButton(builder, 6, model.IsBusy, "ftb-delete", "Delete", "Delete ticket",
            EventCallback.Factory.Create<MouseEventArgs>(this, model.RemoveTicket), WpfMenuIconKind.Trash);
        RenderToolButton(builder, 7, model.IsBusy, "ftb-save", "Save", "Save",
            EventCallback.Factory.Create<MouseEventArgs>(this, model.SaveAsync), WpfMenuIconKind.Save, markSave: true);
        RenderToolButton(builder, 8, model.IsBusy, "ftb-copy", "Copy", "Copy shift",
            EventCallback.Factory.Create<MouseEventArgs>(this, model.CopyShift), WpfMenuIconKind.Copy);
        RenderToolButton(builder, 9, model.IsBusy, "ftb-paste", "Paste", "Paste shift",
            EventCallback.Factory.Create<MouseEventArgs>(this, PasteShiftAsync), WpfMenuIconKind.Paste);

        if (model.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(10);
            builder.AddComponentParameter(11, "Indeterminate", true);
            builder.AddComponentParameter(12, "Size", Size.Small);
            builder.AddComponentParameter(13, "Class", "ftb-busy");
            builder.AddComponentParameter(14, "aria-label", "Loading");
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    void RenderToolButton(RenderTreeBuilder builder, int sequence, bool busy, string kind, string title, string label,
        EventCallback<MouseEventArgs> onClick, WpfMenuIconKind icon, bool markSave = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", $"ftb-tool {kind}");
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "aria-label", label);
        if (markSave) builder.AddAttribute(5, "data-sylanex-save", "true");
        // Blazor omits disabled entirely when the value is false, so buttons are enabled whenever
        // the model is not busy.
        builder.AddAttribute(6, "disabled", busy);
        builder.AddAttribute(7, "onclick", onClick);
        builder.AddAttribute(8, CssScope);
        builder.OpenComponent<WpfMenuIcon>(9);
        builder.AddComponentParameter(10, "Kind", icon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    void RenderWeek(RenderTreeBuilder builder, TimeTicketsViewModel model)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ftb-week");
        builder.AddAttribute(2, CssScope);

        // Sequences 3 and 22 each open a region inside RenderWeekStep, keeping the step buttons'
        // internal numbers independent of the picker's.
        RenderWeekStep(builder, 3, model.IsBusy, "Previous Week", Icons.Material.Filled.ArrowBack, "Previous week", model.PrevWeekAsync);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ftb-week-date");
        builder.AddAttribute(6, CssScope);

        builder.OpenElement(7, "label");
        builder.AddAttribute(8, "class", "ftb-week-label");
        builder.AddAttribute(9, "for", "ftb-week-ending");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, "Week Ending Date");
        builder.CloseElement();

        builder.OpenComponent<MudDatePicker>(12);
        // The picker works in DateTime?, so the week-ending date is cast, and SetWeekEndingAsync
        // takes a nullable date since the field is editable.
        builder.AddComponentParameter(13, "Date", (DateTime?)model.WeekEndingDate);
        builder.AddComponentParameter(14, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, model.SetWeekEndingAsync));
        builder.AddComponentParameter(15, "InputId", "ftb-week-ending");
        builder.AddComponentParameter(16, "DateFormat", "M/d/yyyy");
        builder.AddComponentParameter(17, "Editable", true);
        builder.AddComponentParameter(18, "Placeholder", "Select Date");
        builder.AddComponentParameter(19, "Variant", Variant.Text);
        builder.AddComponentParameter(20, "Margin", Margin.Dense);
        builder.AddComponentParameter(21, "Class", "ftb-week-picker");
        builder.CloseComponent();

        builder.CloseElement();

        RenderWeekStep(builder, 22, model.IsBusy, "Next Week", Icons.Material.Filled.ArrowForward, "Next week", model.NextWeekAsync);

        builder.CloseElement();
    }

    void RenderWeekStep(RenderTreeBuilder builder, int sequence, bool busy, string tooltip, string icon, string label, Func<Task> step)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", tooltip);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIconButton>(3);
            content.AddComponentParameter(4, "Icon", icon);
            content.AddComponentParameter(5, "Variant", Variant.Outlined);
            content.AddComponentParameter(6, "Size", Size.Small);
            content.AddComponentParameter(7, "Class", "ftb-week-step");
            content.AddComponentParameter(8, "aria-label", label);
            content.AddComponentParameter(9, "Disabled", busy);
            // The Func<Task> step is adapted into a mouse-click callback; the tooltip wraps this
            // button as its child content.
            content.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, step));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
