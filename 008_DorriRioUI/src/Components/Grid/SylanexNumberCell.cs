/*
 * Edits a non-nullable decimal as text, with an optional percent display, an int-range check and
 * optional Min/Max bounds. FormatValue and TryParse convert between value and text using Culture.
 * TryParse also sets the error message that BuildRenderTree shows under the MudBlazor text field.
 * The render layout matches the nullable editor, with events routed to inherited handlers.
 */
using System;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Decimal cell editor. Percent mode shows the culture's percent symbol and accepts it as an
/// optional trailing suffix when parsing.
/// </summary>
public class SylanexNumberCell : SylanexCellEditor<decimal>
{
    [Parameter] public bool Percent { get; set; }
    [Parameter] public decimal? Min { get; set; }
    [Parameter] public decimal? Max { get; set; }
    /// <summary>Backing column is int: values outside the 32-bit range are rejected at parse.</summary>
    [Parameter] public bool IntBacked { get; set; }

    /// <summary>
    /// Percent mode appends the symbol without scaling, because "0.0" is not a percent format: 12.5
    /// shows as "12.5%", not "1250%". The symbol is appended even when a custom Format is given.
    /// </summary>
    protected override string FormatValue(decimal value) =>
        value.ToString(Format ?? (Percent ? "0.0" : "N2"), Culture)
        + (Percent ? Culture.NumberFormat.PercentSymbol : "");

    protected override bool TryParse(string text, out decimal value, out string? error)
    {
        var s = text.Trim();
        var symbol = Culture.NumberFormat.PercentSymbol;
        // Only one trailing symbol is stripped, by ordinal match, and the spaces before it are
        // trimmed: "12.5 %" becomes "12.5", which parses to 12.5 rather than 0.125.
        if (Percent && s.EndsWith(symbol, StringComparison.Ordinal))
        {
            s = s[..^symbol.Length].TrimEnd();
        }

        // Number style rejects a currency symbol in percent mode; Currency style also allows the
        // symbol and parenthesised negatives.
        var style = Percent ? NumberStyles.Number : NumberStyles.Currency;
        // Empty text fails here, so unlike the nullable editor this cell cannot be cleared.
        if (!decimal.TryParse(s, style, Culture, out value))
        {
            error = "Enter a valid number.";
            return false;
        }
        // The int check runs before the bounds check, so 3,000,000,000 gets the whole-number
        // message even when a smaller Max would also reject it.
        if (IntBacked && (value < int.MinValue || value > int.MaxValue))
        {
            error = "Enter a whole number from -2,147,483,648 to 2,147,483,647.";
            return false;
        }
        // Bounds are inclusive. A missing bound prints as an infinity sign, so Min 0 with no Max
        // yields "between 0 and ∞".
        if ((Min is { } min && value < min) || (Max is { } max && value > max))
        {
            error = $"Enter a number between {Min?.ToString(Culture) ?? "−∞"} and {Max?.ToString(Culture) ?? "∞"}.";
            return false;
        }
        error = null;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // One flag drives Error, aria-invalid, aria-describedby and the error span together, so
        // the described-by id only points at a span that exists.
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
