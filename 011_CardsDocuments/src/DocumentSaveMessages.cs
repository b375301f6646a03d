using System;
using Calteto.Tools;

namespace Cards.Documents
{
    /// <summary>
    /// Centralizes the OCC retry and stale-write language used by the document UI.
    /// </summary>
    public static class DocumentSaveMessages
    {
        public const string EmptyEtagOverwrite = "This document already exists. Reload it before saving again.";
        public const string ChangedBeforeSave = "This document was changed before you. Reload it and redo your changes.";

        /// <summary>
        /// Maps repository precondition errors to the panel-safe message; unknown text is OCC-style.
        /// </summary>
        public static string ClientPrecondition(string error)
        {
            // Only an exact ordinal match after trimming keeps the overwrite message; any other
            // text, including null or empty, falls back to the changed-before-save message.
            if (string.Equals(error?.Trim(), EmptyEtagOverwrite, StringComparison.Ordinal))
                return EmptyEtagOverwrite;
            return ChangedBeforeSave;
        }
    }
}
