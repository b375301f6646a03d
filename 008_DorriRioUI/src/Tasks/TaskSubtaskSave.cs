using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;
using ITR = Calteto.Repository.IRepository;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Committing or discarding the repository batch behind a workspace dialog, limited to the subtasks
/// of one parent. Edits to stored tasks are reverted rather than the batch being cleared wholesale.
/// </summary>
public static class TaskSubtaskSave
{
    /// <summary>Whether <paramref name="parentId"/> has subtasks pending in this batch.</summary>
    public static bool HasPending(ITR repository, string parentId) => Pending(repository, parentId).Any();

    /// <summary>
    /// Store the parent's pending subtasks, confirming they have landed. Returns false when any of
    /// them is still pending afterwards. The pending ids are captured before the save.
    /// </summary>
    public static async Task<bool> SaveAsync(ITR repository, string parentId)
    {
        var pending = Pending(repository, parentId).ToList();
        if (pending.Count == 0) return true;

        // Ids are captured now because the pending instances may leave the tracking collections
        // once saved.
        var ids = pending.Select(task => task.Id).ToHashSet(System.StringComparer.Ordinal);

        // Only this parent's subtasks are saved, and other pending changes stay in the batch.
        await repository.SaveChanges(pending.Cast<IDocument>().ToList());

        // Success means none of the captured ids is still pending. A new subtask that turns up
        // during the save does not count against it.
        return !Pending(repository, parentId).Any(task => ids.Contains(task.Id));
    }

    /// <summary>
    /// Put the parent's subtasks a workspace dialog touched back to their last stored state.
    /// <para>
    /// Tasks created in the batch are removed; a subtask deleted in the batch is stored again and its
    /// edits undone; an edit to one already stored is undone.
    /// </para>
    /// </summary>
    public static void Discard(ITR repository, string parentId)
    {
        var pending = Pending(repository, parentId).ToList();
        if (pending.Count is 0) return;

        var created = repository.NewItems<TaskItem>().Select(task => task.Id)
            .ToHashSet(System.StringComparer.Ordinal);
        var deleted = repository.DeletedItems<TaskItem>().Select(task => task.Id)
            .ToHashSet(System.StringComparer.Ordinal);

        foreach (var task in pending)
            if (created.Contains(task.Id)) { repository.Remove(task); DropCached(repository, task); }

        foreach (var task in pending)
            if (deleted.Contains(task.Id) && !created.Contains(task.Id))
            {
                // Taking it out of the deletion set first, so StoreItem brings it back as a plain
                // stored task.
                repository.Remove(task);

                // Storing the task again brings it back; its edits are then undone on the stored instance.
                UndoEdits(repository.StoreItem(task) ?? task);
            }

        // Iterates the list captured above rather than a query over collections the passes above change.
        foreach (var task in pending)
            if (!created.Contains(task.Id) && !deleted.Contains(task.Id)) UndoEdits(task);
    }

    /// <summary>
    /// Undo a task's unstored edits, preferring its recalled snapshot. Without a usable snapshot its
    /// tracked changes are undone instead. Either way its changes are accepted afterwards.
    /// </summary>
    private static void UndoEdits(TaskItem task)
    {
        if (!task.HasChanges()) return;

        if (!TryRestoreSnapshot(task))
        {
            // Undo the changes not yet undone, newest first, without tracking the undo as new changes.
            var changes = task.CurrentChanges().Where(change => !change.Undone).ToList();
            // With tracking off, each Undo does not record a new change that would then need
            // undoing too.
            task.DisableTracking();
            try
            {
                // Newest first, so each undo runs on the state its change produced.
                for (var index = changes.Count - 1; index >= 0; index--) changes[index].Undo();
            }
            finally
            {
                task.EnableTracking();
            }
        }

        // Changes are accepted so the task no longer reports HasChanges and drops out of Pending.
        task.AcceptChanges();
    }

    /// <summary>
    /// Replace the task's live content with its recalled snapshot. Returns false when no snapshot
    /// exists or it does not read back as the same task, so the caller can undo tracked edits instead.
    /// </summary>
    private static bool TryRestoreSnapshot(TaskItem task)
    {
        var snapshot = DocumentEditBase.Recall(task);
        if (snapshot is null) return false;

        if (JsonSerializer.Deserialize(snapshot.ToJsonString(), task.GetType(), DocumentEditBase.Options) is not TaskItem restored
            || !string.Equals(restored.Id, task.Id, System.StringComparison.Ordinal))
            return false;

        // Copies the snapshot onto the live instance, keeping its identity.
        UpsertService.UpsertIDoc(task, restored, true);
        return true;
    }

    /// <summary>
    /// Drop the cached copy of a task removed from the batch, when the cache holds that very instance,
    /// so a later query does not hand it back.
    /// </summary>
    private static void DropCached(ITR repository, TaskItem task)
    {
        if (repository.Locator?.Current is null || string.IsNullOrEmpty(task.Id)) return;

        var cache = repository.Locator.GetCache<TaskItem>();
        // Only the exact instance is evicted. A cached copy loaded separately under the same Id
        // stays.
        if (cache.Find(task.Id) is { } cached && ReferenceEquals(cached, task)) cache.Delete(task);
    }

    private static IEnumerable<TaskItem> Pending(ITR repository, string parentId)
    {
        if (repository is null || string.IsNullOrEmpty(parentId)) return System.Array.Empty<TaskItem>();

        // Every category that saving the batch writes: additions and deletions, plus edits to
        // stored tasks, which do not surface in NewItems.
        return repository.NewItems<TaskItem>().Concat(repository.DeletedItems<TaskItem>())
            .Concat(repository.Items<TaskItem>().Where(task => task.HasChanges()))
            .Where(task => string.Equals(task.parentId, parentId, System.StringComparison.Ordinal))
            .Distinct();
    }
}
