/*
 * Asks the browser grid editor to commit the focused cell's edit, treating disconnection, script
 * errors and invalid-operation failures as nothing to commit. The open-edits overload resolves
 * pending edits, then commits the browser edit, then commits the bookkeeping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Dorririo.UI.Components.Grid;

namespace Dorririo.UI.Components;
/// <summary>Commit the focused grid cell before the toolbar reads edited values.</summary>
public static class FocusedInputCommit
{
    public static async Task BeforeSave(IJSRuntime js)
    {
        try
        {
            await js.InvokeVoidAsync("dorririoDataGridEdit.commitFocusedEdit");
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException or InvalidOperationException)
        {
        }
    }

    /// <summary>Commit focused text only after strict open-edit bookkeeping agrees.</summary>
    public static async Task<bool> BeforeSave(IJSRuntime js, SylanexOpenEdits openEdits)
    {
        ArgumentNullException.ThrowIfNull(openEdits);
        // When resolving fails, the browser commit is skipped and the save is refused.
        if (!await openEdits.ResolveForSaveAsync()) return false;
        await BeforeSave(js);
        return await openEdits.CommitAsync() == FocusedCommitOutcome.Committed;
    }

    public static async Task<FocusedCommitOutcome> CommitFocused(IJSRuntime js, TimeSpan timeout)
    {
        try
        {
            // Once the timeout elapses, the token cancels the interop wait, and the
            // OperationCanceledException it raises becomes Failed below.
            using var cts = new CancellationTokenSource(timeout);
            await js.InvokeVoidAsync("dorririoDataGridEdit.commitFocusedEdit", cts.Token);
            return FocusedCommitOutcome.Committed;
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException or InvalidOperationException or OperationCanceledException)
        {
            return FocusedCommitOutcome.Failed;
        }
    }
}
