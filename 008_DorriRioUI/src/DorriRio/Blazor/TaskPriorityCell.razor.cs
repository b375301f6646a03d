using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Calteto.Blazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Tasks;

namespace DorriRio.Blazor;

/// <summary>
/// The tasks grid's <b>Priority</b> column: switches to <see cref="SylanexSelectCell{TValue}"/>
/// so row edit keeps the table row height (no inplace textarea).
/// </summary>
public class TaskPriorityCell : ComponentBase, ISylanexEditGrid, IDisposable
{
    private SylanexEditSession? _session;
    private ElementReference _trigger;
    private bool _restoreFocus;
    private Action<bool>? _openedWith;

    [Parameter]
    public double Value { get; set; }

    [Parameter]
    public EventCallback<double> ValueChanged { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    /// <summary>Fires <c>true</c> when an edit session opens, <c>false</c> when it closes, whatever
    /// the cause: the host pins an open editor out of virtualization so it keeps its value across
    /// scrolling and sort, and reports back when it is released.</summary>
    [Parameter]
    public Action<bool>? EditingChanged { get; set; }

    private TaskPriorityLevel Priority => TaskPriority.FromImportance(Value);

    /// <summary>Read-only must end an edit, never leave one half open: the select holder only
    /// exists while <see cref="ReadOnly"/> is false.</summary>
    protected override void OnParametersSet()
    {
        // Parameters can turn read-only while an editor is open; cancel it here instead of leaving
        // a session with no select to close it.
        if (ReadOnly && _session is not null)
        {
            _session.Cancel();
            SetSession(null);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus only once the trigger button is rendered again: the session must be gone and the
        // cell editable, or the reference points at nothing.
        if (_restoreFocus && _session is null && !ReadOnly)
        {
            _restoreFocus = false;
            // A focus error is not fatal; the pill is just unfocused.
            await Calteto.Blazor.ElementFocus.TryAsync(() => _trigger.FocusAsync().AsTask());
        }
    }

    private void SetSession(SylanexEditSession? next)
    {
        _session = next;
        // Every close path funnels here, so the host always hears false once for each true.
        if (next is null)
        {
            EndEditing();
        }
        else if (_openedWith is null)
        {
            // Latch the callback that reported true, so the matching false goes to the same
            // handler even if the EditingChanged parameter is swapped mid-edit.
            _openedWith = EditingChanged;
            _openedWith?.Invoke(true);
        }
    }

    private void EndEditing()
    {
        // Copy and clear before invoking, so a handler that re-enters (dispose or a nested close)
        // cannot report false twice.
        var ended = _openedWith;
        _openedWith = null;
        ended?.Invoke(false);
    }

    /// <summary>
    /// A cell torn down mid-edit still tells the host the editor is gone, or the host would keep
    /// the row pinned.
    /// </summary>
    public void Dispose() => EndEditing();

    private void Begin()
    {
        if (ReadOnly)
        {
            return;
        }

        SetSession(new() { Finish = Commit });
    }

    private Task Changed(TaskPriorityLevel priority)
    {
        if (ReadOnly)
        {
            // The read-only holder is aria-hidden, but a reader must not be able to move a value
            // through it anyway.
            return Task.CompletedTask;
        }

        // Push live, so a column whose cells hang off the value (colors, density checks, a
        // status stripe) restyles the instant a level is picked, while this editor is still open.
        return ValueChanged.InvokeAsync(TaskPriority.ToImportance(priority));
    }

    private async Task Commit()
    {
        // Take a local copy, since the session can be cleared while CommitAsync is awaited.
        var session = _session;
        if (session is null)
        {
            return;
        }

        // The select already wrote back through Changed; closing the session is all that remains.
        if (await session.CommitAsync())
        {
            SetSession(null);
            StateHasChanged();
        }
    }

    private void Cancel()
    {
        _session?.Cancel();
        SetSession(null);
        // Set after the session is cleared so the next render draws the button and
        // OnAfterRenderAsync returns focus to it.
        _restoreFocus = true;
    }

    // ---- ISylanexEditGrid ---------------------------------------------------------------------
    bool ISylanexEditGrid.CanEdit => !ReadOnly;

    bool ISylanexEditGrid.HasOpenEdit => _session is not null;

    Task ISylanexEditGrid.CommitEditAsync() => Commit();

    async Task<bool> ISylanexEditGrid.ResolveForSaveAsync()
    {
        // No open edit means nothing blocks the save.
        var session = _session;
        if (session is null)
        {
            return true;
        }

        var committed = await session.ResolveForSaveAsync(true);
        // Re-render whatever the outcome, since resolving may have closed or changed the session.
        StateHasChanged();
        return committed;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tasks-priority-cell");
        if (_session is not null)
        {
            // Register with the open-edits list only while a session exists; leaving this branch
            // removes the registration.
            builder.OpenComponent<SylanexOpenEditsRegistration>(2);
            builder.AddComponentParameter(3, "Grid", this);
            builder.CloseComponent();
            builder.OpenComponent<SylanexRowEditGate>(4);
            builder.AddComponentParameter(5, "Editing", true);
            builder.AddComponentParameter(6, "Commit", EventCallback.Factory.Create(this, Commit));
            builder.AddComponentParameter(7, "Cancel", EventCallback.Factory.Create(this, Cancel));
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(editor =>
            {
                editor.OpenElement(9, "div");
                editor.AddAttribute(10, "class", "tasks-priority-holder");
                // The badge underneath only holds the row height; it is hidden and inert so
                // readers and keyboard skip it.
                editor.AddAttribute(11, "aria-hidden", "true");
                editor.AddAttribute(12, "inert");
                editor.OpenComponent<TaskPriorityBadge>(13);
                editor.AddComponentParameter(14, "Priority", Priority);
                editor.CloseComponent();
                editor.CloseElement();
                // The select finds its session through this cascade, so it must wrap the select
                // cell.
                editor.OpenComponent<CascadingValue<SylanexEditSession>>(15);
                editor.AddComponentParameter(16, "Value", _session);
                editor.AddComponentParameter(17, "ChildContent", (RenderFragment)(cascade =>
                {
                    cascade.OpenComponent<SylanexSelectCell<TaskPriorityLevel>>(18);
                    cascade.AddComponentParameter(19, "Value", Priority);
                    cascade.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<TaskPriorityLevel>(this, Changed));
                    cascade.AddComponentParameter(21, "Label", "Priority");
                    cascade.AddComponentParameter(22, "OpenOnEdit", true);
                    cascade.AddComponentParameter(23, "ReadOnly", ReadOnly);
                    cascade.AddComponentParameter(24, "ChildContent", (RenderFragment)(options =>
                    {
                        foreach (var option in TaskPriority.Options)
                        {
                            options.OpenComponent<MudSelectItem<TaskPriorityLevel>>(25);
                            options.AddComponentParameter(26, "Value", option);
                            options.AddComponentParameter(27, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenComponent<TaskPriorityBadge>(28);
                                item.AddComponentParameter(29, "Priority", option);
                                item.CloseComponent();
                            }));
                            options.CloseComponent();
                        }
                    }));
                    cascade.CloseComponent();
                }));
                editor.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else if (ReadOnly)
        {
            builder.OpenComponent<TaskPriorityBadge>(30);
            builder.AddComponentParameter(31, "Priority", Priority);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "tasks-priority-trigger");
            builder.AddAttribute(35, "data-sc-editable", "true");
            builder.AddAttribute(36, "aria-label", $"Priority: {Priority}");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Begin));
            // Stop the click here so the row underneath does not also handle it and start its own
            // edit.
            builder.AddEventStopPropagationAttribute(38, "onclick", true);
            // Captured for the focus restore after Cancel.
            builder.AddElementReferenceCapture(39, element => _trigger = element);
            builder.OpenComponent<TaskPriorityBadge>(40);
            builder.AddComponentParameter(41, "Priority", Priority);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
