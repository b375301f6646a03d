/*
 * Renders one ticket as a focusable, draggable list item showing job, hours, date worked, crew and
 * flag counts, and reports what the user does through callbacks without changing anything itself.
 * Focus or a single click raises Select; a double click or Enter raises Select and then Open;
 * dragstart and dragend raise DragChanged, first with the ticket and then with null. The same crew
 * list feeds the visible crew rows and the aria-label, so a screen reader hears the card's main
 * facts in one sentence.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorririo.UI.Components.PayrollComponents;

/// <summary>
/// A single ticket rendered as a card in the board. The parent owns
/// selection; the card only reports intent.
/// </summary>
public class TimeTicketCard : ComponentBase
{
    private const string Scope = "b-8zf515j4j4";

    [Parameter] [EditorRequired] public TimeTicket Ticket { get; set; } = default!;
    [Parameter] public bool Selected { get; set; }
    [Parameter] public EventCallback<TimeTicket> Select { get; set; }
    [Parameter] public EventCallback<TimeTicket> Open { get; set; }
    /// <summary>
    /// Defaults to true, and the board does not set it, so the board's cards are draggable.
    /// </summary>
    [Parameter] public bool Draggable { get; set; } = true;
    [Parameter] public EventCallback<TimeTicket?> DragChanged { get; set; }

    /// <summary>
    /// Joins the crew names with commas after the ticket facts, giving the form "Job J, H hours, D,
    /// T&amp;M. A, B"; the T&amp;M part appears only when TnM is set.
    /// </summary>
    private string AccessibleName
    {
        get
        {
            var crew = string.Join(", ", FieldTicketWeek.Crew(Ticket).Select(e => e.Name));
            var tnm  = Ticket.TnM ? ", T&M" : "";

            return
                $"Job {Ticket.Job}, {FieldTicketWeek.Hours(Ticket.Hours)} hours, " +
                $"{FieldTicketWeek.DateWorked(Ticket.TimeIn)}{tnm}. {crew}";
        }
    }

    private Task OnSelect() => Select.InvokeAsync(Ticket);

    /// <summary>
    /// Detail is the browser's click count: a count of 1 selects, while 2 or more, as on the second
    /// click of a double click or on a triple click, opens.
    /// </summary>
    private Task OnClick(MouseEventArgs e)
    {
        // A double click selects (first click) and opens (second click).
        return e.Detail >= 2 ? OnOpen() : OnSelect();
    }

    /// <summary>
    /// Selects before opening, so the parent has the ticket selected when Open arrives, even when
    /// Enter opens a card that was never clicked; the sequential awaits keep that order.
    /// </summary>
    private async Task OnOpen()
    {
        await Select.InvokeAsync(Ticket);
        await Open.InvokeAsync(Ticket);
    }

    private Task OnKeyDown(KeyboardEventArgs e)
    {
        // Every other key, including Space, does nothing.
        return e.Key is "Enter" or "NumpadEnter" ? OnOpen() : Task.CompletedTask;
    }

    private Task OnDragStart(DragEventArgs a) => DragChanged.InvokeAsync(Ticket);

    /// <summary>
    /// Sending null tells the board the drag is over, which also clears its column highlight.
    /// </summary>
    private Task OnDragEnd(DragEventArgs a) => DragChanged.InvokeAsync(null);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        // An unselected card gets the class "ftb-card " with a trailing space, because appending
        // null adds nothing.
        builder.AddAttribute(1, "class", "ftb-card " + (Selected ? "is-selected" : null));
        builder.AddAttribute(2, "tabindex", "0");
        builder.AddAttribute(3, "draggable", Draggable ? "true" : "false");
        // A null value leaves aria-current off entirely for unselected cards.
        builder.AddAttribute(4, "aria-current", Selected ? "true" : null);
        builder.AddAttribute(5, "aria-label", AccessibleName);
        builder.AddAttribute(6, "title", "Double-click to edit");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Stopping propagation keeps the board's own click handler, which clears the selection,
        // from undoing the selection this click makes.
        builder.AddEventStopPropagationAttribute(8, "onclick", true);
        // Focusing the card, for example by tabbing to it, selects it, so keyboard users move the
        // selection as they move across cards.
        builder.AddAttribute(9, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnSelect));
        builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(11, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, OnDragStart));
        builder.AddAttribute(12, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnd));
        builder.AddAttribute(13, Scope);

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "ftb-card-head");
        builder.AddAttribute(16, Scope);
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "ftb-card-job");
        builder.AddAttribute(19, Scope);
        builder.AddContent(20, Ticket.Job);
        builder.CloseElement();
        builder.AddMarkupContent(21, " ");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "ftb-card-hours");
        builder.AddAttribute(24, Scope);
        builder.AddContent(25, FieldTicketWeek.Hours(Ticket.Hours));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, " ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "ftb-card-time");
        builder.AddAttribute(29, Scope);
        builder.AddContent(30, FieldTicketWeek.DateWorked(Ticket.TimeIn));
        builder.CloseElement();
        builder.AddMarkupContent(31, " ");

        builder.OpenElement(32, "ul");
        builder.AddAttribute(33, "class", "ftb-card-crew");
        builder.AddAttribute(34, "aria-label", "Crew");
        builder.AddAttribute(35, Scope);

        // Crew is fetched again here, separately from AccessibleName, and each member keys its own
        // row.
        foreach (var member in FieldTicketWeek.Crew(Ticket))
        {
            builder.OpenElement(36, "li");
            builder.AddAttribute(37, Scope);
            builder.SetKey(member);
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "ftb-crew-name");
            builder.AddAttribute(40, Scope);
            builder.AddContent(41, member.Name);
            builder.CloseElement();

            // A crew member's hours appear only when that member has a value of their own.
            if (member.Hours.HasValue)
            {
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "ftb-crew-hours");
                builder.AddAttribute(44, Scope);
                builder.AddContent(45, FieldTicketWeek.CrewHours(member.Hours));
                builder.CloseElement();
            }

            if (member.Foreman)
            {
                // This span is raw markup, so the Scope attribute is written into the string by
                // hand.
                builder.AddMarkupContent(46, $"<span class=\"ftb-crew-foreman\" title=\"Foreman\" {Scope}>- F</span>");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(47, " ");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "ftb-card-flags");
        builder.AddAttribute(50, Scope);
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, Scope);
        builder.AddContent(53, Ticket.Code);
        builder.CloseElement();

        // HoursType adds a flag only when it is not null.
        if (Ticket.HoursType is { } hoursType)
        {
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, Scope);
            builder.AddContent(56, hoursType);
            builder.CloseElement();
        }

        builder.OpenElement(57, "span");
        builder.AddAttribute(58, Scope);
        // Travel, Subs and ShowUp are each shown as a count from FieldTicketWeek.Count, followed
        // by its label.
        builder.AddContent(59, FieldTicketWeek.Count(Ticket.Travel));
        builder.AddContent(60, " Travel");
        builder.CloseElement();
        builder.AddMarkupContent(61, " ");
        builder.OpenElement(62, "span");
        builder.AddAttribute(63, Scope);
        builder.AddContent(64, FieldTicketWeek.Count(Ticket.Subs));
        builder.AddContent(65, " Subs");
        builder.CloseElement();
        builder.AddMarkupContent(66, " ");
        builder.OpenElement(67, "span");
        builder.AddAttribute(68, Scope);
        builder.AddContent(69, FieldTicketWeek.Count(Ticket.ShowUp));
        builder.AddContent(70, " Show");
        builder.CloseElement();

        if (Ticket.TnM)
        {
            // The ampersand is written as &amp; because this is raw HTML, while the plain T&M in
            // AccessibleName is encoded as an attribute value instead.
            builder.AddMarkupContent(71, $"<span class=\"ftb-card-tnm\" title=\"Time and material\" {Scope}>T&amp;M</span>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
