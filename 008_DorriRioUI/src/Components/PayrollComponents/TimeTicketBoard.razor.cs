/*
 * Renders the week's tickets as columns of cards, one section per entry in Days plus a Misc
 * section only when MiscTickets has any, and turns card clicks and drags into callbacks for the
 * parent. Ticket data and selection arrive as parameters, and changes go back out through
 * SelectedTicketChanged, OpenTicket and MoveTicket. The component keeps only the ticket being
 * dragged and the column it hovers. A drag runs card dragstart, then column dragenter, column drop
 * and card dragend, and each step reads or clears that shared drag state.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorririo.UI.Components.PayrollComponents;

/// <summary>
/// The kanban view of field time tickets: one column per given day, with
/// tickets outside the week in a trailing Misc column. Owns only the
/// drag-in-progress state; the parent owns the data and the selection.
/// </summary>
public class TimeTicketBoard : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component emits, including the raw
    /// markup strings, so they all carry the same marker.
    /// </summary>
    private const string Scope = "b-5zjzta6nm2";

    [Parameter] [EditorRequired] public IReadOnlyList<DateTime> Days { get; set; } = Array.Empty<DateTime>();
    [Parameter] [EditorRequired] public IReadOnlyList<TimeTicket> Tickets { get; set; } = Array.Empty<TimeTicket>();
    /// <summary>
    /// Tickets for the trailing column; when this is empty, that column and its extra grid slot are
    /// both left out.
    /// </summary>
    [Parameter] public IReadOnlyList<TimeTicket> MiscTickets { get; set; } = Array.Empty<TimeTicket>();

    [Parameter] public TimeTicket? SelectedTicket { get; set; }
    [Parameter] public EventCallback<TimeTicket?> SelectedTicketChanged { get; set; }
    [Parameter] public EventCallback<TimeTicket> OpenTicket { get; set; }
    /// <summary>
    /// Raised only by a drop onto a day column whose date differs from the ticket's TimeIn date.
    /// </summary>
    [Parameter] public EventCallback<(TimeTicket Ticket, DateTime Day)> MoveTicket { get; set; }

    /// <summary>
    /// The drop target day while a ticket is dragged over a column, if any.
    /// </summary>
    private DateTime? _dropDay;

    /// <summary>
    /// The ticket being dragged between columns, if any.
    /// </summary>
    private TimeTicket? _dragging;

    /// <summary>
    /// Feeds the --ftb-column-count style variable: seven days with misc tickets gives 8, and seven
    /// days without them gives 7.
    /// </summary>
    private int ColumnCount => Days.Count + (MiscTickets.Count > 0 ? 1 : 0);

    /// <summary>
    /// Skips the callback when the ticket already equals SelectedTicket, so focus and repeated
    /// clicks on the selected card do not notify the parent again.
    /// </summary>
    private Task SelectAsync(TimeTicket ticket)
        => ticket == SelectedTicket ? Task.CompletedTask : SelectedTicketChanged.InvokeAsync(ticket);

    private Task OpenAsync(TimeTicket ticket) => OpenTicket.InvokeAsync(ticket);

    /// <summary>
    /// Bound to the board's click; cards stop their clicks from reaching it, so only clicks on
    /// empty board space clear the selection, and nothing is raised when nothing is selected.
    /// </summary>
    private Task ClearSelection()
        => SelectedTicket is null ? Task.CompletedTask : SelectedTicketChanged.InvokeAsync(null);

    /// <summary>
    /// Receives the card's dragstart with a ticket and its dragend with null; ending a drag also
    /// clears the column highlight, even when the drag is released outside any column.
    /// </summary>
    private void DragChanged(TimeTicket? ticket)
    {
        _dragging = ticket;

        if (ticket is null)
        {
            _dropDay = null;
        }
    }

    /// <summary>
    /// A dragenter while no card is being dragged leaves the highlight unchanged.
    /// </summary>
    private void DragEnter(DateTime day)
    {
        if (_dragging is not null)
        {
            _dropDay = day;
        }
    }

    /// <summary>
    /// Reads and clears the drag state before awaiting, so the highlight is gone before MoveTicket
    /// runs. Only the dates are compared, so dropping a ticket on the column of the day it was
    /// timed in raises no move.
    /// </summary>
    private async Task DropAsync(DateTime day)
    {
        var ticket = _dragging;
        _dragging = null;
        _dropDay = null;

        if (ticket is not null && ticket.TimeIn.Date != day.Date)
        {
            await MoveTicket.InvokeAsync((ticket, day));
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ftb-board");
        builder.AddAttribute(2, "role", "region");
        builder.AddAttribute(3, "aria-label", "Field tickets by day");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelection));
        builder.AddAttribute(5, Scope);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "ftb-columns");
        builder.AddAttribute(8, "style", "--ftb-column-count: " + ColumnCount.ToString());
        builder.AddAttribute(9, Scope);

        foreach (var day in Days)
        {
            var dayTickets = FieldTicketWeek.On(Tickets, day);
            // Builds a header id from the date, such as ftb-day- followed by eight digits for
            // year, month and day; the section's aria-labelledby points to it, and it cannot clash
            // with the fixed ftb-day-misc id.
            var headId = $"ftb-day-{day:yyyyMMdd}";

            builder.OpenElement(10, "section");
            // The highlight needs _dropDay to equal this column's day exactly, which holds because
            // DragEnter receives the same value.
            builder.AddAttribute(11, "class", "ftb-day " + (_dropDay == day ? "is-drop-target" : null));
            builder.AddAttribute(12, "aria-labelledby", headId);
            builder.AddAttribute(13, Scope);
            // Keying by day stops one day's section from being reused for another when the days
            // shift.
            builder.SetKey(day);

            builder.OpenElement(14, "header");
            builder.AddAttribute(15, "class", "ftb-day-head");
            builder.AddAttribute(16, "id", headId);
            builder.AddAttribute(17, Scope);
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "ftb-day-name");
            builder.AddAttribute(20, Scope);
            builder.AddContent(21, FieldTicketWeek.WeekDay(day));
            builder.CloseElement();
            builder.AddMarkupContent(22, " ");
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "ftb-day-date");
            builder.AddAttribute(25, Scope);
            builder.AddContent(26, FieldTicketWeek.ShortDate(day));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, " ");

            builder.OpenElement(28, "ul");
            builder.AddAttribute(29, "class", "ftb-day-body");
            builder.AddAttribute(30, "aria-label", FieldTicketWeek.WeekDay(day) + " tickets");
            builder.AddAttribute(31, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => DragEnter(day)));
            // Cancelling dragover makes the browser accept a drop on this list; without it ondrop
            // would not fire.
            builder.AddEventPreventDefaultAttribute(32, "ondragover", true);
            builder.AddAttribute(33, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => DropAsync(day)));
            builder.AddEventPreventDefaultAttribute(34, "ondrop", true);
            builder.AddAttribute(35, Scope);

            foreach (var ticket in dayTickets)
            {
                // AddCard uses sequence numbers 36 through 41, which fit below the 42 that starts
                // the Misc section.
                AddCard(builder, 36, ticket);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        if (MiscTickets.Count > 0)
        {
            // The Misc column has no drag handlers, so a ticket can be dragged out of it onto a
            // day, but nothing can be dropped into it.
            builder.OpenElement(42, "section");
            builder.AddAttribute(43, "class", "ftb-day ftb-day-misc");
            builder.AddAttribute(44, "aria-labelledby", "ftb-day-misc");
            builder.AddAttribute(45, Scope);
            // This header is written as raw markup, so the Scope attribute is spliced into the
            // string by hand to match the other elements.
            builder.AddMarkupContent(46,
                $"<header class=\"ftb-day-head\" id=\"ftb-day-misc\" {Scope}>" +
                $"<span class=\"ftb-day-name\" {Scope}>Misc</span> " +
                $"<span class=\"ftb-day-date\" {Scope}>Outside this week</span></header> ");

            builder.OpenElement(47, "ul");
            builder.AddAttribute(48, "class", "ftb-day-body");
            builder.AddAttribute(49, "aria-label", "Tickets outside this week");
            builder.AddAttribute(50, Scope);

            foreach (var ticket in MiscTickets)
            {
                AddCard(builder, 51, ticket);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds one TimeTicketCard using sequence through sequence+5, so callers must leave six free
    /// numbers after the base; the second call site here uses 51 through 56.
    /// </summary>
    private void AddCard(RenderTreeBuilder builder, int sequence, TimeTicket ticket)
    {
        builder.OpenComponent<TimeTicketCard>(sequence);
        builder.AddComponentParameter(sequence + 1, nameof(TimeTicketCard.Ticket), ticket);
        builder.AddComponentParameter(sequence + 2, nameof(TimeTicketCard.Selected), ticket == SelectedTicket);
        builder.AddComponentParameter(sequence + 3, nameof(TimeTicketCard.Select),
            EventCallback.Factory.Create<TimeTicket>(this, SelectAsync));
        builder.AddComponentParameter(sequence + 4, nameof(TimeTicketCard.Open),
            EventCallback.Factory.Create<TimeTicket>(this, OpenAsync));
        builder.AddComponentParameter(sequence + 5, nameof(TimeTicketCard.DragChanged),
            EventCallback.Factory.Create<TimeTicket>(this, DragChanged));
        // Keying by ticket keeps each card component bound to its ticket when the list changes
        // order or a ticket is added or removed.
        builder.SetKey(ticket);
        builder.CloseComponent();
    }
}
