using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// In-cell autocomplete. The menu does not open on focus, only when the cell opens its dropdown.
/// Tab selects the highlighted suggestion only after arrow navigation in the open menu.
///
/// CreateValue != null: the typed text is itself the value. Each text change is reported as
/// input, and Enter (without arrow navigation) closes the menu and commits the typed text.
/// CreateValue == null: commit-on-pick. A pick is reported as input and TryParse hands back the
/// last picked value.
/// </summary>
public class SylanexAutocompleteCell<T> : SylanexDropdownCellEditor<T>
{
    private T? _draft;
    private MudAutocomplete<T>? _autocomplete;
    private bool _arrowPicked;
    private string _customText = "";

    /// <summary>Maximum number of suggestions shown in the dropdown.</summary>
    [Parameter] public int MaxItems { get; set; } = 15;

    [Parameter, EditorRequired]
    public Func<string, CancellationToken, Task<IEnumerable<T>>> SearchFunc { get; set; } = null!;

    [Parameter] public Func<T, string>? ToStringFunc { get; set; }

    /// <summary>
    /// Typed-text → value projection enabling freeform entry.
    /// null (the default) = fully commit-on-pick — see the class summary.
    /// </summary>
    [Parameter] public Func<string, T>? CreateValue { get; set; }

    protected override async Task OpenDropdownAsync()
    {
        await _autocomplete!.FocusAsync();
        // The cell may be disposed while the focus call is awaited. The menu is opened only if it
        // is still alive. Focus comes first because OpenOnFocus is off.
        if (!IsDisposed) await _autocomplete.OpenMenuAsync();
    }

    protected override Task CloseDropdownAsync() => _autocomplete!.CloseMenuAsync();

    private void OnTextChanged(string? text)
    {
        // Equal text returns early, so a re-render that echoes the same text neither clears the
        // arrow flag nor reports input again. A null text counts as empty.
        if (string.Equals(_customText, text ?? "", StringComparison.Ordinal)) return;

        _arrowPicked = false; // the user is typing: stop hijacking Tab to commit
        _customText = text ?? "";

        if (CreateValue is null) return;

        // The typed text is the value: report each change as input.
        Input(new ChangeEventArgs { Value = text });
    }

    private void OnOpenChanged(bool _) => _arrowPicked = false; // fresh menu, fresh arrow test

    private async Task OnDropdownKeyDown(KeyboardEventArgs args)
    {
        if (!args.IsComposing && !args.AltKey && args.Key is "ArrowDown" or "ArrowUp")
            _arrowPicked = true;

        // This runs only in freeform mode and without arrow navigation. After arrows, Enter goes
        // on to DropdownKeyDown. Enter with any modifier or during IME composition also goes on.
        if (CreateValue is not null && !_arrowPicked && !args.IsComposing
            && args.Key is "Enter" or "NumpadEnter"
            && !args.ShiftKey && !args.AltKey && !args.CtrlKey && !args.MetaKey)
        {
            // The typed text is already held — close, and let the cell commit it as is.
            await CloseDropdownAsync();
            await Commit();
            return;
        }

        await DropdownKeyDown(args);
    }

    private string Display(T? value) => value is null ? "" : ToStringFunc?.Invoke(value) ?? value.ToString() ?? "";

    private Task OnSelected(T? value)
    {
        _draft = value;
        _customText = Display(value);

        // Report the pick as input so the cell registers a change.
        Input(new ChangeEventArgs { Value = "selected" });
        return Task.CompletedTask;
    }

    protected override string FormatValue(T? value)
    {
        _draft = value;
        _customText = Display(value);
        // The shown text comes from _customText through the Text parameter, not from this string.
        // Formatting also resets the draft to the incoming value.
        return "";
    }

    protected override bool TryParse(string text, out T? value, out string? error)
    {
        // CreateValue != null: the typed text is projected to the value. CreateValue == null:
        // commit-on-pick — the last picked _draft is the value.
        value = CreateValue is null ? _draft : CreateValue(_customText);
        error = null;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "sylanex-cell");
        __builder.AddAttribute(2, "data-sylanex-cell");
        __builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, FocusedCommit));
        __builder.AddAttribute(4, "data-sylanex-dropdown");
        __builder.AddElementReferenceCapture(5, __value => Root = __value);
        __builder.OpenComponent<MudAutocomplete<T>>(6);
        // Explicit parameters below are added after the captured attributes, so they win on a name
        // clash.
        __builder.AddMultipleAttributes(7, RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<KeyValuePair<string, object>>?>(UserAttributes));
        __builder.AddComponentParameter(8, "Placeholder", RuntimeHelpers.TypeCheck<string>(Placeholder));
        // _draft may still be default before any value or pick.
        __builder.AddComponentParameter(9, "Value", RuntimeHelpers.TypeCheck<T>(_draft!));
        __builder.AddComponentParameter(10, "Text", RuntimeHelpers.TypeCheck<string>(_customText));
        __builder.AddComponentParameter(11, "ValueChanged", RuntimeHelpers.TypeCheck<EventCallback<T>>(EventCallback.Factory.Create<T>(this, OnSelected)));
        __builder.AddComponentParameter(12, "SearchFunc", SearchFunc);
        __builder.AddComponentParameter(13, "ToStringFunc", ToStringFunc);
        __builder.AddComponentParameter(14, "ReadOnly", RuntimeHelpers.TypeCheck<bool>(ReadOnly));
        __builder.AddComponentParameter(15, "OpenOnFocus", RuntimeHelpers.TypeCheck<bool>(false));
        __builder.AddComponentParameter(16, "OnBlur", RuntimeHelpers.TypeCheck<EventCallback<FocusEventArgs>>(EventCallback.Factory.Create<FocusEventArgs>(this, Blur)));
        __builder.AddComponentParameter(17, "OnKeyDown", RuntimeHelpers.TypeCheck<EventCallback<KeyboardEventArgs>>(EventCallback.Factory.Create<KeyboardEventArgs>(this, OnDropdownKeyDown)));
        __builder.AddComponentParameter(18, "TextChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, OnTextChanged)));
        __builder.AddComponentParameter(19, "OpenChanged", RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, OnOpenChanged)));
        // Tab takes the highlighted suggestion only after ArrowUp or ArrowDown in this menu.
        // Typing or reopening the menu clears the flag.
        __builder.AddComponentParameter(20, "SelectValueOnTab", RuntimeHelpers.TypeCheck<bool>(_arrowPicked));
        __builder.AddComponentParameter(21, "RelativeWidth", RuntimeHelpers.TypeCheck<DropdownWidth>(DropdownWidth.Adaptive));
        __builder.AddComponentParameter(22, "PopoverClass", "sylanex-cell-popover");
        __builder.AddComponentParameter(23, "ShowProgressIndicator", RuntimeHelpers.TypeCheck<bool>(false));
        __builder.AddComponentParameter(24, "Immediate", RuntimeHelpers.TypeCheck<bool>(true));
        // Text is coerced only in commit-on-pick mode. In freeform mode the typed text must stay
        // as typed, because it is the value.
        __builder.AddComponentParameter(25, "CoerceText", RuntimeHelpers.TypeCheck<bool>(CreateValue is null));
        // Value is not coerced, so typing does not replace the held value until a pick or a
        // commit.
        __builder.AddComponentParameter(26, "CoerceValue", RuntimeHelpers.TypeCheck<bool>(false));
        __builder.AddComponentParameter(27, "MaxItems", RuntimeHelpers.TypeCheck<int?>(MaxItems));
        __builder.AddComponentParameter(28, "Adornment", RuntimeHelpers.TypeCheck<Adornment>(Adornment.None));
        __builder.AddComponentParameter(29, "Variant", RuntimeHelpers.TypeCheck<Variant>(Variant.Text));
        __builder.AddComponentParameter(30, "Margin", RuntimeHelpers.TypeCheck<Margin>(Margin.Dense));
        __builder.AddComponentParameter(31, "aria-label", Label);
        __builder.AddComponentReferenceCapture(32, __value => _autocomplete = (MudAutocomplete<T>)__value);
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
