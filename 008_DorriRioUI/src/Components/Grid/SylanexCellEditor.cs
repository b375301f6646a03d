/*
 * Implements a generic Blazor single-cell editor that keeps a text draft apart from the last
 * accepted value and decides when the draft becomes the bound value. Derived editors feed typing
 * through Input, which parses and validates on each change but only records the error. Enter/Tab,
 * blur and focused-exit commits later route through CommitDraft, or through an edit session when
 * one cascades in. The session receives this editor's commit, reset and save-resolution callbacks.
 * A shared blur-generation counter lets later events and disposal cancel a pending delayed blur
 * commit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Shared single-cell editor behavior for the Calteto grid. Field editors own their native/MudBlazor
/// markup and call <see cref="Input"/>, <see cref="Commit"/>, <see cref="KeyDown"/>, and <see cref="Blur"/>;
/// this base owns parsing, cancellation, focus retention, validation, and close-commit reliability.
/// </summary>
public abstract class SylanexCellEditor<T> : ComponentBase, IDisposable, IAsyncDisposable
{
    protected ElementReference Root;
    SylanexGridInterop? _focusInterop;
    /// <summary>
    /// Incremented by every blur, focused commit, save resolution and disposal; a delayed blur
    /// commit goes ahead only while the counter still equals the value it took.
    /// </summary>
    int _blurGeneration;
    bool _disposed;
    /// <summary>
    /// Last value received from the parent or published by this editor; resets and rejected commits
    /// rebuild the displayed text from it.
    /// </summary>
    T _accepted = default!;
    bool _initialized;
    bool _dirty;
    /// <summary>
    /// One-shot flag that forces publishing an equal value; it is cleared on the next acceptance or
    /// rejection.
    /// </summary>
    bool _publishEqual;
    /// <summary>
    /// Draft text that failed a commit after the display reverted to the accepted value, kept so
    /// save resolution can bring it back; new input, acceptance and reset clear it.
    /// </summary>
    string? _rejectedText;

    [Parameter] public string Label { get; set; } = "Value";
    [Parameter] public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public Func<T, string?>? Validation { get; set; }
    [Parameter] public SylanexInvalidSave InvalidOnSave { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? UserAttributes { get; set; }
    protected string? Text { get; private set; } = "";
    protected string? Error { get; private set; }
    protected string ErrorId { get; } = $"sylanex-error-{Guid.NewGuid():N}";
    protected SylanexGridInterop Interop => _focusInterop ??= new(JSRuntime);
    protected bool IsDisposed => _disposed;
    [CascadingParameter] public SylanexEditSession? Session { get; set; }
    [Inject] protected IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] IServiceProvider ServiceProvider { get; set; } = null!;

    [Parameter] public T Value { get; set; } = default!;
    [Parameter] public EventCallback<T> ValueChanged { get; set; }
    protected abstract string FormatValue(T value);
    protected abstract bool TryParse(string text, out T value, out string? error);
    protected void PublishEvenWhenEqual(bool publish) => _publishEqual = publish;
    protected virtual Task PublishAsync(T next) => ValueChanged.InvokeAsync(next);
    protected override void OnParametersSet()
    {
        // Runs on every parameter pass, so a session swapped in through the cascade also gets the
        // callbacks.
        Session?.Register(CommitDraft, Reset, ResolveForSaveAsync);
        // A parent rerender that echoes the accepted value must not reset the draft the user is
        // still typing.
        if (_initialized && EqualityComparer<T>.Default.Equals(Value, _accepted))
            return;
        _initialized = true;
        _accepted = Value;
        Reset();
    }

    /// <summary>Hook for editors, such as calendar, whose widget edits a model rather than the input draft.</summary>
    protected virtual void CaptureRejected() { }
    protected virtual void RestoreRejected() { }

    bool TryRead(string text, out T value, out string? error)
    {
        if (!TryParse(text, out value, out error))
            return false;
        error = Validation?.Invoke(value);
        return error is null;
    }

    protected void InputText(string value) => Input(new ChangeEventArgs { Value = value });
    protected void Input(ChangeEventArgs args)
    {
        Text = args.Value?.ToString() ?? "";
        _dirty = true;
        _rejectedText = null;
        // The parsed value is discarded; only the error is shown, and nothing is committed until a
        // commit path runs.
        TryRead(Text, out _, out var error);
        Error = error;
    }

    protected Task Commit() => Session is null ? CommitStandalone() : Session.CommitFromEditorAsync();
    async Task CommitStandalone() => await CommitDraft();
    protected async Task<bool> CommitDraft()
    {
        if (ReadOnly)
            return true;
        // An untouched editor commits successfully unless an earlier commit was rejected, in which
        // case it keeps reporting failure.
        if (!_dirty)
            return _rejectedText is null;
        if (!TryRead(Text!, out var next, out var error))
        {
            // The bad text is stashed while the visible text reverts to the accepted value, but
            // the error stays displayed.
            _publishEqual = false; _rejectedText = Text; CaptureRejected();
            Text = FormatValue(_accepted); _dirty = false; Error = error; return false;
        }
        await AcceptAsync(next); return true;
    }

    async Task AcceptAsync(T next)
    {
        _dirty = false; _rejectedText = null; Error = null;
        // Example: accepted 5 and next 5 gives changed false, so nothing is published, unless
        // PublishEvenWhenEqual(true) was called first.
        bool changed = _publishEqual || !EqualityComparer<T>.Default.Equals(next, _accepted);
        _publishEqual = false;
        if (changed) { _accepted = next; Session?.MarkChanged(); await PublishAsync(next); }
        // A controlled parent may normalize the value differently. The grid must not revert that update.
        Text = FormatValue(_accepted);
    }

    protected async Task KeyDown(KeyboardEventArgs args)
    {
        // With a session present, keys are left to the session. Keystrokes during IME composition
        // are ignored, so an Enter that confirms composed text does not commit.
        if (args.IsComposing || Session is not null) return;
        if (args.Key == "Escape") Reset();
        else if (args.Key is "Enter" or "NumpadEnter" or "Tab") await Commit();
    }
    protected async Task Blur(FocusEventArgs _)
    {
        int generation = ++_blurGeneration;
        // Allow an in-cell picker's Clear/confirm control to receive blur focus and cancel any close.
        await Task.Delay(80);
        if (_disposed || generation != _blurGeneration) return;
        // A validation-rejected draft is still pending until the user confirms or cancels the editor.
        if (!_dirty && _rejectedText is not null) return;
        // Focus that stayed inside Root, such as in an in-cell picker, keeps the editor open.
        if (await Interop.FocusInsideAsync(Root)) return;
        await Commit();
    }

    /// <summary>Commit immediate-commit controls before the DevExpress integration saves the row on focused-cell exit.</summary>
    protected async Task FocusedCommit(ChangeEventArgs _)
    {
        if (_disposed)
            return;

        // Also cancel the independent-editor blur callback; the row save must not race it with a stale failure.
        ++_blurGeneration;
        // With canBlock false, a Block policy degrades to KeepOld, so this path never refuses the
        // save.
        if (await ResolveForSaveAsync(canBlock: false))
            await Commit();
    }

    async Task<bool> ResolveForSaveAsync(bool canBlock)
    {
        // Restores the stashed draft so the save judges what the user typed, not the reverted
        // display text.
        if (!_dirty && _rejectedText is not null && !_disposed && !ReadOnly)
        {
            // DevExpress may save via parameter edits before either the input or compound editor's blur callback runs.
            Text = _rejectedText; RestoreRejected(); _dirty = true;
        }

        if (_disposed || !_dirty || ReadOnly) return true;
        ++_blurGeneration;

        // Validation runs only after a successful parse; otherwise the parse error is the one
        // reported.
        bool parsed = TryParse(Text!, out var next, out var error);
        if (parsed && (error = Validation?.Invoke(next)) is null) return true;
        var policy = InvalidOnSave;
        // KeepEntered needs a parsed value. Example: "abc" in a numeric editor set to KeepEntered
        // falls back to KeepOld and shows the warning.
        if (policy is SylanexInvalidSave.KeepEntered && !parsed) policy = SylanexInvalidSave.KeepOld;
        if (!canBlock && policy is SylanexInvalidSave.Block) policy = SylanexInvalidSave.KeepOld;

        switch (policy)
        {
            case SylanexInvalidSave.Block:
                Error = error;
                StateHasChanged();
                // The focus request is not awaited; false tells the caller to stop the save.
                _ = FocusEditorAsync(); return false;
            case SylanexInvalidSave.KeepEntered:
                await AcceptAsync(next);
                StateHasChanged(); return true;
            default: // KeepOld
                var kept = FormatValue(_accepted);
                Reset(); StateHasChanged();
                // If no snackbar service is registered, the warning is skipped. An empty or blank
                // kept value is reported as "the previous value".
                ServiceProvider.GetService<ISnackbar>()?.Add($"{Label}: {error} Kept {(string.IsNullOrWhiteSpace(kept) ? "the previous value" : kept)}.", Severity.Warning);
                return true;
        }
    }
    async Task FocusEditorAsync()
    {
        try { await Interop.FocusEditorAsync(Root); }
        catch (Exception exception) when (exception is JSException or JSDisconnectedException or InvalidOperationException or TaskCanceledException) { }
    }
    public void Dispose()
    {
        _disposed = true;
        // Bumping the generation stops any delayed blur commit from running after disposal.
        _blurGeneration++;
        Session?.Unregister(CommitDraft);
    }
    public virtual async ValueTask DisposeAsync()
    {
        Dispose();
        // The interop exists only if the Interop property was used, so it is disposed only then.
        if (_focusInterop is not null) await _focusInterop.DisposeAsync();
    }

    void Reset()
    {
        // Returns the draft to the accepted value and drops every pending state, including the
        // stashed rejected text.
        Text = FormatValue(_accepted); Error = null; _dirty = false; _rejectedText = null;
    }
}
