namespace DorriRio.Blazor;

/// <summary>Cancel/close confirmation: prompt only when active edits would be lost.</summary>
public static class TaskEditCancel
{
    /// <summary>
    /// Text of the confirmation prompt shown when NeedsPrompt is true.
    /// </summary>
    public const string Title = "Unsaved changes";
    /// <summary>
    /// In Closes, a null discard answer counts as not confirmed, so the editor stays open.
    /// </summary>
    public const string Message = "Discard unsaved changes?";

    /// <summary>True when discarding edits requires confirmation.</summary>
    public static bool NeedsPrompt(
        bool canEdit,
        bool dirty,
        bool subtasksPending = false) =>
        canEdit && (dirty || subtasksPending);

    /// <summary>True when the editor may close (no prompt needed or discard confirmed).</summary>
    public static bool Closes(
        bool canEdit,
        bool dirty,
        bool? discard,
        bool subtasksPending = false) =>
        !NeedsPrompt(canEdit, dirty, subtasksPending) || (discard ?? false);
}
