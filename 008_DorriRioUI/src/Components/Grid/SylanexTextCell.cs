/*
 * Edits a plain string cell through a MudTextField, mapping text to value one to one. FormatValue
 * turns null into empty text, and TryParse returns the text unchanged and never reports an error.
 * The field's value changes go to InputText, its blur and key events go to the base editor's Blur
 * and KeyDown, and change events bubbling to the wrapper go to FocusedCommit. When the editor has
 * an Error, the field is flagged invalid and an alert span with that message is rendered after it,
 * linked through ErrorId.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// A text cell: a MudTextField, dressed to sit in a grid row.
/// </summary>
/// <remarks>
/// Immediate is on so the field and the grid row's text show the same thing while the cell is
/// open.
/// </remarks>
public class SylanexTextCell : SylanexCellEditor<string>
{
    /// <summary>
    /// The field's control size.
    /// </summary>
    [Parameter] public InputSizing Sizing { get; set; }

    /// <summary>
    /// How many lines the field shows.
    /// </summary>
    [Parameter] public int Lines { get; set; } = 1;

    /// <summary>
    /// Null maps to empty text, so in the field a null value cannot be told apart from an empty
    /// string.
    /// </summary>
    protected override string FormatValue(string? value) => value ?? "";

    protected override bool TryParse(string? text, out string value, out string? error)
    {
        // Any text is accepted, so parsing never sets an Error here; the null-forgiving operator
        // only silences the compiler, and a null text is passed on as null.
        value = text!;
        error = null;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "sylanex-cell");
        __builder.AddAttribute(2, "data-sylanex-cell");
        __builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, FocusedCommit));
        __builder.AddElementReferenceCapture(4, (__value) => { Root = __value; });
        __builder.OpenComponent<MudTextField<string>>(5);
        __builder.AddMultipleAttributes(6, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, object>>>(UserAttributes));
        __builder.AddComponentParameter(7, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Text));
        __builder.AddComponentParameter(8, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, InputText)));
        // Immediate makes ValueChanged fire on each keystroke instead of on change, so InputText
        // sees every edit while the cell is open.
        __builder.AddComponentParameter(9, "Immediate", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(10, "OnBlur", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<FocusEventArgs>>(EventCallback.Factory.Create<FocusEventArgs>(this, Blur)));
        __builder.AddComponentParameter(11, "OnKeyDown", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<KeyboardEventArgs>>(EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDown)));
        __builder.AddComponentParameter(12, "ReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ReadOnly));
        // Error, aria-invalid and aria-describedby all follow the same null check on Error, so
        // they always switch on and off together.
        __builder.AddComponentParameter(13, "Error", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Error != null));
        __builder.AddComponentParameter(14, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Text));
        __builder.AddComponentParameter(15, "Margin", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Margin>(Margin.Dense));
        __builder.AddComponentParameter(16, "Lines", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(Lines));
        __builder.AddComponentParameter(17, "Sizing", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<InputSizing>(Sizing));
        __builder.AddComponentParameter(18, "aria-label", Label);
        __builder.AddComponentParameter(19, "aria-invalid", Error == null ? "false" : "true");
        // The describedby id is set only when the span carrying that id is rendered below, so it
        // never refers to an element that is not on the page.
        __builder.AddComponentParameter(20, "aria-describedby", Error == null ? null : ErrorId);
        __builder.AddComponentParameter(21, "Placeholder", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Placeholder));
        __builder.CloseComponent();
        if (Error != null)
        {
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "id", ErrorId);
            __builder.AddAttribute(24, "class", "sylanex-cell-error");
            __builder.AddAttribute(25, "role", "alert");
            __builder.AddContent(26, Error);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
