/*
 * Shows a task in an editable dialog and binds every field on the form to a TaskEditDraft captured
 * from Item, so nothing in the form writes to the row until the user saves. The glue and
 * attachment sub-dialogs are different: they receive Item itself and change it directly. On save,
 * SaveAndClose first commits any pending input and the due editor. It then has the draft apply
 * itself and calls SaveParentAndSubtasks, which saves the row through Manager, and after that it
 * saves the pending subtasks of the Sub workbench. The workbench is opened per Item in
 * OnParametersSet and released in Dispose, and its unsaved subtasks are discarded unless a save
 * completed. Checking Completed can also queue open child tasks, which are marked complete only
 * during the save and restored if the save fails.
 */
namespace DorriRio.Blazor;
using System;
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Calteto.Repository;
using UTask = Dorririo.UI.Tasks;
using UDue = Dorririo.UI.Tasks.TaskDueTime;

/// <summary>Created / Edit Task dialog with descriptions, attachments, and sub tasks.</summary>
public class TaskEditDialog : ComponentBase, IDisposable {
    /// <summary>
    /// Raw SVG markup added with AddMarkupContent on the add buttons of both tabs; its fill follows
    /// the current text colour.
    /// </summary>
    const string PlusIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" /></svg>";
    /// <summary>
    /// Raw SVG markup added with AddMarkupContent on the delete buttons of both tabs.
    /// </summary>
    const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";

    /// <summary>
    /// Column order chosen in the picker above the sub-task grid and passed to the grid as Order;
    /// it lives only in this component and starts at the enum's default.
    /// </summary>
    UTask.TaskColumnOrderMode _subColumnOrder;
    /// <summary>
    /// Sub-task workbench opened for the current Item; null when Manager returns none or after
    /// ReleaseSub.
    /// </summary>
    UTask.ITaskWorkbench? Sub;
    /// <summary>
    /// The row Sub was opened for, compared by reference so the workbench is reopened only when a
    /// different row object arrives.
    /// </summary>
    UTask.ITaskRow? _subFor;
    /// <summary>
    /// The object OnChanged is subscribed to, so ReleaseSub can unsubscribe it before Sub is
    /// disposed.
    /// </summary>
    INotifyPropertyChanged? _hooked;
    /// <summary>
    /// Row whose attachment load has been started, so repeated parameter sets start it only once
    /// per row object.
    /// </summary>
    UTask.ITaskRow? _attachmentsLoadedFor;
    /// <summary>
    /// Row the cached draft was captured from; see Draft.
    /// </summary>
    UTask.ITaskRow? _draftSource;
    TaskEditDraft? _draft;
    /// <summary>
    /// Replaced wholesale by the steps grid's selection callback; DeleteStep reads from it.
    /// </summary>
    HashSet<TaskStep> _stepsSelected = [];
    /// <summary>
    /// Open child tasks the user agreed to complete along with this one. They are marked complete
    /// only inside SaveParentAndSubtasks, and the list is cleared after a successful save or when
    /// Completed is unchecked.
    /// </summary>
    List<TaskItem> _pendingSubtasks = [];
    /// <summary>
    /// True while the discard prompt is open; it blocks both CancelAsync and Escape handling from
    /// opening a second prompt.
    /// </summary>
    bool _confirming;
    bool _saving;
    /// <summary>
    /// Guards against a second AddSub while one is awaiting, and also blocks saving during that
    /// time.
    /// </summary>
    bool _addingSubtask;
    /// <summary>
    /// Set only after the row and its subtasks have both saved, telling ReleaseSub not to discard
    /// pending subtasks.
    /// </summary>
    bool _kept;
    /// <summary>
    /// Shown in the actions bar in place of the unsaved-changes hint; reset at the start of each
    /// save attempt.
    /// </summary>
    string? _saveError;

    /// <summary>
    /// Captured by reference in BuildContent so OnAfterRenderAsync can focus the description.
    /// </summary>
    MudTextField<string>? _description;
    /// <summary>
    /// Captured so SaveAndClose can make the due editor commit its typed value before the draft is
    /// saved.
    /// </summary>
    SylanexDateTimeCell? _dueEditor;
    /// <summary>
    /// Row currently subscribed for OnItemChanged; at most one row is subscribed at a time.
    /// </summary>
    INotifyPropertyChanged? _itemHook;

    [Inject] IJSRuntime JS { get; set; } = default!;
    [Inject] IDialogService DialogService { get; set; } = default!;

    /// <summary>Row being edited (glue, attachments, sub tasks, save).</summary>
    [Parameter, EditorRequired] public required UTask.ITaskRow Item { get; set; }

    /// <summary>Task workbench that owns sub tasks and save.</summary>
    [Parameter, EditorRequired] public required UTask.ITaskWorkbench Manager { get; set; }

    /// <summary>Document that owns watched tasks, for link sync after glue changes.</summary>
    [Parameter] public IDocument? ParentDocument { get; set; }

    /// <summary>Zone the due time is read and set in; null means this device's zone.</summary>
    [Parameter] public TimeZoneInfo? DueZone { get; set; }

    /// <summary>
    /// Passed to the due editor as ClockZone.
    /// </summary>
    TimeZoneInfo ShownZone => DueZone ?? Cards.Documents.TaskDueClock.Viewer;

    /// <summary>
    /// Enumerates the draft's steps, so the counts, badge and grid all reflect unsaved edits.
    /// </summary>
    IEnumerable<TaskStep> Steps => Draft.Steps;

    [CascadingParameter] IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// Drives only the hint text in the actions bar; CancelAsync works out its own inputs.
    /// </summary>
    bool UnsavedChanges => Draft.IsDirty || (Sub?.HasPendingSubtasks() ?? false);

    /// <summary>
    /// Captured lazily on first read, which can happen during rendering. If Item is replaced by a
    /// different object, the draft is captured again and edits made to the old draft are dropped.
    /// </summary>
    TaskEditDraft Draft {
        get {
            if (_draft is null || !ReferenceEquals(_draftSource, Item)) {
                _draftSource = Item;
                _draft = TaskEditDraft.Capture(Item);
            }
            return _draft;
        }
    }

    /// <summary>
    /// Checks the stored Item.Completed, not the draft's value, so ticking Completed in the form
    /// does not lock the other fields before the save.
    /// </summary>
    bool CanChangeTask => Manager.IsEditable && !Item.Completed;

    /// <summary>
    /// A completed row cannot be changed, but it can still be saved when the draft is dirty and
    /// reports that it reopens the task. That state is reached by unchecking Completed, which calls
    /// SetCompleted and MarkReopen.
    /// </summary>
    bool CanSave => CanChangeTask || (Manager.IsEditable && Draft.IsDirty && Draft.ReopensCompleted);

    /// <summary>
    /// Whitespace-only text counts as missing; this blocks saving and flags the description field.
    /// </summary>
    bool DescriptionMissing => string.IsNullOrWhiteSpace(Draft.Description);

    int SubCount => Sub?.Tasks?.Count ?? 0;

    int StepCount => Steps.Count();

    /// <summary>
    /// Only Completed == true counts as done, so steps with a null value count as open; this feeds
    /// the Steps badge, for example "2/5".
    /// </summary>
    int DoneSteps => Steps.Count(s => s.Completed == true);

    /// <summary>
    /// A null Glue is treated as empty, and entries whose number comes back empty are left out, so
    /// the count can be lower than Glue's. The list is rebuilt on every access.
    /// </summary>
    IReadOnlyList<(string Number, string Detail)> GlueLines =>
        (Item.Glue ?? [])
        .Select(g => (Number: g.GlueNumber(Item.Locator), Detail: string.Empty))
        .Where(x => x.Number.Length > 0)
        .ToList();

    /// <summary>
    /// Copied into a new list on each access; BuildContent reads it several times per render.
    /// </summary>
    IReadOnlyList<UTask.ITaskFile> Files => Item.Files.ToList();

    /// <summary>
    /// For example "Done &lt;date&gt; by &lt;name&gt;"; the "by" part is left out when CompletedBy
    /// is null.
    /// </summary>
    string CompletedText => $"Done {TaskDueEdit.DateText(Draft.CompletedOn)}" +
        (Draft.CompletedBy is null ? string.Empty : $" by {TaskCreatedInfo.ByText(Draft.CompletedBy)}");

    /// <summary>
    /// The due date is always taken from the commit, but the time flag changes only when the commit
    /// carries one; otherwise the previous flag stays.
    /// </summary>
    Task SetDueFromEditor(UDue.DueCommit commit) {
        Draft.DateDue = commit.Due;
        if (commit.DueTimeSet is { } due)
            Draft.DueTimeSet = due;
        return Task.CompletedTask;
    }

    (string Text, bool Warn)? DueNote {
        get {
            var due = Draft.DateDue;
            if (due is null || Draft.Completed) {
                return null;
            }
            var now = DateTime.Now;
            var overdue = UDue.IsOverdue(due, Draft.DueTimeSet, now);
            return (now.Date - due.Value.Date).Days switch {
                > 1 and var d => ($"Overdue by {d} days", overdue),
                1 => ($"Overdue since yesterday", overdue),
                0 => overdue ? ("Overdue today", true) : ("Due today", false),
                -1 => ($"Due tomorrow", false),
                var d => ($"Due in {-d} days", false),
            };
        }
    }

    /// <summary>
    /// Dialog options are changed only when hosted inside a MudDialog cascade. Because Escape no
    /// longer closes the dialog, OnDialogKeyUp routes it through the cancel prompt instead.
    /// </summary>
    protected override async Task OnInitializedAsync() {
        if (MudDialog != null) {
            await MudDialog.SetOptionsAsync(MudDialog.Options with {
                MaxWidth = MaxWidth.Medium,
                FullWidth = true,
                // The buttons own closing; a stray backdrop click ate typed work.
                BackdropClick = false,
                CloseOnEscapeKey = false,
                CloseButton = true,
            });
        }
    }

    /// <summary>
    /// Runs on the first render only, and only when the task can be changed; Task.Yield lets the
    /// current render cycle finish before focusing. The caret is placed at the end of the text: a
    /// 12-character description gives SelectRangeAsync(12, 12).
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender) {
        if (firstRender && _description != null && CanChangeTask) {
            await Task.Yield();
            await Calteto.Blazor.ElementFocus.TryAsync(async () => {
                await _description.FocusAsync();
                var end = Draft.Description?.Length ?? 0;
                await _description.SelectRangeAsync(end, end);
            });
        }
    }

    /// <summary>
    /// Repeats the Save button's disabled checks before doing anything. The steps run in order:
    /// commit the focused input, commit the due editor, check that the draft may be saved, save the
    /// row, then save the subtasks. The dialog closes only when every step succeeds, and every
    /// early return leaves it open with a message; finally always clears _saving.
    /// </summary>
    async Task SaveAndClose() {
        if (!CanSave || DescriptionMissing || _addingSubtask) {
            return;
        }
        _saving = true;
        _saveError = null;
        try {
            // Runs before any draft state is read, so whatever it commits is included in the save.
            await FocusedInputCommit.BeforeSave(JS);

            // A due value the editor rejects stops the save before anything is applied to the row.
            if (_dueEditor is { } due && !await due.CommitForSaveAsync()) {
                _saveError = "Enter a valid due date and optional time.";
                return;
            }
            if (!Draft.AllowsSave(Item)) {
                _saveError = "This task is completed. Uncheck Completed to reopen it.";
                return;
            }

            // A throwing save still gets an answer.
            var first = await TaskEditSave.Finish(() => Draft.ApplyAndSave(Item, SaveParentAndSubtasks));
            // When the dialog must stay open, the failure message for the row's document wins over
            // the error reported by Finish. A fault is also sent through the row's locator.
            if (!first.Close) {
                _saveError ??= UTask.TaskRowSave.FailureMessage(UTask.TaskSubtaskCompletion.DocumentOf(Item)) ?? first.Error;
                if (first.Fault is not null) Item.Locator.SendError(first.Fault);
                return;
            }
            // Subtasks are saved only after the row itself saved. If this phase fails, the row
            // stays saved and the dialog stays open with a message.
            if (Sub is not null) {
                var second = await TaskEditSave.Finish(Sub.SavePendingSubtasksAsync);
                if (!second.Close) {
                    _saveError = "Could not save every subtask. Your edits are still here.";
                    if (second.Fault is not null) Item.Locator.SendError(second.Fault);
                    return;
                }
            }
            // Set before Close so the later ReleaseSub keeps the saved subtasks instead of
            // discarding them.
            _kept = true;
            MudDialog?.Close(DialogResult.Ok(Item));
        } finally {
            _saving = false;
        }
    }

    /// <summary>
    /// Passed to Draft.ApplyAndSave as the save step. It copies the pending list and records each
    /// task's completion fields first, so they can be put back if the save does not succeed.
    /// </summary>
    async Task<bool> SaveParentAndSubtasks() {
        var pending = _pendingSubtasks.ToList();
        var prior = pending
            .Select(task => (task, task.Completed, task.CompletedOn, task.CompletedBy))
            .ToList();

        var parent = UTask.TaskSubtaskCompletion.DocumentOf(Item);
        // Wait until any link offer for this document has settled before announcing.
        if (parent is not null)
            await UTask.TaskSubtaskCompletion.WaitForOffer(parent);
        // Children are marked complete and remembered only when the row has a parent document and
        // at least one child was accepted.
        if (parent is not null && pending.Count > 0) {
            UTask.TaskSubtaskCompletion.MarkComplete(pending,
                UTask.TaskSubtaskCompletion.UserOf(Item.Locator));
            UTask.TaskSubtaskCompletion.Remember(parent, pending);
        }
        bool saved;
        try {
            // A throw is rolled back and rethrown so that TaskEditSave.Finish sees the fault. A
            // false result is rolled back the same way. A true result clears the list, so a later
            // save does not complete the same children again.
            saved = await Manager.SaveRowAsync(Item);
        } catch {
            // A save that throws is not a clean "no". The completion must not
            // survive the failure as offered-but-unstored.
            UTask.TaskSubtaskCompletion.RestoreUnstored(prior);
            throw;
        }
        if (saved)
            _pendingSubtasks.Clear();
        else
            UTask.TaskSubtaskCompletion.RestoreUnstored(prior);
        return saved;
    }

    /// <summary>
    /// Only checking the box records the current user as completer. Unchecking clears queued
    /// children, and it marks a reopen only when the stored row was completed. Example: a stored
    /// open row checked and then unchecked gets no reopen mark. Checking clears any reopen mark and
    /// offers, through ChooseAsync, to complete open children. Accepting copies the Open list into
    /// _pendingSubtasks and declining empties it. Either way the children are not changed until the
    /// save.
    /// </summary>
    async Task SetCompleted(bool value) {
        var completedBy = value ? UTask.TaskSubtaskCompletion.UserOf(Item.Locator) : null;
        var wasCompleted = Item.Completed;
        Draft.SetCompleted(value, completedBy);
        if (!value) {
            _pendingSubtasks.Clear();
            if (wasCompleted)
                Draft.MarkReopen();
            return;
        }
        Draft.ClearReopen();

        var parent = UTask.TaskSubtaskCompletion.DocumentOf(Item);
        if (parent is null)
            return;
        var choice = await UTask.TaskSubtaskCompletion.ChooseAsync(parent,
            parentRow => UTask.TaskSubtaskCompletion.LoadChildren(Item.Locator, parentRow),
            count => UTask.TaskSubtaskCompletion.ConfirmAsync(DialogService, count));
        _pendingSubtasks = choice.Accepted ? choice.Open.ToList() : [];
    }

    /// <summary>
    /// Escape is ignored while the discard prompt is open. JavaScript is asked whether a grid edit
    /// should take the key first, and only otherwise does the dialog's cancel path run.
    /// </summary>
    async Task OnDialogKeyUp(KeyboardEventArgs e) {
        if (e.Key != "Escape" || _confirming) {
            return;
        }
        if (await EscapeDefersDialogAsync()) {
            return;
        }
        await CancelAsync();
    }

    /// <summary>
    /// TaskEditCancel decides both whether to prompt and whether to close; confirm stays null when
    /// no prompt was shown. _confirming is reset in finally even if the message box throws. On
    /// close, pending subtasks are discarded before the dialog is cancelled.
    /// </summary>
    async Task CancelAsync() {
        if (_confirming) {
            return;
        }

        bool? confirm = null;
        var subtasksPending = Sub?.HasPendingSubtasks() ?? false;
        if (TaskEditCancel.NeedsPrompt(Manager.IsEditable, Draft.IsDirty, subtasksPending)) {
            _confirming = true;
            try {
                confirm = await DialogService.ShowMessageBoxAsync(
                    "Unsaved changes",
                    "Discard unsaved changes?",
                    yesText: "Discard",
                    cancelText: "Keep editing");
            } finally {
                _confirming = false;
            }
        }
        if (TaskEditCancel.Closes(Manager.IsEditable, Draft.IsDirty, confirm, subtasksPending)) {
            Sub?.DiscardPendingSubtasks();
            MudDialog?.Cancel();
        }
    }

    /// <summary>
    /// A JS failure, a disconnected circuit or an InvalidOperationException all count as "do not
    /// defer", so Escape falls through to cancelling.
    /// </summary>
    async Task<bool> EscapeDefersDialogAsync() {
        try {
            return await JS.InvokeAsync<bool>("dorririoDataGridEdit.escapeShouldDeferDialog");
        } catch (Exception e) when (e is JSException or JSDisconnectedException or InvalidOperationException) {
            return false;
        }
    }

    /// <summary>
    /// The glue dialog changes Item directly rather than the draft. Its result is awaited and
    /// ignored, then the dialog re-renders so the glue list shows the new state.
    /// </summary>
    async Task OpenGlue() {
        if (!CanChangeTask) {
            return;
        }
        var dlg = new DialogParameters<TaskGlueDialog> {
            { dialog => dialog.Item, Item },
            { dialog => dialog.ParentDocument, ParentDocument },
        };
        await (await DialogService
            .ShowAsync<TaskGlueDialog>(TaskDialogHeading.Title(Item.Description), dlg, TaskGlueDialog.Options()))
            .Result;
        StateHasChanged();
    }

    /// <summary>
    /// Same pattern as OpenGlue: the attachment dialog works on Item, and this dialog re-renders
    /// after it closes to refresh the file list.
    /// </summary>
    async Task OpenAttachments() {
        if (!CanChangeTask) {
            return;
        }
        var dlg = new DialogParameters<TaskAttachDialog> {
            { dialog => dialog.Item, Item },
        };
        await (await DialogService
            .ShowAsync<TaskAttachDialog>(TaskDialogHeading.Title(Item.Description), dlg, TaskAttachDialog.Options()))
            .Result;
        StateHasChanged();
    }

    /// <summary>
    /// When Item is a different object, the old workbench is released first, which discards its
    /// unsaved subtasks unless a save kept them, and a new one is opened for Item. The attachment
    /// load is started without awaiting. WatchItem is called every time but skips the same row.
    /// </summary>
    protected override void OnParametersSet() {
        if (!ReferenceEquals(_subFor, Item)) {
            ReleaseSub();
            Sub = Manager.OpenSubTasks(Item);
            _subFor = Item;
            // The view is attached before OnChanged is subscribed, and ReleaseSub undoes both.
            Sub?.AttachView(this);
            _hooked = Sub;
            if (Sub is not null)
                Sub.PropertyChanged += OnChanged;
        }
        if (!ReferenceEquals(_attachmentsLoadedFor, Item)) {
            _attachmentsLoadedFor = Item;
            _ = Manager.LoadAttachmentsAsync(Item);
        }
        WatchItem(Item);
    }

    /// <summary>
    /// Moves the single Completed watch from the previous row to this one; calling it again with
    /// the same row does nothing.
    /// </summary>
    void WatchItem(UTask.ITaskRow item) {
        if (ReferenceEquals(_itemHook, item)) {
            return;
        }
        if (_itemHook is not null) {
            _itemHook.PropertyChanged -= OnItemChanged;
        }
        _itemHook = item;
        item.PropertyChanged += OnItemChanged;
    }

    /// <summary>
    /// Re-renders only when Completed or all properties (null name) change. InvokeAsync marshals
    /// the render onto the component's dispatcher, because the event can be raised from elsewhere.
    /// </summary>
    void OnItemChanged(object? sender, PropertyChangedEventArgs e) {
        if (e.PropertyName is nameof(ITaskItem.Completed) or null) {
            _ = InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Any workbench change re-renders the dialog, refreshing the sub-task count, the grid and the
    /// unsaved hint.
    /// </summary>
    void OnChanged(object? sender, PropertyChangedEventArgs e) {
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// While creation is awaited, the flag disables both the add button and Save; finally clears it
    /// even if creation throws.
    /// </summary>
    async Task AddSub() {
        if (!CanChangeTask || Sub is null || _addingSubtask) {
            return;
        }
        _addingSubtask = true;
        try {
            await Sub.CreateTaskAsync();
        } finally {
            _addingSubtask = false;
        }
    }

    /// <summary>
    /// Which task is deleted is left to the workbench; the dialog passes no selection.
    /// </summary>
    void DeleteSub() {
        if (!CanChangeTask) {
            return;
        }
        Sub?.DeleteTask();
    }

    /// <summary>
    /// Adds a placeholder step to the draft; the grid reads Draft.Steps, so the step appears on the
    /// next render and is stored only on save.
    /// </summary>
    void AddStep() {
        if (!CanChangeTask) {
            return;
        }
        var step = new TaskStep { Description = "New Step" };
        Draft.Steps.Add(step);
    }

    /// <summary>
    /// Removes one step per click: with several selected, it removes whichever comes first in the
    /// set's enumeration.
    /// </summary>
    void DeleteStep() {
        if (!CanChangeTask) {
            return;
        }
        var target = _stepsSelected.FirstOrDefault();
        if (target is not null)
            Draft.Steps.Remove(target);
    }

    void OnStepsSelected(HashSet<TaskStep> selected) => _stepsSelected = selected;

    /// <summary>
    /// Steps with a null Completed value get no class; the row index is ignored.
    /// </summary>
    string StepClass(TaskStep step, int _) =>
        step.Completed.GetValueOrDefault() ? "tasks-completed" : string.Empty;

    /// <summary>
    /// Completed steps are locked even when the task itself can be changed.
    /// </summary>
    bool CanEditStep(TaskStep step) => CanChangeTask && !step.Completed.GetValueOrDefault();

    /// <summary>
    /// A null UserLinks is treated as empty. A blank query returns the first 25 users. Otherwise
    /// the query is trimmed and matched as a case-insensitive substring of DisplayName, skipping
    /// null users and names; for example " ann " matches "Joanna".
    /// </summary>
    Task<IEnumerable<UserLink>> SearchUsers(string value, CancellationToken _) {
        IEnumerable<UserLink> users = Manager.UserLinks ?? [];
        if (!string.IsNullOrWhiteSpace(value)) {
            var term = value.Trim();
            users = users.Where(user => user?.DisplayName?.Contains(term, StringComparison.OrdinalIgnoreCase) == true);
        }
        return Task.FromResult(users.Take(25));
    }

    /// <summary>
    /// Suggestions come from the bucket names of all tasks in the workbench and are capped at 25.
    /// </summary>
    Task<IEnumerable<string>> SearchBuckets(string value, CancellationToken _) =>
        Task.FromResult<IEnumerable<string>>(TaskBuckets.Suggest(BucketNames(), value, 25));

    /// <summary>
    /// Read from every task in Manager.Tasks on each call, duplicates included.
    /// </summary>
    IEnumerable<string> BucketNames() => Manager.Tasks.Select(task => task.Bucket);

    /// <summary>
    /// Unsubscribes the row first, then releases the workbench, which discards unsaved subtasks
    /// unless a save completed.
    /// </summary>
    public void Dispose() {
        if (_itemHook is not null) {
            _itemHook.PropertyChanged -= OnItemChanged;
        }
        ReleaseSub();
    }

    /// <summary>
    /// Unsubscribes before disposing so no change event reaches a released workbench. Sub and
    /// _subFor are cleared so the next OnParametersSet opens a fresh workbench.
    /// </summary>
    void ReleaseSub() {
        if (_hooked is not null) {
            _hooked.PropertyChanged -= OnChanged;
            _hooked = null;
        }
        if (Sub is null) {
            return;
        }
        if (!_kept) {
            Sub.DiscardPendingSubtasks();
        }
        Sub.DetachView(this);
        Sub.Dispose();
        Sub = null;
        _subFor = null;
    }

    /// <summary>
    /// The render tree is built by hand. Sequence numbers are fixed per call site so the renderer
    /// can diff, and each region is a separate fragment method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "tasks-editor-dialog");
        builder.AddComponentParameter(2, "ContentClass", "tasks-edit-body");
        // No default focus, because OnAfterRenderAsync puts focus and the caret in the description
        // itself.
        builder.AddComponentParameter(3, "DefaultFocus", DefaultFocus.None);
        builder.AddComponentParameter(4, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnDialogKeyUp));
        builder.AddComponentParameter(5, "TitleContent", (RenderFragment)BuildTitle);
        builder.AddComponentParameter(6, "DialogContent", (RenderFragment)BuildContent);
        builder.AddComponentParameter(7, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Creation date and creator come from Item rather than the draft, since they are not editable.
    /// </summary>
    void BuildTitle(RenderTreeBuilder b) {
        b.AddMarkupContent(0, "<div class=\"tasks-dlg-title\">Edit task</div>");
        b.OpenElement(1, "div");
        b.AddAttribute(2, "class", "tasks-dlg-meta");
        b.AddContent(3, "Created ");
        b.AddContent(4, TaskCreatedInfo.DateText(Item.DateCreated));
        b.AddContent(5, Item.CreatedBy is null ? string.Empty : " by " + TaskCreatedInfo.ByText(Item.CreatedBy));
        b.CloseElement();
    }

    /// <summary>
    /// Lays out the description, a who/when column and a status column, notes, glue and attachments
    /// columns, and the tabs. Most inputs are disabled when the task cannot be changed. The
    /// Completed checkbox is disabled only when the workbench is not editable, so a completed task
    /// can still be reopened.
    /// </summary>
    void BuildContent(RenderTreeBuilder b) {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "tasks-edit");

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "tasks-edit-desc");
        b.AddMarkupContent(4, "<label class=\"tasks-field-label\" for=\"tasks-edit-desc\">Description</label>");
        b.OpenComponent<MudTextField<string>>(5);
        b.AddComponentParameter(6, "Value", Draft.Description);
        // A null value is stored as empty text so DescriptionMissing treats it as missing.
        b.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Draft.Description = v ?? string.Empty; }));
        b.AddComponentParameter(8, "Lines", 3);
        b.AddComponentParameter(9, "MaxLines", 10);
        b.AddComponentParameter(10, "Sizing", InputSizing.Auto);
        b.AddComponentParameter(11, "Margin", Margin.Dense);
        b.AddComponentParameter(12, "Variant", Variant.Outlined);
        b.AddComponentParameter(13, "Immediate", true);
        b.AddComponentParameter(14, "InputId", "tasks-edit-desc");
        b.AddComponentParameter(15, "Placeholder", "What needs to happen? Enter adds a new line.");
        // With Immediate on, the error appears and clears as the user types.
        b.AddComponentParameter(16, "Error", DescriptionMissing);
        b.AddComponentParameter(17, "ErrorText", "Describe the task before saving.");
        b.AddComponentParameter(18, "Disabled", !CanChangeTask);
        b.AddComponentParameter(19, "Class", "tasks-desc-edit tasks-desc-box");
        b.AddComponentReferenceCapture(20, r => _description = (MudTextField<string>)r);
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(21, "div");
        b.AddAttribute(22, "class", "tasks-edit-cols");

        b.OpenElement(23, "section");
        b.AddAttribute(24, "class", "tasks-group");
        b.AddMarkupContent(25, "<h3 class=\"tasks-group-title\">Who and when</h3>");
        b.OpenElement(26, "div");
        b.AddAttribute(27, "class", "tasks-form");
        b.AddMarkupContent(28, "<label class=\"tasks-field-label\">Assigned To</label>");
        b.OpenComponent<MudAutocomplete<UserLink>>(29);
        // With CoerceValue off, typed text that matches no user does not become the value.
        b.AddComponentParameter(30, "Value", Draft.AssignedTo);
        b.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<UserLink>(this, v => { Draft.AssignedTo = v; }));
        b.AddComponentParameter(32, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<UserLink>>>)SearchUsers);
        b.AddComponentParameter(33, "ToStringFunc", (Func<UserLink, string>)(u => u?.DisplayName ?? string.Empty));
        b.AddComponentParameter(34, "Dense", true);
        b.AddComponentParameter(35, "Margin", Margin.Dense);
        b.AddComponentParameter(36, "Variant", Variant.Text);
        b.AddComponentParameter(37, "Underline", true);
        b.AddComponentParameter(38, "Immediate", true);
        b.AddComponentParameter(39, "CoerceValue", false);
        b.AddComponentParameter(40, "Disabled", !CanChangeTask);
        b.AddComponentParameter(41, "Placeholder", "Unassigned");
        b.AddComponentParameter(42, "MaxItems", 25);
        b.CloseComponent();
        b.AddMarkupContent(43, "<label class=\"tasks-field-label\">Due</label>");
        b.OpenElement(44, "div");
        b.OpenElement(45, "div");
        b.AddAttribute(46, "class", "tasks-due tasks-due-edit");
        b.OpenComponent<SylanexDateTimeCell>(47);
        b.AddComponentParameter(48, "Value", Draft.DateDue);
        // The date the editor starts from when no due date is set.
        b.AddComponentParameter(49, "DefaultDate", DateTime.Today);
        b.AddComponentParameter(50, "DueCommitted", EventCallback.Factory.Create<UDue.DueCommit>(this, SetDueFromEditor));
        // Ignores its argument and always reads the draft's time flag.
        b.AddComponentParameter(51, "TimeIsSet", (Func<DateTime?, bool>)(_ => Draft.DueTimeSet));
        b.AddComponentParameter(52, "ClockZone", ShownZone);
        b.AddComponentParameter(53, "OptionalTime", true);
        b.AddComponentParameter(54, "SingleTab", true);
        b.AddComponentParameter(55, "Label", "Due date");
        b.AddComponentParameter(56, "ReadOnly", !CanChangeTask);
        b.AddComponentReferenceCapture(57, r => _dueEditor = (SylanexDateTimeCell)r);
        b.CloseComponent();
        b.CloseElement();
        // The note sits under the due editor and gets the warning class when DueNote reports Warn.
        if (DueNote is { } note) {
            b.OpenElement(58, "div");
            b.AddAttribute(59, "class", "tasks-due-helper " + (note.Warn ? "tasks-note tasks-note-warn" : "tasks-note"));
            b.AddContent(60, note.Text);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(61, "<label class=\"tasks-field-label\">Bucket</label>");
        b.OpenComponent<MudAutocomplete<string>>(62);
        b.AddComponentParameter(63, "Value", Draft.Bucket);
        // Blank input clears the bucket; other input is trimmed and passed through
        // TaskBuckets.MatchCase with the existing bucket names.
        b.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, v => {
            Draft.Bucket = TaskBuckets.MatchCase(string.IsNullOrWhiteSpace(v) ? null : v.Trim(), BucketNames());
        }));
        b.AddComponentParameter(65, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<string>>>)SearchBuckets);
        b.AddComponentParameter(66, "Dense", true);
        b.AddComponentParameter(67, "Margin", Margin.Dense);
        b.AddComponentParameter(68, "Variant", Variant.Text);
        b.AddComponentParameter(69, "Underline", true);
        b.AddComponentParameter(70, "Immediate", true);
        // Unlike Assigned To, free text here becomes the value, so new bucket names can be typed.
        b.AddComponentParameter(71, "CoerceValue", true);
        b.AddComponentParameter(72, "CoerceText", false);
        b.AddComponentParameter(73, "Disabled", !CanChangeTask);
        b.AddComponentParameter(74, "Placeholder", "No bucket");
        b.AddComponentParameter(75, "MaxItems", 25);
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(76, "section");
        b.AddAttribute(77, "class", "tasks-group");
        b.AddMarkupContent(78, "<h3 class=\"tasks-group-title\">Status</h3>");
        b.OpenElement(79, "div");
        b.AddAttribute(80, "class", "tasks-form");
        b.AddMarkupContent(81, "<label class=\"tasks-field-label\">Completed</label>");
        b.OpenElement(82, "div");
        b.AddAttribute(83, "class", "tasks-check-line");
        b.OpenComponent<MudCheckBox<bool>>(84);
        b.AddComponentParameter(85, "Value", Draft.Completed);
        // Goes through SetCompleted, which may ask whether to complete open child tasks as well.
        b.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<bool>(this, SetCompleted));
        b.AddComponentParameter(87, "Dense", true);
        b.AddComponentParameter(88, "Disabled", !Manager.IsEditable);
        b.AddComponentParameter(89, "Class", "tasks-completed-toggle");
        b.CloseComponent();
        // Shows who completed the task and when, taken from the draft, so it appears as soon as
        // the box is checked.
        if (Draft.Completed) {
            b.OpenElement(90, "span");
            b.AddAttribute(91, "class", "tasks-note");
            b.AddContent(92, CompletedText);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(93, "<label class=\"tasks-field-label\">Priority</label>");
        b.OpenComponent<TaskPriorityCell>(94);
        b.AddComponentParameter(95, "Value", Draft.Importance);
        b.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<double>(this, v => { Draft.Importance = v; }));
        b.AddComponentParameter(97, "ReadOnly", !CanChangeTask);
        b.CloseComponent();
        b.AddMarkupContent(98, "<label class=\"tasks-field-label\">Private</label>");
        b.OpenElement(99, "div");
        b.AddAttribute(100, "class", "tasks-check-line");
        b.OpenComponent<MudCheckBox<bool>>(101);
        b.AddComponentParameter(102, "Value", Draft.Private);
        b.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => { Draft.Private = v; }));
        b.AddComponentParameter(104, "Dense", true);
        b.AddComponentParameter(105, "Disabled", !CanChangeTask);
        b.CloseComponent();
        b.OpenElement(106, "span");
        b.AddAttribute(107, "class", "tasks-note");
        b.AddContent(108, Draft.Private ? "Only you can see this task" : "Visible to everyone");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(109, "div");
        b.AddAttribute(110, "class", "tasks-edit-desc tasks-edit-notes");
        b.AddMarkupContent(111, "<label class=\"tasks-field-label\" for=\"tasks-edit-notes\">Notes</label>");
        b.OpenComponent<MudTextField<string>>(112);
        b.AddComponentParameter(113, "Value", Draft.Notes);
        // Unlike the description, a null notes value is stored as is.
        b.AddComponentParameter(114, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Draft.Notes = v; }));
        b.AddComponentParameter(115, "Lines", 3);
        b.AddComponentParameter(116, "MaxLines", 12);
        b.AddComponentParameter(117, "Sizing", InputSizing.Auto);
        b.AddComponentParameter(118, "Margin", Margin.Dense);
        b.AddComponentParameter(119, "Variant", Variant.Outlined);
        b.AddComponentParameter(120, "Immediate", true);
        b.AddComponentParameter(121, "InputId", "tasks-edit-notes");
        b.AddComponentParameter(122, "Placeholder", "How is the task going? Optional. Enter adds a new line.");
        b.AddComponentParameter(123, "Disabled", !CanChangeTask);
        b.AddComponentParameter(124, "Class", "tasks-desc-edit tasks-desc-box tasks-notes-box");
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(125, "div");
        b.AddAttribute(126, "class", "tasks-edit-cols");

        b.OpenElement(127, "section");
        b.AddAttribute(128, "class", "tasks-group");
        b.OpenElement(129, "div");
        b.AddAttribute(130, "class", "tasks-group-head");
        b.AddMarkupContent(131, "<h3 class=\"tasks-group-title\">Glued to</h3>");
        b.OpenComponent<MudButton>(132);
        b.AddComponentParameter(133, "Variant", Variant.Text);
        b.AddComponentParameter(134, "Size", Size.Small);
        b.AddComponentParameter(135, "Class", "tasks-link-btn");
        b.AddComponentParameter(136, "Disabled", !CanChangeTask);
        b.AddComponentParameter(137, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenGlue));
        b.AddComponentParameter(138, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, GlueLines.Count == 0 ? "Glue to a job or bid…" : "Change…")));
        b.CloseComponent();
        b.CloseElement();
        if (GlueLines.Count == 0) {
            b.AddMarkupContent(139, "<div class=\"tasks-empty\">Not glued to anything yet.</div>");
        } else {
            b.OpenElement(140, "ul");
            b.AddAttribute(141, "class", "tasks-plain-list");
            foreach (var (number, detail) in GlueLines) {
                b.OpenElement(142, "li");
                b.OpenElement(143, "span");
                b.AddAttribute(144, "class", "tasks-glue-num");
                b.AddContent(145, number);
                b.CloseElement();
                if (detail.Length > 0) {
                    b.OpenElement(146, "span");
                    b.AddAttribute(147, "class", "tasks-note");
                    b.AddMarkupContent(148, " · ");
                    b.AddContent(149, detail);
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(150, "section");
        b.AddAttribute(151, "class", "tasks-group");
        b.OpenElement(152, "div");
        b.AddAttribute(153, "class", "tasks-group-head");
        b.OpenElement(154, "h3");
        b.AddAttribute(155, "class", "tasks-group-title");
        b.AddContent(156, "Attachments");
        // A count suffix is added only when files exist, for example "Attachments (3)".
        b.AddContent(157, Files.Count > 0 ? $" ({Files.Count})" : "");
        b.CloseElement();
        b.OpenComponent<MudButton>(158);
        b.AddComponentParameter(159, "Variant", Variant.Text);
        b.AddComponentParameter(160, "Size", Size.Small);
        b.AddComponentParameter(161, "Class", "tasks-link-btn");
        b.AddComponentParameter(162, "Disabled", !CanChangeTask);
        b.AddComponentParameter(163, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAttachments));
        b.AddComponentParameter(164, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, Files.Count == 0 ? "Add files…" : "Manage…")));
        b.CloseComponent();
        b.CloseElement();
        if (Files.Count == 0) {
            b.AddMarkupContent(165, "<div class=\"tasks-empty\">No files attached.</div>");
        } else {
            b.OpenElement(166, "ul");
            b.AddAttribute(167, "class", "tasks-plain-list");
            // At most four file labels are listed and the rest are summarised; 7 files show four
            // names and "and 3 more".
            foreach (var file in Files.Take(4)) {
                b.OpenElement(168, "li");
                b.AddContent(169, TaskAttachDialog.Label(file));
                b.CloseElement();
            }
            if (Files.Count > 4) {
                b.OpenElement(170, "li");
                b.AddAttribute(171, "class", "tasks-note");
                b.AddContent(172, "and ");
                b.AddContent(173, Files.Count - 4);
                b.AddContent(174, " more");
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(175, "div");
        b.AddAttribute(176, "class", "tasks-detail");
        b.OpenComponent<MudTabs>(177);
        b.AddComponentParameter(178, "Elevation", 0);
        b.AddComponentParameter(179, "Rounded", false);
        b.AddComponentParameter(180, "ApplyEffectsToContainer", true);
        b.AddComponentParameter(181, "TabPanelsClass", "pa-0");
        b.AddComponentParameter(182, "Class", "tasks-detail-tabs");
        b.AddComponentParameter(183, "ChildContent", (RenderFragment)BuildTabs);
        b.CloseComponent();
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// The sub-task badge shows the count, and the steps badge shows done/total, for example "2/5".
    /// A null badge value hides the badge when the count is zero.
    /// </summary>
    void BuildTabs(RenderTreeBuilder b) {
        b.OpenComponent<MudTabPanel>(0);
        b.AddComponentParameter(1, "Text", "Sub Tasks");
        b.AddComponentParameter(2, "BadgeData", SubCount > 0 ? (object)SubCount : null);
        b.AddComponentParameter(3, "BadgeColor", Color.Dark);
        b.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildSubTasksTab);
        b.CloseComponent();
        b.OpenComponent<MudTabPanel>(5);
        b.AddComponentParameter(6, "Text", "Steps");
        b.AddComponentParameter(7, "BadgeData", StepCount > 0 ? $"{DoneSteps}/{StepCount}" : null);
        b.AddComponentParameter(8, "BadgeColor", Color.Dark);
        b.AddComponentParameter(9, "ChildContent", (RenderFragment)BuildStepsTab);
        b.CloseComponent();
    }

    /// <summary>
    /// The add button is always shown. The order picker, delete button and grid appear only when
    /// the workbench has sub-tasks. The grid's own column menu is hidden because the picker above
    /// it supplies Order.
    /// </summary>
    void BuildSubTasksTab(RenderTreeBuilder b) {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "tasks-subbar");
        b.OpenElement(2, "button");
        b.AddAttribute(3, "type", "button");
        b.AddAttribute(4, "class", "tasks-sub-btn");
        b.AddAttribute(5, "title", "New Task");
        // Also disabled while a previous add is still being created.
        b.AddAttribute(6, "disabled", !CanChangeTask || _addingSubtask);
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSub));
        b.AddMarkupContent(8, PlusIcon);
        b.AddMarkupContent(9, "<span>Add sub-task</span>");
        b.CloseElement();
        if (SubCount > 0 && Sub != null) {
            b.OpenComponent<TaskColumnOrderPicker>(10);
            b.AddComponentParameter(11, "UserKey", Sub.ColumnOrderUserKey);
            b.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<UTask.TaskColumnOrderMode>(this, mode => { _subColumnOrder = mode; }));
            b.CloseComponent();
            b.OpenElement(13, "button");
            b.AddAttribute(14, "type", "button");
            b.AddAttribute(15, "class", "tasks-sub-btn");
            b.AddAttribute(16, "title", "Delete Selected Task");
            b.AddAttribute(17, "disabled", !CanChangeTask);
            b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSub));
            b.AddMarkupContent(19, DeleteIcon);
            b.AddMarkupContent(20, "<span>Delete selected</span>");
            b.CloseElement();
        }
        b.CloseElement();
        if (Sub != null && SubCount > 0) {
            b.OpenComponent<TaskRowsGrid>(21);
            b.AddComponentParameter(22, "VM", Sub);
            b.AddComponentParameter(23, "Fill", false);
            b.AddComponentParameter(24, "ParentDocument", ParentDocument);
            b.AddComponentParameter(25, "Order", _subColumnOrder);
            b.AddComponentParameter(26, "ShowColumnOrderMenu", false);
            b.CloseComponent();
            return;
        }
        b.AddMarkupContent(27, "<div class=\"tasks-empty\">No sub-tasks. Add one to split this work between people.</div>");
    }

    /// <summary>
    /// The grid's items are the draft's steps, and the selection is two-way through _stepsSelected
    /// for DeleteStep. The empty message replaces the grid when there are no steps.
    /// </summary>
    void BuildStepsTab(RenderTreeBuilder b) {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "tasks-subbar");
        b.OpenElement(2, "button");
        b.AddAttribute(3, "type", "button");
        b.AddAttribute(4, "class", "tasks-sub-btn");
        b.AddAttribute(5, "title", "New Step");
        b.AddAttribute(6, "disabled", !CanChangeTask);
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddStep));
        b.AddMarkupContent(8, PlusIcon);
        b.AddMarkupContent(9, "<span>Add step</span>");
        b.CloseElement();
        if (StepCount > 0) {
            b.OpenElement(10, "button");
            b.AddAttribute(11, "type", "button");
            b.AddAttribute(12, "class", "tasks-sub-btn");
            b.AddAttribute(13, "title", "Delete Step");
            b.AddAttribute(14, "disabled", !CanChangeTask);
            b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteStep));
            b.AddMarkupContent(16, DeleteIcon);
            b.AddMarkupContent(17, "<span>Delete selected</span>");
            b.CloseElement();
        }
        b.CloseElement();
        if (StepCount == 0) {
            b.AddMarkupContent(18, "<div class=\"tasks-empty\">No steps. Add steps to turn this task into a checklist.</div>");
            return;
        }
        b.OpenComponent<SylanexDataGrid<TaskStep>>(19);
        b.AddComponentParameter(20, "Items", Steps);
        b.AddComponentParameter(21, "Filterable", false);
        b.AddComponentParameter(22, "SelectedItems", _stepsSelected);
        b.AddComponentParameter(23, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<TaskStep>>(this, OnStepsSelected));
        b.AddComponentParameter(24, "RowClassFunc", (Func<TaskStep, int, string>)StepClass);
        b.AddComponentParameter(25, "CanEdit", CanChangeTask);
        b.AddComponentParameter(26, "Virtualize", false);
        b.AddComponentParameter(27, "Height", "auto");
        b.AddComponentParameter(28, "Class", "tasks-grid");
        b.AddComponentParameter(29, "Columns", (RenderFragment)BuildStepColumns);
        b.CloseComponent();
    }

    /// <summary>
    /// Both columns write straight to the TaskStep objects in the draft, so edits count as draft
    /// changes and are stored only on save. Description editing is off for completed steps through
    /// CanEditStep.
    /// </summary>
    void BuildStepColumns(RenderTreeBuilder b) {
        b.OpenComponent<TemplateColumn<TaskStep>>(0);
        b.AddComponentParameter(1, "Title", "Description");
        b.AddComponentParameter(2, "Editable", false);
        b.AddComponentParameter(3, "CellClass", "tasks-col-desc");
        b.AddComponentParameter(4, "CellTemplate", (RenderFragment<CellContext<TaskStep>>)(context => cell => {
            cell.OpenComponent<SylanexGridCell<TaskStep>>(0);
            cell.AddComponentParameter(1, "Item", context.Item);
            cell.AddComponentParameter(2, "Field", "Description");
            cell.AddComponentParameter(3, "CanEdit", CanEditStep(context.Item));
            cell.AddComponentParameter(4, "ChildContent", (RenderFragment)(view => {
                view.OpenElement(0, "span");
                view.AddAttribute(1, "class", "tasks-desc");
                view.AddContent(2, context.Item.Description);
                view.CloseElement();
            }));
            cell.AddComponentParameter(5, "Editor", (RenderFragment)(edit => {
                edit.OpenComponent<SylanexTextCell>(0);
                edit.AddComponentParameter(1, "Value", context.Item.Description);
                edit.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { context.Item.Description = v ?? string.Empty; }));
                edit.AddComponentParameter(3, "Label", "Step");
                edit.AddComponentParameter(4, "Class", "tasks-desc-edit");
                edit.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<TemplateColumn<TaskStep>>(5);
        b.AddComponentParameter(6, "Title", "Complete");
        b.AddComponentParameter(7, "Sortable", false);
        b.AddComponentParameter(8, "Editable", false);
        b.AddComponentParameter(9, "CellTemplate", (RenderFragment<CellContext<TaskStep>>)(context => cell => {
            cell.OpenElement(0, "span");
            // Stops propagation so clicking the checkbox does not also reach the grid row.
            cell.AddEventStopPropagationAttribute(1, "onclick", true);
            cell.OpenComponent<SylanexCheckCell>(2);
            cell.AddComponentParameter(3, "Value", context.Item.Completed.GetValueOrDefault());
            cell.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => { context.Item.Completed = v; }));
            cell.AddComponentParameter(5, "Label", "Complete");
            cell.CloseComponent();
            cell.CloseElement();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// A save error replaces the unsaved hint and is announced as an alert; the hint itself uses a
    /// polite live region. Save is disabled under the same conditions SaveAndClose checks, and also
    /// while a save is running.
    /// </summary>
    void BuildActions(RenderTreeBuilder b) {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "tasks-dlg-actions");
        if (_saveError is { } error) {
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "tasks-note tasks-note-warn");
            b.AddAttribute(4, "role", "alert");
            b.AddContent(5, error);
            b.CloseElement();
        } else {
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", "tasks-note");
            b.AddAttribute(8, "aria-live", "polite");
            b.AddContent(9, UnsavedChanges ? "Unsaved changes" : "");
            b.CloseElement();
        }
        b.OpenComponent<MudButton>(10);
        b.AddComponentParameter(11, "Variant", Variant.Text);
        b.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        b.AddComponentParameter(13, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
        b.CloseComponent();
        b.OpenComponent<MudButton>(14);
        b.AddComponentParameter(15, "Variant", Variant.Filled);
        b.AddComponentParameter(16, "Class", "tasks-primary");
        b.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAndClose));
        b.AddComponentParameter(18, "Disabled", !CanSave || DescriptionMissing || _saving || _addingSubtask);
        b.AddComponentParameter(19, "ChildContent", (RenderFragment)(text => text.AddContent(0, _saving ? "Saving…" : "Save")));
        b.CloseComponent();
        b.CloseElement();
    }
}
