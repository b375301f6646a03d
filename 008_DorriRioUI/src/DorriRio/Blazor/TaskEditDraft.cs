/*
 * Edits one task row through a detached copy and writes only the changed values back to the row.
 * Capture copies the row's fields and steps into the draft and keeps the open-time values for
 * comparison. IsDirty and Apply both compare the edited values with those open-time values.
 * ApplyAndSave takes a RowSnapshot of the live row, applies the draft and calls the caller's save
 * delegate. If the save returns false or throws, it restores the row from the snapshot and resets
 * the tracked change state when the row had no changes before.
 */
using Cards.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;

namespace DorriRio.Blazor;


/// <summary>
/// Holds edits to one task item until the user confirms rather than writing through to the document.
/// </summary>
/// <remarks>
/// The draft snapshots the item on open, keeps its own mutable copy of the values, and only copies them
/// back onto the item when Save applies it.
/// Capture builds that copy and records the item's original steps; ApplyAndSave writes it back and
/// saves, and reverts when the save fails after writing. Unsaved work is detected by comparing
/// IsDirty (the draft against the open-time snapshot).
/// Steps are an ordered collection of description and completed flag. Applying copies them back,
/// updating original steps in place, adding or removing steps as the list requires and putting
/// them in the list's order.
/// </remarks>
internal sealed class TaskEditDraft
{
    /// <summary>
    /// Builds a draft seeded with the item's current values. The tracked item is left untouched.
    /// </summary>
    public static TaskEditDraft Capture(Dorririo.UI.Tasks.ITaskRow item)
    {
        // The constructor fills both the editable properties and the readonly open-time fields, so
        // both start out equal.
        var draft = new TaskEditDraft(item);
        // A null step collection is treated as empty, so the draft starts with no steps.
        foreach (var step in item.Steps ?? [])
        {
            // Only the displayed values are copied.
            var copy = new TaskStep
            {
                Description = step.Description ?? string.Empty,
                Completed = step.Completed ?? false,
            };
            draft.Steps.Add(copy);
            // Maps each editor copy to the row's own step, so ApplySteps can write an edit back to
            // the same object instead of adding a duplicate.
            draft._sources[copy] = step;
            var snapshot = new StepSnapshot(copy.Description ?? string.Empty, copy.Completed ?? false);
            // The positional list drives StepsChanged. The keyed dictionary below drives
            // WriteStep, which must still find a step's open-time values after the user reorders
            // the list.
            draft._originalSteps.Add(snapshot);
            draft._capturedSteps[copy] = snapshot;
        }
        return draft;
    }

    /// <summary>
    /// Open-time values of one step, with null description read as empty and null completed flag
    /// read as false.
    /// </summary>
    private readonly record struct StepSnapshot(string Description, bool Completed);

    /// <summary>
    /// State of the live row taken just before Apply, used only to undo the write when the save
    /// does not succeed.
    /// </summary>
    private sealed class RowSnapshot
    {
        /// <summary>
        /// Holds the step object and the values it had, so Restore can reset the same instances and
        /// put them back in order.
        /// </summary>
        public readonly record struct StepBackup(TaskStep Step, string Description, bool Completed);

        public UserLink AssignedTo { get; init; }
        public DateTime? DateDue { get; init; }
        public bool DueTimeSet { get; init; }
        public bool? DueTimeSetState { get; init; }
        public DateTime? DueTimeSetFor { get; init; }
        public string Bucket { get; init; }
        public string Notes { get; init; }
        public string Description { get; init; }
        public double Importance { get; init; }
        public bool Private { get; init; }
        public bool Completed { get; init; }
        public DateTime? CompletedOn { get; init; }
        public UserLink CompletedBy { get; init; }
        /// <summary>
        /// Holds the collection reference itself, not a copy, so Restore can detect that the
        /// document's collection was replaced.
        /// </summary>
        public ObservableDocumentCollection<TaskStep> Steps { get; init; }
        public List<StepBackup> StepBackups { get; init; } = [];

        public static RowSnapshot Capture(Dorririo.UI.Tasks.ITaskRow item)
        {
            // For a tracked document the values come from the underlying document, including the
            // two due-time fields the row interface does not expose. Other rows record null for
            // those two fields.
            if (item is DocumentVM<TaskItem> tracked)
            {
                return From(
                    tracked.doc.AssignedTo,
                    tracked.doc.DateDue,
                    tracked.doc.DueTimeSet,
                    tracked.doc.DueTimeSetState,
                    tracked.doc.DueTimeSetFor,
                    tracked.doc.Bucket,
                    tracked.doc.Notes,
                    tracked.doc.Description,
                    tracked.doc.Importance,
                    tracked.doc.Private,
                    tracked.doc.Completed,
                    tracked.doc.CompletedOn,
                    tracked.doc.CompletedBy,
                    tracked.doc.Steps);
            }
            return From(
                item.AssignedTo,
                item.DateDue,
                item.DueTimeSet,
                null,
                null,
                item.Bucket,
                item.Notes,
                item.Description,
                item.Importance,
                item.Private,
                item.Completed,
                item.CompletedOn,
                item.CompletedBy,
                item.Steps);
        }

        private static RowSnapshot From(UserLink assignedTo, DateTime? dateDue, bool dueTimeSet,
            bool? dueTimeSetState, DateTime? dueTimeSetFor, string bucket, string notes, string description,
            double importance, bool isPrivate, bool completed, DateTime? completedOn, UserLink completedBy,
            ObservableDocumentCollection<TaskStep> steps) =>
            new()
            {
                AssignedTo = assignedTo,
                DateDue = dateDue,
                DueTimeSet = dueTimeSet,
                DueTimeSetState = dueTimeSetState,
                DueTimeSetFor = dueTimeSetFor,
                Bucket = bucket,
                Notes = notes,
                Description = description,
                Importance = importance,
                Private = isPrivate,
                Completed = completed,
                CompletedOn = completedOn,
                CompletedBy = completedBy,
                Steps = steps,
                StepBackups = (steps ?? []).Select(step => new StepBackup(step, step.Description, step.Completed ?? false)).ToList(),
            };

        public void Restore(Dorririo.UI.Tasks.ITaskRow item)
        {
            if (item is DocumentVM<TaskItem> tracked)
            {
                // For a tracked row every field is written to the document directly. DueTimeSet is
                // not written here; the due-time state goes through DueTimeSetState and
                // DueTimeSetFor.
                var doc = tracked.doc;
                doc.AssignedTo = AssignedTo;
                doc.DateDue = DateDue;
                doc.DueTimeSetState = DueTimeSetState;
                doc.DueTimeSetFor = DueTimeSetFor;
                doc.Bucket = Bucket;
                doc.Notes = Notes;
                doc.Description = Description;
                doc.Importance = Importance;
                doc.Private = Private;
                doc.Completed = Completed;
                doc.CompletedOn = CompletedOn;
                doc.CompletedBy = CompletedBy;
                // Puts the original collection object back only when the document now holds a
                // different one, so an unchanged collection is not reassigned.
                if (!ReferenceEquals(doc.Steps, Steps))
                {
                    doc.Steps = Steps;
                }
                RestoreMembers(doc.Steps);
                return;
            }
            item.AssignedTo = AssignedTo;
            item.DateDue = DateDue;
            item.DueTimeSet = DueTimeSet;
            item.Bucket = Bucket;
            item.Notes = Notes;
            // A null description in the snapshot is written back to the row as an empty string.
            item.Description = Description ?? string.Empty;
            item.Importance = Importance;
            item.Private = Private;
            item.Completed = Completed;
            item.CompletedOn = CompletedOn;
            item.CompletedBy = CompletedBy;
            RestoreMembers(item.Steps);
        }

        private void RestoreMembers(ObservableDocumentCollection<TaskStep> steps)
        {
            // Nothing to restore when the row has no step collection.
            if (steps is null)
            {
                return;
            }

            var wanted = new HashSet<TaskStep>(StepBackups.Select(step => step.Step));
            // Removes steps added by Apply. The list is copied first, because removing while
            // enumerating the live collection would break the enumeration.
            foreach (var step in steps.Where(step => !wanted.Contains(step)).ToList())
            {
                steps.Remove(step);
            }

            for (var index = 0; index < StepBackups.Count; index++)
            {
                var snapshot = StepBackups[index];
                snapshot.Step.Description = snapshot.Description;
                snapshot.Step.Completed = snapshot.Completed;
                // A step that Apply removed has index -1 and is only inserted. A misplaced step is
                // removed and then inserted at its old position.
                var currentIndex = steps.IndexOf(snapshot.Step);
                if (currentIndex != index)
                {
                    if (currentIndex >= 0)
                    {
                        steps.RemoveAt(currentIndex);
                    }
                    steps.Insert(index, snapshot.Step);
                }
            }
        }
    }

    public List<TaskStep> Steps { get; } = [];

    public UserLink AssignedTo { get; set; }
    public DateTime? DateDue { get; set; }
    public bool DueTimeSet { get; set; }
    public string Bucket { get; set; }
    public string Notes { get; set; }
    public string Description { get; set; }
    public double Importance { get; set; }
    public bool Private { get; set; }
    public bool Completed { get; set; }
    /// <summary>
    /// Set only through MarkReopen and ClearReopen. AllowsSave reads it to allow saving a row that
    /// is already completed.
    /// </summary>
    public bool ReopensCompleted { get; private set; }

    public void MarkReopen() => ReopensCompleted = true;
    public void ClearReopen() => ReopensCompleted = false;

    /// <summary>
    /// Checks the live row, not the draft. A row stored as completed can only be saved after
    /// MarkReopen, whatever the draft's own Completed value is.
    /// </summary>
    public bool AllowsSave(Dorririo.UI.Tasks.ITaskRow item) =>
        !item.Completed || ReopensCompleted;

    public DateTime? CompletedOn { get; set; }
    public UserLink CompletedBy { get; set; }


    private readonly UserLink _assignedTo;
    private readonly DateTime? _dateDue;
    private readonly bool _dueTimeSet;
    private readonly string _bucket;
    private readonly string _notes;
    private readonly string _description;
    private readonly double _importance;
    private readonly bool _private;
    private readonly bool _completed;
    private readonly List<StepSnapshot> _originalSteps = [];
    private readonly Dictionary<TaskStep, StepSnapshot> _capturedSteps = [];
    private readonly Dictionary<TaskStep, TaskStep> _sources = [];

    private TaskEditDraft(Dorririo.UI.Tasks.ITaskRow item)
    {
        AssignedTo = _assignedTo = item.AssignedTo;
        DateDue = _dateDue = item.DateDue;
        DueTimeSet = _dueTimeSet = item.DueTimeSet;
        Bucket = _bucket = item.Bucket;
        Notes = _notes = item.Notes;
        Description = _description = item.Description ?? string.Empty;
        Importance = _importance = item.Importance;
        Private = _private = item.Private;
        // CompletedOn and CompletedBy get no open-time copy, so they play no part in IsDirty or in
        // Apply's change checks.
        Completed = _completed = item.Completed;
        CompletedOn = item.CompletedOn;
        CompletedBy = item.CompletedBy;
    }

    public void SetCompleted(bool value, UserLink completedBy)
    {
        // Setting the current value again returns early, so an existing completion time and user
        // are kept.
        if (Completed == value)
        {
            return;
        }

        Completed = value;

        if (value)
        {
            // Uses local time. Unchecking clears both completion values.
            CompletedOn = DateTime.Now;
            CompletedBy = completedBy;
        }
        else
        {
            CompletedOn = null;
            CompletedBy = null;
        }
    }

    /// <summary>
    /// Compares with the open-time values using the same normalization as Apply. So a bucket edited
    /// from "Home" to " Home " is not dirty, and neither is a whitespace-only note when the note
    /// was null.
    /// </summary>
    public bool IsDirty =>
        AssignedTo != _assignedTo
        || DateDue != _dateDue
        || DueTimeSet != _dueTimeSet
        || Normalize(Bucket) != Normalize(_bucket)
        || NormalizeNotes(Notes) != NormalizeNotes(_notes)
        || (Description ?? string.Empty) != (_description ?? string.Empty)
        || Importance != _importance
        || Private != _private
        || Completed != _completed
        || StepsChanged();

    public void Apply(Dorririo.UI.Tasks.ITaskRow item)
    {
        // Each field is written only when it differs from its open-time value, so a row edited
        // elsewhere keeps those edits for fields the user did not touch.
        if (AssignedTo != _assignedTo)
        {
            item.AssignedTo = AssignedTo;
        }

        if (DateDue != _dateDue || DueTimeSet != _dueTimeSet)
        {
            // Takes each due-date part from the draft only when it changed. For example, a due
            // time moved from 09:00 to 17:00 with DueTimeSet unchanged still sends the draft's
            // DueTimeSet, because TimeOfDayChanged is true. A date changed with the same time
            // sends the row's current DueTimeSet.
            var dueDate = (DateDue != _dateDue) ? DateDue : item.DateDue;
            var dueTimeSet = (DueTimeSet != _dueTimeSet || TimeOfDayChanged(_dateDue, DateDue)) ? DueTimeSet : item.DueTimeSet;
            Dorririo.UI.Tasks.TaskDueTime.Apply(item, dueDate, dueTimeSet);
        }

        if (Normalize(Bucket) != Normalize(_bucket))
        {
            // Stores the trimmed bucket, or null when it is blank.
            item.Bucket = Normalize(Bucket);
        }

        if (NormalizeNotes(Notes) != NormalizeNotes(_notes))
        {
            item.Notes = NormalizeNotes(Notes);
        }

        if ((Description ?? string.Empty) != (_description ?? string.Empty))
        {
            item.Description = Description ?? string.Empty;
        }

        if (Importance != _importance)
        {
            item.Importance = Importance;
        }

        if (Private != _private)
        {
            item.Private = Private;
        }

        if (Completed != _completed)
        {
            // The per-step flags already say which steps the user wants done, so no second subtask
            // prompt is offered. SuppressOffers covers the whole of this block, both states.
            using (Dorririo.UI.Tasks.TaskSubtaskCompletion.SuppressOffers())
            {
                item.Completed = Completed;
                // Completion time and user are passed on only when completing, and only when not
                // null, so the row keeps any values it already holds otherwise.
                if (Completed && CompletedOn is not null)
                {
                    item.CompletedOn = CompletedOn;
                }

                if (Completed && CompletedBy is not null)
                {
                    item.CompletedBy = CompletedBy;
                }
            }
        }

        // Steps are applied last, after the completion change above.
        ApplySteps(item);
    }

    public async Task<bool> ApplyAndSave(Dorririo.UI.Tasks.ITaskRow item, Func<Task<bool>> save)
    {
        // Returns false before touching the row, so a blocked save changes nothing.
        if (!AllowsSave(item))
        {
            return false;
        }

        var tracked = item as DocumentVM<TaskItem>;
        // Records whether the tracked document already had unsaved changes, so Revert knows if it
        // may clear the change state.
        var wasDirty = tracked?.HasChanges() ?? false;
        // Must be taken before Apply, because Apply changes the live row.
        var snapshot = RowSnapshot.Capture(item);

        try
        {
            Apply(item);
            if (await save())
            {
                return true;
            }
        }
        catch
        {
            Revert(item, snapshot, tracked, wasDirty);
            // The row is restored before the exception is rethrown to the caller.
            throw;
        }

        // Reached only when save returned false.
        Revert(item, snapshot, tracked, wasDirty);
        return false;
    }

    private static void Revert(Dorririo.UI.Tasks.ITaskRow item, RowSnapshot snapshot,
        DocumentVM<TaskItem> tracked, bool wasDirty)
    {
        snapshot.Restore(item);
        // AcceptChanges runs only when the document had no changes before Apply. If it did, the
        // restore leaves those earlier changes pending.
        if (tracked is not null && !wasDirty)
        {
            tracked.AcceptChanges();
        }
    }

    private void ApplySteps(Dorririo.UI.Tasks.ITaskRow item)
    {
        // Sources still present in the draft go into applied. Any source missing from it was
        // deleted in the editor.
        var applied = new HashSet<TaskStep>();
        var added = new List<TaskStep>();
        var ordered = new List<TaskStep>();
        // Builds the target order from the draft list, using the row's own step for existing
        // entries and a new step for each added entry.
        foreach (var draft in Steps)
        {
            if (_sources.TryGetValue(draft, out var source))
            {
                // Write back only when the step was actually changed, so reopening an unchanged dialog
                // leaves the tracked document - and its dirty state - alone.
                WriteStep(draft, source);
                applied.Add(source);
                ordered.Add(source);
            }
            else
            {
                // Build a fresh step, marked as new, before the collection adds it.
                var step = new TaskStep();
                step.SetAsNew();
                step.Description = draft.Description ?? string.Empty;
                step.Completed = draft.Completed ?? false;
                added.Add(step);
                ordered.Add(step);
            }
        }

        if (item.Steps is not null)
        {
            // The differences are copied to a list before removal. Removal is skipped when the row
            // has no step collection.
            foreach (var removed in _sources.Values.Except(applied).ToList())
            {
                item.Steps.Remove(removed);
            }
        }

        foreach (var step in added)
        {
            // New steps go through the row's AddStep rather than direct insertion into the
            // collection.
            item.AddStep(step);
        }

        // Puts the steps in the draft's order. A step already in place is left alone, so an
        // unchanged order does not dirty the document.
        for (var index = 0; index < ordered.Count; index++)
        {
            // A step that is not found (-1) is skipped. For example, with a target order of [B, A]
            // and a current order of [A, B], B moves from index 1 to 0, and then A is already at
            // index 1.
            var currentIndex = item.Steps?.IndexOf(ordered[index]) ?? -1;
            if (currentIndex >= 0 && currentIndex != index)
            {
                item.Steps.RemoveAt(currentIndex);
                item.Steps.Insert(index, ordered[index]);
            }
        }
    }

    private void WriteStep(TaskStep step, TaskStep source)
    {
        // Only the displayed values round-trip through the step editor, so a value is only written
        // back when it actually changed. Writing unchanged values would dirty the document on every
        // open and save with no edit at all.
        if (!_capturedSteps.TryGetValue(step, out var snapshot))
        {
            // A draft step with no captured entry has nothing to compare against, so nothing is
            // written.
            return;
        }

        var description = step.Description ?? string.Empty;
        var completed = step.Completed ?? false;
        // Compares against the captured open-time values, not the source's current values. An edit
        // made to the source elsewhere is kept unless the user also changed that field.
        if (description != snapshot.Description)
        {
            source.Description = description;
        }

        if (completed != snapshot.Completed)
        {
            source.Completed = completed;
        }
    }

    private bool StepsChanged()
    {
        // A different step count means steps were added or deleted.
        if (Steps.Count != _originalSteps.Count)
        {
            return true;
        }

        for (var index = 0; index < Steps.Count; index++)
        {
            // Compares by position, so swapping two steps with different values counts as a
            // change, while swapping two identical steps does not.
            if ((Steps[index].Description ?? string.Empty) != _originalSteps[index].Description
                || (Steps[index].Completed ?? false) != _originalSteps[index].Completed)
            {
                return true;
            }
        }

        return false;
    }

    private static string Normalize(string value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string NormalizeNotes(string value) =>
        string.IsNullOrWhiteSpace(value) ? null : value;

    private static bool TimeOfDayChanged(DateTime? captured, DateTime? edited) =>
        captured.HasValue && edited.HasValue && captured.Value.TimeOfDay != edited.Value.TimeOfDay;
}
