/*
 * Edits a nullable decimal in a grid cell as text. FormatValue turns the value into display text,
 * and TryParse turns typed text back into a value or an error message. BuildRenderTree draws a
 * MudBlazor text field bound to the inherited Text, routing its input, blur and key events, plus a
 * change event on the wrapper div, to inherited handlers. When Error is set, the field is flagged
 * invalid and a span with ErrorId shows the message.
 */
using System;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>Nullable-decimal cell editor — empty text clears to null.</summary>
public class SylanexNullableNumberCell : SylanexCellEditor<decimal?>
{
    /// <summary>
    /// Null shows as empty text; without a Format, "N2" gives two decimals with group separators in
    /// Culture, so 1234.5 becomes "1,234.50" under an en-US culture.
    /// </summary>
    protected override string FormatValue(decimal? value) => value?.ToString(Format ?? "N2", Culture) ?? "";

    protected override bool TryParse(string text, out decimal? value, out string? error)
    {
        value = null;
        error = null;
        // Empty or whitespace-only text succeeds with a null value, so clearing the field is a
        // valid edit rather than an error.
        if (string.IsNullOrWhiteSpace(text))
        {
            return true;
        }
        // Currency style accepts the culture's currency symbol, group separators, surrounding
        // whitespace and parentheses for negatives, so "(1,234.50)" parses to -1234.50 under
        // en-US.
        if (!decimal.TryParse(text, NumberStyles.Currency, Culture, out var parsed))
        {
            error = "Enter a valid number.";
            return false;
        }
        value = parsed;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var hasError = Error != null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sylanex-cell");
        builder.AddAttribute(2, "data-sylanex-cell");
        builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, FocusedCommit));
        builder.AddElementReferenceCapture(4, element => Root = element);

        builder.OpenComponent<MudTextField<string>>(5);
        builder.AddMultipleAttributes(6, UserAttributes);
        builder.AddComponentParameter(7, "Value", Text);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, InputText));
        builder.AddComponentParameter(9, "Immediate", true);
        builder.AddComponentParameter(10, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, Blur));
        builder.AddComponentParameter(11, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDown));
        builder.AddComponentParameter(12, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(13, "Error", hasError);
        builder.AddComponentParameter(14, "Variant", Variant.Text);
        builder.AddComponentParameter(15, "Margin", Margin.Dense);
        builder.AddComponentParameter(16, "aria-label", Label);
        builder.AddComponentParameter(17, "aria-invalid", hasError ? "true" : "false");
        builder.AddComponentParameter(18, "aria-describedby", hasError ? ErrorId : null);
        builder.AddComponentParameter(19, "Placeholder", Placeholder);
        builder.CloseComponent();

        if (hasError)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "id", ErrorId);
            builder.AddAttribute(22, "class", "sylanex-cell-error");
            builder.AddAttribute(23, "role", "alert");
            builder.AddContent(24, Error);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
