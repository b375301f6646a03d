using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Base for editors that use a dropdown: opens the dropdown when entering edit
/// mode and hands the dropdown's Tab over to the grid.
/// Subclasses supply the dropdown component and its open and close logic.
/// </summary>
public abstract class SylanexDropdownCellEditor<T> : SylanexCellEditor<T>
{
    /// <summary>
    /// Open the dropdown on entering edit mode. Defaults to on.
    /// </summary>
    [Parameter]
    public bool OpenOnEdit { get; set; } = true;

    /// <summary>
    /// On the first render, bind Tab capture when enabled and open the dropdown
    /// when <see cref="OpenOnEdit"/> is set.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Base work runs first so the editor's root element and interop are in place before Tab
        // capture binds or the dropdown opens.
        await base.OnAfterRenderAsync(firstRender);

        // Capture is bound once, on the first render only; a read-only or already disposed editor
        // never binds it.
        if (firstRender && CaptureTab && !ReadOnly && !IsDisposed)
        {
            // The same reference serves both Tab capture and the dropdown commit, so it is created
            // at most once and disposed once.
            _tabReference ??= DotNetObjectReference.Create(this);
            await Interop.BindSelectTabAsync(Root, _tabReference);
            // Recorded so disposal unbinds only a capture that was actually bound.
            _captureBound = true;
        }

        if (firstRender && OpenOnEdit && !ReadOnly && !IsDisposed)
        {
            await OpenDropdownAsync();
        }
    }

    /// <summary>
    /// Open the dropdown, in whatever way the subclass's component does that.
    /// </summary>
    protected abstract Task OpenDropdownAsync();

    /// <summary>Close the dropdown before a Tab is handed to the grid.</summary>
    protected abstract Task CloseDropdownAsync();

    /// <summary>
    /// Whether Tab is captured at the document. Off by default; a dropdown
    /// that needs it opts in.
    /// </summary>
    protected virtual bool CaptureTab => false;

    private DotNetObjectReference<SylanexDropdownCellEditor<T>>? _tabReference;
    private bool _tabbing;
    private bool _captureBound;

    /// <summary>
    /// On Tab, close the dropdown, let the selection render, then hand the Tab
    /// (forwards or, with Shift, backwards) to the grid.
    /// </summary>
    protected async Task DropdownKeyDown(KeyboardEventArgs args)
    {
        // Re-entry guard: a Tab from capture and one from the key handler can overlap, and only
        // the first is handled until it finishes.
        if (args.IsComposing || args.Key != "Tab" || _tabbing)
        {
            return;
        }

        _tabbing = true;
        try
        {
            await CloseDropdownAsync();
            await InvokeAsync(StateHasChanged); // the selection must reach Value before commit reads it
            _tabReference ??= DotNetObjectReference.Create(this);
            await Interop.CommitDropdownTabAsync(Root, args.ShiftKey, _tabReference);
        }
        finally
        {
            // Cleared in finally so a failed close or commit does not leave every later Tab
            // ignored.
            _tabbing = false;
        }
    }

    /// <summary>
    /// Called from script when document-level capture sees Tab; Shift is passed as backwards.
    /// </summary>
    [JSInvokable]
    public Task TabFromCaptureAsync(bool backwards) =>
        DropdownKeyDown(new KeyboardEventArgs { Key = "Tab", ShiftKey = backwards });

    /// <summary>
    /// Called from script during the Tab hand-off to commit the edit before focus moves.
    /// </summary>
    [JSInvokable]
    public Task CommitTabAsync() => Commit();

    public override async ValueTask DisposeAsync()
    {
        // Unbind only when bound; otherwise the interop call would import the module just to undo
        // nothing.
        if (_captureBound)
        {
            await Interop.UnbindSelectTabAsync(Root);
        }

        _tabReference?.Dispose();
        await base.DisposeAsync();
    }
}
