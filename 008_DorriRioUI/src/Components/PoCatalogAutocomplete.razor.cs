using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components;
/// <summary>
/// PO number typeahead that keeps typed text. MudAutocomplete drops typed text that
/// matches no suggestion on Enter, so this component commits the typed text on a plain
/// Enter when no suggestion was arrow-highlighted, and on blur. An arrow-highlighted
/// suggestion still commits as a pick. A typed value is held locally until the parent's
/// Value matches it, so a re-render cannot clobber it.
/// </summary>
public class PoCatalogAutocomplete : ComponentBase
{
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public Func<string?, CancellationToken, Task<IEnumerable<string>>>? SearchFunc { get; set; }

    private MudAutocomplete<string?>? _auto;
    // The text the user has typed or picked.
    private string? _text;
    private string? _syncedValue; // the Value this control last emitted or observed from the parent
    private bool _arrowPick;

    /// <summary>Adopt the parent's Value only when it differs from the one last emitted or observed.</summary>
    protected override void OnParametersSet()
    {
        // Ordinal comparison: a parent echoing back the value this control emitted is ignored, so
        // locally typed text is not overwritten on re-render.
        if (string.Equals(Value, _syncedValue, System.StringComparison.Ordinal))
            return; // unchanged, or the value this control emitted
        _syncedValue = Value;
        _text = Value;
        _arrowPick = false;
    }
    /// <summary>
    /// Null text is stored as empty so a later commit compares against a concrete string.
    /// </summary>
    private Task OnTextChanged(string? text) { _text = text ?? string.Empty; return Task.CompletedTask; }

    private async Task OnValueChanged(string? value)
    {
        _text = value;
        // Recording the emitted value first lets OnParametersSet recognise the parent's echo and
        // skip it.
        _syncedValue = value; // the value just handed to the parent
        _arrowPick = false;
        await ValueChanged.InvokeAsync(value);
    }

    /// <summary>Blur commits typed text the way Enter does.</summary>
    private Task CommitOnBlur(FocusEventArgs _) => CommitPending();
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown":
            case "ArrowUp":
                // Arrow navigation means a suggestion may be highlighted, so the next Enter is
                // left to MudAutocomplete as a pick.
                _arrowPick = true;
                return;
            case "Backspace":
            case "Delete":
                _arrowPick = false;
                break;
            default:
                // Single-character keys are typed text; longer names like Tab or Shift leave the
                // highlight state unchanged.
                if (e.Key.Length == 1) _arrowPick = false; // a fresh typed character, not a navigation key
                break;
        }

        if (!PoCatalogEnter.CommitTypedText(_arrowPick, e.Key, e.ShiftKey, e.AltKey, e.CtrlKey, e.MetaKey))
            return;

        // Menu closes after committing so the suggestion list does not reopen over the committed
        // value.
        await CommitPending();
        if (_auto != null)
            await _auto.CloseMenuAsync();
    }

    /// <summary>Emit the typed text, but only when it differs from the value last synced.</summary>
    private async Task CommitPending()
    {
        string? commit = PoCatalogEnter.TextToCommit(_syncedValue, _text);
        // Null means the text equals the synced value, so blur or Enter on unchanged text raises
        // no ValueChanged.
        if (commit == null)
            return;
        _text = commit;
        // Set before invoking the callback so the parameter round-trip is seen as this control's
        // own value.
        _syncedValue = commit;
        _arrowPick = false;
        await ValueChanged.InvokeAsync(commit);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<string?>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string?>(this, OnValueChanged));
        builder.AddComponentParameter(3, "TextChanged", EventCallback.Factory.Create<string?>(this, OnTextChanged));
        builder.AddComponentParameter(4, "SearchFunc", SearchFunc);
        builder.AddComponentParameter(5, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, CommitOnBlur));
        builder.AddComponentParameter(6, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddComponentParameter(7, "data-sc-typed-enter", "true");
        builder.AddComponentParameter(8, "Dense", true);
        builder.AddComponentParameter(9, "Margin", Margin.Dense);
        builder.AddComponentParameter(10, "Variant", Variant.Text);
        // Immediate off plus no coercion keeps MudAutocomplete from replacing typed text that
        // matches no suggestion; the commit happens here on Enter or blur instead.
        builder.AddComponentParameter(11, "Immediate", false);
        builder.AddComponentParameter(12, "CoerceValue", false);
        builder.AddComponentParameter(13, "CoerceText", false);
        builder.AddComponentParameter(14, "ShowProgressIndicator", false);
        builder.AddComponentParameter(15, "Adornment", Adornment.None);
        builder.AddComponentParameter(16, "MaxItems", (int?)25);
        // Captured so OnKeyDown can close the menu; it stays null until the first render.
        builder.AddComponentReferenceCapture(17, component => _auto = (MudAutocomplete<string?>)component);
        builder.CloseComponent();
    }
}
