/*
 * Offers a dropdown for an optional extra-price type: an empty entry for no type, followed by
 * Accepted, Not Accepted and Credit. It passes the current Value down to the select and forwards
 * each change straight to the parent's ValueChanged callback, so the parent owns the value.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Dorririo.UI.Components
{
    public class ExtraPriceTypePicker : ComponentBase
    {
        [Parameter] public ExtraPriceType? Value { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public EventCallback<ExtraPriceType?> ValueChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<ExtraPriceType?>>(0);
            builder.AddComponentParameter(1, "Class", Class);
            builder.AddComponentParameter(2, "Value", Value);
            // Wraps the parent's callback with this component as the receiver, so a change
            // re-renders this picker after the parent handles it.
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<ExtraPriceType?>(this, ValueChanged));
            builder.AddComponentParameter(4, "Margin", Margin.Dense);
            builder.AddComponentParameter(5, "RelativeWidth", DropdownWidth.Adaptive);
            // A CSS class applied to the dropdown popover, which allows styling it separately from
            // the select itself.
            builder.AddComponentParameter(6, "PopoverClass", "sylanex-cell-popover");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(items =>
            {
                // This item has a null value and no text, so choosing it clears the type and
                // reports null to the parent.
                items.OpenComponent<MudSelectItem<ExtraPriceType?>>(8);
                items.AddComponentParameter(9, "Value", null);
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<ExtraPriceType?>>(11);
                items.AddComponentParameter(12, "Value", (ExtraPriceType?)ExtraPriceType.ACCEPTED);
                items.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "Accepted")));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<ExtraPriceType?>>(16);
                items.AddComponentParameter(17, "Value", (ExtraPriceType?)ExtraPriceType.NOTACCEPTED);
                items.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(19, "Not Accepted")));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<ExtraPriceType?>>(21);
                items.AddComponentParameter(22, "Value", (ExtraPriceType?)ExtraPriceType.CREDIT);
                items.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, "Credit")));
                items.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
