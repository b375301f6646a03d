namespace Dorririo.UI.Components;

/// <summary>
/// Marks a host window (or full-screen page) that owns editor buttons whose
/// content may sit uncommitted when the host needs to close. The host searches
/// its visual children for the nearest <see cref="FocusedEditorRegistry"/> to a
/// focused descendant button and asks it to commit before letting close proceed.
/// </summary>
public interface IFocusedEditorHost
{
    /// <summary>
    /// Registry searched for the editor nearest the focused button before the host is allowed to
    /// close.
    /// </summary>
    FocusedEditorRegistry FocusedEditors { get; }
}
