/*
 * Renders the wrapper div with its id, its focus, blur and key handlers, and a captured element
 * reference. Inside are a span for Content and a div for DropdownContent, whose class comes from
 * DropDownClass.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{
    public partial class TEditDropdown
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", id1);
            builder.AddAttribute(2, "class", "teditdropdown");
            builder.AddAttribute(3, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, dofocus));
            builder.AddAttribute(4, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, doblur));
            builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, dokeydown));
            // A tabindex of -1 lets the div take focus from script or a click without joining the
            // Tab order.
            builder.AddAttribute(6, "tabindex", "-1");
            // A marker attribute with no value, like the ones on the span and the inner div.
            builder.AddAttribute(7, "teditdropdown");
            builder.AddElementReferenceCapture(8, reference => { elemref = reference; });

            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "teditdropdown-content");
            // Either fragment may be unset, and the matching element is then rendered empty.
            if (Content != null)
                builder.AddContent(11, Content(Context));
            builder.CloseElement();

            builder.AddMarkupContent(12, "\r\n\r\n    ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", DropDownClass);
            builder.AddAttribute(15, "teditdropdown-dropdown");
            if (DropdownContent != null)
                builder.AddContent(16, DropdownContent(Context));
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
