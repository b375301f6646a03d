using System.Collections.Generic;
using System.Linq;

namespace Cards.Documents
{
    /// <summary>
    /// Tracks a deferred (pending) edit to a document's attachments: files that
    /// were added to the UI but not yet persisted, and existing files that were
    /// removed from the UI but not yet deleted.
    /// </summary>
    /// <remarks>
    /// Attachments show their reverted (tracking) state through
    /// DocumentChangeTracker, so the model alone cannot tell a pending edit apart
    /// from one that was already saved. Files the user added or removed are
    /// therefore held here, off the model's collections, and only applied when the
    /// document's edit is actually saved.
    ///
    /// Every file added through the UI must be recorded here: a newly added file is
    /// not a member of the document's collection, so it is not tracked and would be
    /// discarded when the document is reverted.
    /// </remarks>
    public sealed class AttachmentDraft
    {
        /// <summary>
        /// A file is never in both lists: StageAdd drops it from _removed, and StageRemove drops it
        /// from _added. Membership uses the type's Equals through List.Contains.
        /// </summary>
        private readonly List<Attachment> _added = new List<Attachment>();
        private readonly List<Attachment> _removed = new List<Attachment>();

        /// <summary>Files added to the UI, not yet persisted.</summary>
        public IReadOnlyList<Attachment> PendingAdds => _added;

        /// <summary>Existing files removed from the UI, not yet deleted.</summary>
        public IReadOnlyList<Attachment> PendingRemoves => _removed;

        /// <summary>True when there are deferred changes waiting to be applied.</summary>
        public bool HasChanges => _added.Count > 0 || _removed.Count > 0;

        /// <summary>
        /// True when the file was added through the UI and has not been persisted
        /// yet. A pending-add file must not be uploaded as a document on its own
        /// (its SaveChanged has no document to travel with); it is persisted only
        /// as part of the owning document's save.
        /// </summary>
        public bool IsPendingAdd(Attachment file)
        {
            return file != null && _added.Contains(file);
        }

        /// <summary>
        /// Stages a new file for persistence on save.
        /// </summary>
        public bool StageAdd(Attachment file)
        {
            // Staging the same file twice returns false and leaves the draft unchanged.
            if (file == null || _added.Contains(file))
            {
                return false;
            }

            // Re-adding a previously staged-removal file cancels the removal.
            _removed.Remove(file);
            _added.Add(file);
            return true;
        }

        /// <summary>
        /// Stages an existing file for deletion on save.
        /// </summary>
        public bool StageRemove(Attachment file)
        {
            if (file == null)
            {
                return false;
            }

            // An unsaved add being removed just cancels the pending add; there is
            // nothing to delete.
            if (_added.Remove(file))
            {
                return true;
            }

            // A second removal of the same file returns false.
            if (_removed.Contains(file))
            {
                return false;
            }

            _removed.Add(file);
            return true;
        }

        /// <summary>
        /// Removes a file from the removal stage, returning true if it was there.
        /// The caller uses this to revert the document when a removal is cancelled.
        /// </summary>
        public bool UndoRemove(Attachment file)
        {
            return file != null && _removed.Remove(file);
        }

        /// <summary>
        /// True when a failed server operation should put the file back in the
        /// editing collection: always for a deferred removal, and only for an
        /// eager (already saved) add.
        /// </summary>
        public static bool ShouldUndo(bool applied, bool wasAdd)
        {
            // (applied, wasAdd) → (true, true) false, (true, false) true, (false, true) true,
            // (false, false) true.
            return !applied || !wasAdd;
        }

        /// <summary>
        /// Drops a successfully uploaded add from the deferred stage, leaving the
        /// same file on the model (applied as a tracked change when the save
        /// commits). Returns true only if it was pending, so eager and removal
        /// edits are never disturbed.
        /// </summary>
        public bool CommitUploaded(Attachment file)
        {
            return file != null && _added.Remove(file);
        }

        /// <summary>
        /// Drops all pending changes without applying them.
        /// </summary>
        public void Clear()
        {
            _added.Clear();
            _removed.Clear();
        }

        /// <summary>
        /// Applies the pending changes to the item and leaves the draft empty.
        /// Removals are applied to the model and the files themselves are queued
        /// for deletion; additions are added to the model. Applying them as tracked
        /// changes means the document's own save persists them - the saved
        /// document, not the separate attachment SaveChanged, is the authoritative
        /// record. Completed tasks never get changes, so for a completed item the
        /// draft is simply dropped.
        /// </summary>
        public void Apply(IHaveAttachments? item)
        {
            if (TaskCompletedGate.IsCompleted(item))
            {
                return;
            }

            // With a null item nothing is applied, yet the draft is still cleared.
            var collection = item?.Attachments;

            if (collection != null)
            {
                // Removals are applied before additions. Both loops run over copies, so changes to
                // the lists during the loop cannot break the iteration.
                foreach (var removed in _removed.ToArray())
                {
                    collection.Remove(removed);
                }
            }

            if (item != null)
            {
                foreach (var added in _added.ToArray())
                {
                    item.AddAttachment(added);
                }
            }

            Clear();
        }

        /// <summary>
        /// The files to display while a draft is active: the existing collection
        /// minus pending removals, plus pending adds. Falls back to the existing
        /// collection when there is no draft.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Attachment> Shown(
            System.Collections.Generic.IEnumerable<Attachment>? existing)
        {
            // The result is lazy and reflects the draft when enumerated. Existing [A, B], removed
            // [B] and added [C] gives A, C.
            return (existing ?? System.Array.Empty<Attachment>())
                .Where(file => !_removed.Contains(file))
                .Concat(_added);
        }
    }
}
