using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Repository;
using ITR = Calteto.Repository.IRepository;
using IDialogService = MudBlazor.IDialogService;

namespace Dorririo.UI.Tasks;

/// <summary>
/// When a task is checked complete, offer to complete its open subtasks as well.
/// </summary>
public static class TaskSubtaskCompletion
{
    /// <summary>Heading of the prompt.</summary>
    public const string Title = "Complete subtasks";

    /// <summary>Copy of the prompt. "1 open subtask" not "1 open subtasks", and not "0".</summary>
    public static string Message(int openCount) =>
        openCount == 1
            ? "This task has 1 open subtask. Mark it complete too?"
            : $"This task has {openCount} open subtasks. Mark them complete too?";

    /// <summary>
    /// Ask whether every open descendant should be completed with the parent. <c>Yes</c> completes the
    /// whole subtree; <c>No</c> or dismissing the dialog completes just the parent.
    /// Lists no task titles.
    /// </summary>
    public static Task<bool?> ConfirmAsync(IDialogService dialogs, int openCount) =>
        dialogs.ShowMessageBoxAsync(Title, Message(openCount), "Yes", "No");

    /// <summary>
    /// Test seam: the children load normally resolves <c>TaskItemService</c> from the locator,
    /// which is unavailable on a bare test locator. Null restores the real lookup.
    /// </summary>
    internal static void UseChildren(Func<ILocator, TaskItem, Task<IEnumerable<TaskItem>>> loader)
    {
        // Held in an AsyncLocal, so the loader applies to the current async flow and what it
        // starts, and leaves parallel flows alone.
        ChildrenOverride.Value = loader;
    }

    /// <summary>
    /// Marks every non-completed task as completed, without saving, so the caller can batch
    /// the change with the parent's own save.
    /// </summary>
    public static void MarkComplete(IEnumerable<TaskItem> tasks, UserLink by)
    {
        foreach (var task in tasks)
        {
            // Tasks already complete keep their original time and user. Null entries are skipped.
            if (task is null || task.Completed) continue;
            task.Completed = true;
            // Local time, taken once for each task, so tasks marked in one call can differ by a
            // few ticks.
            task.CompletedOn = DateTime.Now;
            task.CompletedBy = by;
        }
    }

    /// <summary>Put back what <see cref="MarkComplete"/> changed, for when the caller aborts the save.</summary>
    public static void Restore(
        IEnumerable<(TaskItem Task, bool Completed, DateTime? CompletedOn, UserLink CompletedBy)> prior)
    {
        foreach (var (task, completed, on, by) in prior)
        {
            // Applied unconditionally, so a null CompletedBy in the snapshot clears the stamp.
            task.Completed = completed;
            task.CompletedOn = on;
            task.CompletedBy = by;
        }
    }

    /// <summary>
    /// Put back the completion state of only those tasks a repository save would write - new tasks
    /// and tasks with unsaved changes. The others are left as they are.
    /// </summary>
    public static void RestoreUnstored(
        IEnumerable<(TaskItem Task, bool Completed, DateTime? CompletedOn, UserLink CompletedBy)> prior) =>
        Restore(prior.Where(item => NeedsStore(item.Task)));

    /// <summary>
    /// One AsyncLocal slot, so an override set inside a test flow does not leak into other flows.
    /// </summary>
    private static readonly AsyncLocal<Func<ILocator, TaskItem, Task<IEnumerable<TaskItem>>>> ChildrenOverride = new();

    /// <summary>
    /// Depth of active programmatic check changes. A count rather than a flag so a nested
    /// <see cref="SuppressOffers"/> does not let an inner scope's end re-enable offers while the outer
    /// scope is still applying its own changes.
    /// </summary>
    private static readonly AsyncLocal<int> SuppressDepth = new();

    /// <summary>
    /// Whether <see cref="NoteChecked"/> offers are suppressed right now.
    /// </summary>
    public static bool OffersSuppressed => SuppressDepth.Value > 0;

    /// <summary>
    /// Suppress the completion offer for a programmatic change, until the returned scope is disposed.
    /// </summary>
    public static IDisposable SuppressOffers()
    {
        // AsyncLocal writes do not flow back to the caller once an awaited method returns, so
        // enter and dispose a scope in the same async context.
        SuppressDepth.Value++;
        return new OfferSuppression();
    }

    /// <summary>
    /// Offer to complete the subtree when a row has been checked complete, unless offers are suppressed.
    /// </summary>
    public static void NoteChecked(ITaskRow row, Func<int, Task<bool?>> confirm)
    {
        // A row being unchecked never raises an offer, and neither does a change made inside a
        // SuppressOffers scope.
        if (row is null || !row.Completed || OffersSuppressed || confirm is null) return;
        // Fire and forget. OfferCore's finally still clears the in-flight entry, and the task
        // stays reachable through WaitForOffer.
        _ = OfferSubtasksAsync(row, confirm);
    }

    /// <summary>
    /// Apply a checkbox change and, when it turned out to be a completion, offer the subtree. The change
    /// itself is made with offers suppressed, so <see cref="NoteChecked"/> does not raise a second offer.
    /// </summary>
    public static async Task ApplyCheckedAsync(
        ITaskRow row, bool completed, Func<int, Task<bool?>> confirm)
    {
        // The scope ends before the await, so a NoteChecked raised by the setter sees suppression,
        // while the offer below does not run under it.
        using (SuppressOffers())
            row.Completed = completed;

        if (!completed) return;
        await OfferSubtasksAsync(row, confirm);
    }

    /// <summary>
    /// Offer to complete the subtree of a row that is checked complete. While an offer for the same
    /// task is in progress, that offer is returned instead of starting another.
    /// </summary>
    public static Task OfferSubtasksAsync(ITaskRow row, Func<int, Task<bool?>> confirm)
    {
        // Rows that are not task view models, and rows that are not checked, get no offer at all.
        var doc = row is { Completed: true } && confirm is not null ? DocumentOf(row) : null;
        if (doc is null) return Task.CompletedTask;

        // The lookup and the add share one lock. Two checks racing on one task then share a single
        // offer rather than prompting twice.
        lock (Gate)
        {
            if (InFlight.TryGetValue(doc, out var pending))
                return pending;

            // OfferCore yields before any work, so its finally cannot remove the entry before the
            // Add below has run.
            var offer = OfferCore(row, doc, confirm);
            InFlight.Add(doc, offer);
            return offer;
        }
    }

    /// <summary>In-flight offer for a task, or an already-completed task.</summary>
    public static Task WaitForOffer(TaskItem doc)
    {
        if (doc is null) return Task.CompletedTask;
        // A completed task is returned when nothing is pending, so callers can always await the
        // result.
        lock (Gate) return InFlight.TryGetValue(doc, out var pending) ? pending : Task.CompletedTask;
    }

    /// <summary>
    /// Runs one offer. Yields first, so the caller's check notification finishes before the prompt opens.
    /// </summary>
    private static async Task OfferCore(
        ITaskRow row, TaskItem doc, Func<int, Task<bool?>> confirm)
    {
        try
        {
            // Yield before reading the row or querying, so the caller returns first.
            await Task.Yield();
            // Re-read after the yield, because the row may have been unchecked before the prompt
            // opened.
            if (!row.Completed) return;

            var choice = await ChooseAsync(
                doc,
                parent => LoadChildren(row.Locator, parent),
                async count =>
                {
                    // The row may have been unchecked while the subtree loaded.
                    if (!row.Completed) return false;
                    return await confirm(count);
                });

            // Checked again after the prompt. Unchecking while the dialog was open cancels the
            // cascade even if Yes was chosen.
            if (!row.Completed || !choice.Accepted) return;

            MarkComplete(choice.Open, UserOf(row.Locator));
            // Remembered for the workspace save or discard. Only accepted offers get here, so a
            // declined offer keeps any set remembered before.
            Remember(doc, choice.Open);
        }
        finally
        {
            // Always runs, including on faults and early returns, so a failed offer does not block
            // later offers for the task.
            lock (Gate) InFlight.Remove(doc);
        }
    }

    /// <summary>
    /// Offer to complete <paramref name="parent"/>'s open subtree and report what was decided. Asks
    /// nothing when there is nothing open. <paramref name="children"/> returns one level of subtasks;
    /// this walks the tree itself.
    /// </summary>
    public static async Task<SubtaskChoice> ChooseAsync(
        TaskItem parent,
        Func<TaskItem, Task<IEnumerable<TaskItem>>> children,
        Func<int, Task<bool?>> confirm)
    {
        var open = await OpenDescendants(parent, children);
        // Nothing open means no prompt and not accepted, and the list passed back is empty.
        if (open.Count == 0) return new SubtaskChoice(false, false, open);

        var answer = await confirm(open.Count);
        // A dismissed dialog (null) counts the same as No.
        return new SubtaskChoice(true, answer == true, open);
    }

    /// <summary>
    /// Every non-completed task beneath <paramref name="parent"/>, depth first. The parent itself is
    /// excluded, and a task reachable by more than one route is listed once.
    /// </summary>
    /// <remarks>
    /// Deduplicated twice, by object and by <see cref="Calteto.Repository.IDocument.Id"/>, so one
    /// document handed back as two objects is listed once. A task without an id is still keyed by its
    /// object.
    /// </remarks>
    public static async Task<IReadOnlyList<TaskItem>> OpenDescendants(
        TaskItem parent, Func<TaskItem, Task<IEnumerable<TaskItem>>> children)
    {
        var open = new List<TaskItem>();
        // Compared by reference, so a TaskItem with an overridden Equals still counts as a
        // distinct node. This also guards against cycles.
        var seen = new HashSet<TaskItem>(ReferenceEqualityComparer.Instance);
        var seenIds = new HashSet<string>(StringComparer.Ordinal);
        var pending = new Stack<TaskItem>();
        // The parent is marked seen first, so a cycle that leads back to it neither lists it nor
        // walks it again.
        pending.Push(parent);
        seen.Add(parent);
        if (!string.IsNullOrEmpty(parent.Id)) seenIds.Add(parent.Id);

        while (pending.Count > 0)
        {
            var task = pending.Pop();
            // A null result from the loader counts as having no children.
            foreach (var child in await children(task) ?? Array.Empty<TaskItem>())
            {
                if (child is null || !seen.Add(child)) continue;
                // A child object already seen under the same Id is skipped together with its
                // subtree. That copy's children are never queried.
                if (!string.IsNullOrEmpty(child.Id) && !seenIds.Add(child.Id)) continue;

                // Completed children are still walked, because they can have open descendants.
                if (!child.Completed) open.Add(child);
                pending.Push(child);
            }
        }

        return open;
    }

    /// <summary>
    /// Remember the subtasks completed together with <paramref name="parent"/>, replacing any set
    /// remembered before. An empty list leaves nothing remembered.
    /// </summary>
    /// <remarks>
    /// Held in a weak table, so the set goes away with the parent task.
    /// </remarks>
    public static void Remember(TaskItem parent, IReadOnlyList<TaskItem> children)
    {
        // Removed first, because ConditionalWeakTable.Add throws when the key already exists.
        WithParent.Remove(parent);
        if (children.Count == 0) return;

        // The parent is never kept in its own set.
        WithParent.Add(
            parent,
            children.Where(child => child is not null && !ReferenceEquals(child, parent)).ToList());
    }

    /// <summary>Remembered children for <paramref name="parent"/>, or an empty list.</summary>
    public static IReadOnlyList<TaskItem> Peek(TaskItem parent) =>
        parent is not null && WithParent.TryGetValue(parent, out var children)
            ? children
            : Array.Empty<TaskItem>();

    /// <summary>Whether children are remembered for <paramref name="parent"/>.</summary>
    public static bool HasRetainedChildren(TaskItem parent) =>
        parent is not null && Peek(parent).Count > 0;

    /// <summary>
    /// Stop remembering <paramref name="parent"/>'s children.
    /// </summary>
    public static void Forget(TaskItem parent)
    {
        if (parent is not null) WithParent.Remove(parent);
    }

    /// <summary>
    /// Take <paramref name="parent"/>'s remembered children and forget them together, so a second
    /// take finds nothing.
    /// </summary>
    public static IReadOnlyList<TaskItem> Take(TaskItem parent)
    {
        var children = Peek(parent);
        Forget(parent);
        return children;
    }

    /// <summary>
    /// Whether <paramref name="task"/> would be written by a repository save - it is new, or
    /// it holds unsaved changes.
    /// </summary>
    public static bool NeedsStore(TaskItem task) =>
        task is not null && (task.IsNew == true || task.HasChanges());

    /// <summary>The signed-in user, for stamping who completed a task. Null before sign-in.</summary>
    public static UserLink UserOf(ILocator locator)
    {
        var user = locator?.Current?.CurrentUser();
        // Explicit conversion to UserLink from whatever CurrentUser returns.
        return user is null ? null : (UserLink)user;
    }

    /// <summary>
    /// The task a row shows, or null when the row is not a task view model.
    /// </summary>
    public static TaskItem DocumentOf(ITaskRow row) =>
        row is MainDocumentVM<TaskItem> documentRow ? documentRow.doc : null;

    /// <summary>
    /// Load one level of subtasks of <paramref name="parent"/> through <c>TaskItemService</c>, or through
    /// the test override when one is set, and reconcile them with the repository's tracked tasks.
    /// </summary>
    public static async Task<IEnumerable<TaskItem>> LoadChildren(ILocator locator, TaskItem parent)
    {
        // A parent that has never been stored has no Id to query by, so it gets no children.
        if (parent is null || string.IsNullOrEmpty(parent.Id)) return Array.Empty<TaskItem>();

        // The override still goes through Track, so tests exercise the same repository merge.
        if (ChildrenOverride.Value is { } loader)
            return Track(locator, parent, await loader(locator, parent) ?? Array.Empty<TaskItem>());

        if (locator is null) return Array.Empty<TaskItem>();

        var tasks = locator.Resolve<TaskItemService>();
        if (tasks is null) return Array.Empty<TaskItem>();

        return Track(locator, parent,
            await tasks.FindSubTasks(new TaskQueryParameters(), parent.Id) ?? Array.Empty<TaskItem>());
    }

    /// <summary>
    /// Bring the queried children under the repository's own tracking, so completing them changes the
    /// instances the repository saves. Without a repository the query result is returned as it is.
    /// </summary>
    private static IEnumerable<TaskItem> Track(ILocator locator, TaskItem parent, IEnumerable<TaskItem> found)
    {
        var repository = RepositoryOf(locator, parent);
        if (repository is null) return found ?? Array.Empty<TaskItem>();

        return MergeLive(repository, parent.Id, found);
    }

    /// <summary>
    /// The repository the children would belong to: the parent's first recorded repository, else the
    /// default one. Under a test override a parent without recorded repositories has none.
    /// </summary>
    private static ITR RepositoryOf(ILocator locator, TaskItem parent)
    {
        if (locator is null || parent is null) return null;

        // A parent that belongs to a repository resolves its children against that same
        // repository, so completions land in the batch that saves it.
        if (parent.Repositories.Any())
            return parent.FirstRepository(locator);

        if (ChildrenOverride.Value is not null) return null;

        return locator.Repository();
    }

    /// <summary>
    /// Reconcile <paramref name="queried"/> against the repository's own tracking collections. Tracked
    /// instances win; a queried task the repository does not hold yet is stored. Deleted tasks and
    /// tasks of another parent are left out.
    /// </summary>
    private static List<TaskItem> MergeLive(ITR repository, string parentId, IEnumerable<TaskItem> queried)
    {
        // Ids with pending deletions. Those tasks are hidden both from the query result and from
        // the repository's own items.
        var deletions = new HashSet<string>(
            (repository.DeletedItems<TaskItem>() ?? Array.Empty<TaskItem>())
                .Select(task => task.Id)
                .Where(id => !string.IsNullOrEmpty(id)), StringComparer.Ordinal);

        var stored = new Dictionary<string, TaskItem>(StringComparer.Ordinal);
        // NewItems is concatenated after Items, so on a shared Id the new-item instance wins.
        foreach (var task in repository.Items<TaskItem>().Concat(repository.NewItems<TaskItem>()))
            if (task is not null && !string.IsNullOrEmpty(task.Id) && !deletions.Contains(task.Id))
                stored[task.Id] = task;

        var merged = new List<TaskItem>();
        var emitted = new HashSet<string>(StringComparer.Ordinal);

        foreach (var task in queried ?? Array.Empty<TaskItem>())
        {
            if (task is null || string.IsNullOrEmpty(task.Id) || deletions.Contains(task.Id)) continue;

            if (!stored.TryGetValue(task.Id, out var live))
            {
                // StoreItem can return a different instance. That instance, not the queried one,
                // is what gets completed and saved.
                live = repository.StoreItem(task);
                if (live is null || string.IsNullOrEmpty(live.Id) || deletions.Contains(live.Id)) continue;
            }

            // Checked on the live instance, so a subtask moved to another parent in unsaved edits
            // is left out even when the query still returns it.
            if (!string.Equals(live.parentId, parentId, StringComparison.Ordinal)) continue;
            if (emitted.Add(live.Id)) merged.Add(live);
        }

        // Add the repository's own children of the parent that the query did not return.
        foreach (var task in stored.Values)
        {
            if (!string.Equals(task.parentId, parentId, StringComparison.Ordinal)) continue;
            if (emitted.Add(task.Id)) merged.Add(task);
        }

        return merged;
    }

    // Keyed by object, not by Id, so an empty or reused Id cannot fold two tasks into one set.
    private static readonly ConditionalWeakTable<TaskItem, List<TaskItem>> WithParent = new();

    /// <summary>
    /// Offers in progress, keyed by the task they were raised for.
    /// </summary>
    private static readonly ConditionalWeakTable<TaskItem, Task> InFlight = new();

    /// <summary>
    /// Guards InFlight only. WithParent is used without this lock.
    /// </summary>
    private static readonly object Gate = new();

    private sealed class OfferSuppression : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            // A second Dispose of one scope must not decrement the depth twice.
            if (_disposed) return;
            _disposed = true;
            // Clamped at zero, so scopes disposed out of order cannot push the depth negative.
            SuppressDepth.Value = Math.Max(0, SuppressDepth.Value - 1);
        }
    }
}

/// <summary>Outcome of a subtask offer: whether it asked, whether it was accepted, and the open subtasks.</summary>
public readonly record struct SubtaskChoice(bool Prompted, bool Accepted, IReadOnlyList<TaskItem> Open);
