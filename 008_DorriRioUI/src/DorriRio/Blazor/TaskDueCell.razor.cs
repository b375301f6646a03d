/*
 * Shows a task's due date, plus its time and zone when a time is set, inside a grid cell, and lets
 * the user edit it when Editable is true. Clicking the trigger button opens an edit session that
 * shows SylanexDateTimeCell inside a row edit gate, while the read-only display stays in place as
 * a hidden, inert holder. A commit from the date-time cell goes through OnCommit to DateChanged,
 * then DueTimeSetChanged, then Committed. SetSession controls the session's lifetime and sends
 * EditingChanged true once when it opens and false when it closes or the component is disposed.
 * Through ISylanexEditGrid the grid can commit the open edit or resolve it before saving, and
 * after a cancel, focus returns to the trigger.
 */
using System;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Tasks;
using Calteto.Blazor;

namespace DorriRio.Blazor;

public class TaskDueCell : ComponentBase, ISylanexEditGrid, IDisposable
{
    [Parameter]
    public DateTime? Date { get; set; }

    [Parameter]
    public bool DueTimeSet { get; set; }

    [Parameter]
    public DateTime? CurrentTime { get; set; }

    [Parameter]
    public bool Completed { get; set; }

    [Parameter]
    public EventCallback<DateTime?> DateChanged { get; set; }

    [Parameter]
    public EventCallback<bool> DueTimeSetChanged { get; set; }

    [Parameter]
    public EventCallback<TaskDueTime.DueCommit> Committed { get; set; }

    [Parameter]
    public bool Editable { get; set; }

    [Parameter]
    public TimeZoneInfo Zone { get; set; }

    /// <summary>
    /// Without a Zone parameter, times are shown in TaskDueClock.Viewer.
    /// </summary>
    private TimeZoneInfo ShownZone => Zone ?? TaskDueClock.Viewer;

    /// <summary>
    /// Non-null means the cell is in edit mode; the render branches and the grid interface members
    /// all check this field.
    /// </summary>
    private SylanexEditSession _session;
    private ElementReference _trigger;
    /// <summary>
    /// Set by Cancel and consumed in OnAfterRenderAsync to move focus back to the trigger.
    /// </summary>
    private bool _restoreFocus;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // Overdue styling needs IsOverdue to be true (checked against CurrentTime, or DateTime.Now
        // if that is null) and the task not completed. Missing classes concatenate as empty
        // strings.
        __builder.AddAttribute(1, "class", "tasks-due " + (_session != null ? "tasks-due-editing" : null) + " "
            + (TaskDueTime.IsOverdue(Date, DueTimeSet, CurrentTime ?? DateTime.Now) && !Completed ? "tasks-due-overdue" : null));
        // 2.3em is twice the 1.15em used when there is no time, and it applies when the clock part
        // is shown.
        __builder.AddAttribute(2, "style", "--tasks-due-read-height: " + (TaskDueTime.HasTime(Date, DueTimeSet) ? "2.3em" : "1.15em"));
        __builder.AddAttribute(3, "b-knmpbn50vw");
        if (_session != null)
        {
            // Ignores its argument and always reports the current DueTimeSet parameter.
            Func<DateTime?, bool> timeIsSet = _ => DueTimeSet;
            RenderFragment cell = __builder3 =>
            {
                __builder3.OpenComponent<SylanexDateTimeCell>(25);
                __builder3.AddComponentParameter(26, "Value", Date);
                __builder3.AddComponentParameter(27, "DefaultDate", DateTime.Today);
                __builder3.AddComponentParameter(28, "DueCommitted", EventCallback.Factory.Create<TaskDueTime.DueCommit>(this, OnCommit));
                __builder3.AddComponentParameter(29, "TimeIsSet", timeIsSet);
                __builder3.AddComponentParameter(30, "ClockZone", ShownZone);
                __builder3.AddComponentParameter(31, "OptionalTime", true);
                __builder3.AddComponentParameter(32, "SingleTab", true);
                __builder3.AddComponentParameter(33, "Label", "Due date");
                __builder3.AddComponentParameter(34, "ReadOnly", !Editable);
                __builder3.CloseComponent();
            };
            RenderFragment editor = __builder2 =>
            {
                // The holder keeps the read-only value in the layout during editing, but hides it
                // from assistive technology and makes it inert.
                __builder2.OpenElement(12, "div");
                __builder2.AddAttribute(13, "class", "tasks-due-holder");
                __builder2.AddAttribute(14, "aria-hidden", "true");
                __builder2.AddAttribute(15, "inert");
                __builder2.AddAttribute(16, "b-knmpbn50vw");
                __builder2.AddContent(17, Display);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(18, "\r\n            ");
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "tasks-due-editor sylanex-grid-cell-editor");
                __builder2.AddAttribute(21, "b-knmpbn50vw");
                __builder2.OpenComponent<CascadingValue<SylanexEditSession>>(22);
                // The session is cascaded so the date-time cell inside the gate can reach it.
                __builder2.AddComponentParameter(23, "Value", _session);
                __builder2.AddAttribute(24, "ChildContent", cell);
                __builder2.CloseComponent();
                __builder2.CloseElement();
            };

            // Registers this cell as an open edit, so grid-wide save or commit can reach it
            // through ISylanexEditGrid.
            __builder.OpenComponent<SylanexOpenEditsRegistration>(4);
            __builder.AddComponentParameter(5, "Grid", this);
            __builder.CloseComponent();
            __builder.AddMarkupContent(6, "\r\n        ");
            // The gate receives the same Commit and Cancel methods that the grid interface and the
            // session's Finish use.
            __builder.OpenComponent<SylanexRowEditGate>(7);
            __builder.AddComponentParameter(8, "Editing", true);
            __builder.AddComponentParameter(9, "Commit", EventCallback.Factory.Create(this, Commit));
            __builder.AddComponentParameter(10, "Cancel", EventCallback.Factory.Create(this, Cancel));
            __builder.AddAttribute(11, "ChildContent", editor);
            __builder.CloseComponent();
        }
        else if (Editable)
        {
            __builder.OpenElement(35, "button");
            __builder.AddAttribute(36, "type", "button");
            __builder.AddAttribute(37, "class", "tasks-due-trigger");
            __builder.AddAttribute(38, "aria-label", "Edit due date");
            __builder.AddAttribute(39, "data-sc-editable", "true");
            __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Begin));
            // Stops the click from bubbling to handlers on enclosing elements.
            __builder.AddEventStopPropagationAttribute(41, "onclick", true);
            __builder.AddAttribute(42, "b-knmpbn50vw");
            // Kept so that focus can be restored here after a cancel.
            __builder.AddElementReferenceCapture(43, value => _trigger = value);
            __builder.AddContent(44, Display);
            __builder.CloseElement();
        }
        else
        {
            __builder.AddContent(45, Display);
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Shared by the read-only view, the trigger button and the hidden holder. The time and zone
    /// spans appear only when HasTime is true.
    /// </summary>
    private RenderFragment Display => __builder2 =>
    {
        __builder2.OpenElement(46, "span");
        __builder2.AddAttribute(47, "class", "tasks-due-value");
        __builder2.AddAttribute(48, "b-knmpbn50vw");
        __builder2.OpenElement(49, "span");
        __builder2.AddAttribute(50, "class", "tasks-due-date");
        __builder2.AddAttribute(51, "b-knmpbn50vw");
        __builder2.AddContent(52, Dorririo.UI.Components.TaskDueEdit.DateText(Date));
        __builder2.CloseElement();
        if (TaskDueTime.HasTime(Date, DueTimeSet))
        {
            __builder2.OpenElement(53, "span");
            __builder2.AddAttribute(54, "class", "tasks-due-clock");
            __builder2.AddAttribute(55, "b-knmpbn50vw");
            __builder2.OpenElement(56, "span");
            __builder2.AddAttribute(57, "class", "tasks-due-time");
            __builder2.AddAttribute(58, "b-knmpbn50vw");
            __builder2.AddContent(59, Dorririo.UI.Components.TaskDueEdit.TimeText(Date, DueTimeSet));
            __builder2.CloseElement();
            __builder2.AddContent(60, " ");
            __builder2.OpenElement(61, "span");
            __builder2.AddAttribute(62, "class", "tasks-due-zone");
            __builder2.AddAttribute(63, "b-knmpbn50vw");
            __builder2.AddContent(64, TaskDueZone.ForWall(Date, DueTimeSet, ShownZone));
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
    };

    /// <summary>
    /// If Editable turns false while a session is open, the edit is cancelled and closed, and
    /// EditingChanged reports false.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Editable || _session == null)
            return;
        _session.Cancel();
        SetSession(null);
    }

    /// <summary>
    /// The new date is reported first. DueTimeSetChanged fires only when the commit carries a
    /// time-set value, and Committed fires last with the whole commit.
    /// </summary>
    private async Task OnCommit(TaskDueTime.DueCommit commit)
    {
        await DateChanged.InvokeAsync(commit.Due);
        if (commit.DueTimeSet is { } set)
            await DueTimeSetChanged.InvokeAsync(set);
        await Committed.InvokeAsync(commit);
    }

    [Parameter]
    public Action<bool> EditingChanged { get; set; }

    /// <summary>
    /// Remembers the handler that received true, so false goes to that same handler even if the
    /// EditingChanged parameter changed in between, and true is not sent twice for one open.
    /// </summary>
    private Action<bool> _openedWith;
    private void SetSession(SylanexEditSession next)
    {
        _session = next;
        if (next == null)
        {
            EndEditing();
            return;
        }
        if (_openedWith != null)
            return;
        var handler = EditingChanged;
        // With no handler, nothing is recorded, so no false is sent later either.
        if (handler == null)
            return;
        _openedWith = handler;
        handler(true);
    }

    /// <summary>
    /// The field is cleared before the call, so a re-entrant call cannot send false twice.
    /// </summary>
    private void EndEditing()
    {
        var receiver = _openedWith;
        _openedWith = null;
        receiver?.Invoke(false);
    }

    /// <summary>
    /// Tells the owner that editing ended if the cell is removed while a session is open.
    /// </summary>
    public void Dispose() => EndEditing();

    private void Begin()
    {
        if (!Editable)
            return;
        // Finish points at Commit, so a session that finishes itself closes through the same path.
        SetSession(new SylanexEditSession { Finish = Commit });
    }

    /// <summary>
    /// The session closes only when CommitAsync returns true; otherwise it stays open. The session
    /// is captured first because the field can change during the await. StateHasChanged is needed
    /// because the grid can call this through the interface, outside an event.
    /// </summary>
    private async Task Commit()
    {
        var session = _session;
        if (session != null && await session.CommitAsync())
        {
            SetSession(null);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Cancels any open session and sets a flag so the next render moves focus back to the trigger.
    /// </summary>
    private void Cancel()
    {
        _session?.Cancel();
        SetSession(null);
        _restoreFocus = true;
    }

    bool ISylanexEditGrid.CanEdit => Editable;

    bool ISylanexEditGrid.HasOpenEdit => _session != null;

    Task ISylanexEditGrid.CommitEditAsync() => Commit();

    /// <summary>
    /// With no open edit there is nothing to block a save, so this returns true. Otherwise the
    /// session resolves its own pending value and stays open here; the component re-renders to
    /// reflect it.
    /// </summary>
    async Task<bool> ISylanexEditGrid.ResolveForSaveAsync()
    {
        var value = _session;
        if (value == null)
            return true;
        var saved = await value.ResolveForSaveAsync(true);
        StateHasChanged();
        return saved;
    }

    /// <summary>
    /// Focus is restored only once the edit has closed and the cell is still editable, since only
    /// then does the trigger button exist.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_restoreFocus || _session != null || !Editable)
            return;
        _restoreFocus = false;
        await ElementFocus.TryAsync(() => _trigger.FocusAsync().AsTask());
    }
}
