using System;

namespace Calteto.Repository
{
    /// <summary>
    /// Host seam for carrying a saved document's ETag back onto the document that was passed to
    /// save. If nothing hooks <see cref="RememberSaved"/>, only the ETag is copied.
    /// </summary>
    public static class DocumentEtag
    {
        public static Action<IDocument> RememberSaved { get; set; }

        /// <summary>
        /// Copies a non-empty ETag from <paramref name="saved"/> onto <paramref name="target"/>,
        /// then hands the target to the host's remember hook.
        /// </summary>
        public static void CopyReturned(IDocument target, IDocument saved)
        {
            if (target == null || saved == null) return;

            // An empty returned ETag leaves the target's existing ETag in place, but the hook
            // still runs.
            if (!string.IsNullOrEmpty(saved.ETag))
                target.ETag = saved.ETag;

            RememberSaved?.Invoke(target);
        }
    }
}
