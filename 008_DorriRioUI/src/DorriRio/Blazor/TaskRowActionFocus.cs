using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DorriRio.Blazor;

/// <summary>
/// Focus plumbing shared by the task row's dialog buttons.
/// </summary>
internal static class TaskRowActionFocus
{
    /// <summary>
    /// Whether focus sits on a field inside the data-grid row being clicked.
    /// Read before a dialog opens — afterwards focus is trapped inside the dialog.
    /// </summary>
    /// <remarks>
    /// Blur alone cannot drive the commit; see
    /// <c>wwwroot/js/datagrid-edit.js</c>.
    /// </remarks>
    public static async Task<bool> EditorFocusedInRowAsync(
        IJSRuntime js, ElementReference root)
    {
        // Must be awaited before the dialog opens, since the dialog traps focus and the row's
        // editor would then never report as focused.
        try
        {
            return await js.InvokeAsync<bool>(
                "dorririoDataGridEdit.editorFocusedInRow", root);
        }
        catch (Exception e) when (IsUnavailable(e))
        {
            // Unavailable JS is treated as "no editor focused", so the caller skips keeping a
            // field it cannot see.
            return false;
        }
    }

    /// <summary>
    /// After a dialog closes: hand focus to the row the pointer is over and
    /// fire its blur, so a field left behind by the button click is committed.
    /// </summary>
    /// <param name="keepEditor">Whether the field being edited was left behind.</param>
    public static async Task BlurAfterDialogAsync(
        IJSRuntime js, ElementReference root, bool keepEditor)
    {
        try
        {
            // Runs after the dialog closes; keepEditor is the value read by
            // EditorFocusedInRowAsync before opening.
            await js.InvokeVoidAsync(
                "dorririoDataGridEdit.blurRowAfterDialog", root, keepEditor);
        }
        catch (Exception e) when (IsUnavailable(e))
        {
            // No JS this render; nothing to hand over.
        }
    }

    /// <summary>
    /// JS interop can fail before the circuit is up, and a dialog can be
    /// disposed before the call returns.
    /// </summary>
    private static bool IsUnavailable(Exception ex) =>
        ex is JSException or JSDisconnectedException or InvalidOperationException;
}
