/*
 * Process-wide hooks for merging documents and recording accepted ones. They stay null until
 * assigned.
 */
using System;

namespace Calteto.Repository
{
    public static class SyncNoticeMerge
    {
        public static Func<IDocument, IDocument, bool> Apply { get; set; }

        public static Action<IDocument> RememberAccepted { get; set; }
    }
}
