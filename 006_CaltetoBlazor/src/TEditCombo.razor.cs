/*
 * Renders the combo as a TEditDropdown whose visible part is a TEditInput and whose popup is a
 * TEditList of Items. Input text, focus, blur, list selection and keys are all routed back to the
 * combo's handlers. References to the input, list and dropdown are captured so the code-behind can
 * drive them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{
    public partial class TEditCombo : TEditorPopupBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TEditDropdown>(0);
            builder.AddComponentParameter(1, "IsOpen", IsOpen);
            builder.AddComponentParameter(2, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, IsOpenChanged));
            // Keys are handled at the dropdown wrapper, which encloses both the input and the
            // list, and go from there to keydown.
            builder.AddComponentParameter(3, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keydown));
            builder.AddAttribute(4, "Content", (RenderFragment<ICellContext>)(context => content =>
            {
                content.OpenComponent<TEditInput>(5);
                content.AddComponentParameter(6, "OnFocus", EventCallback.Factory.Create<FocusEventArgs>(this, focus));
                content.AddComponentParameter(7, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, blurred));
                content.AddComponentParameter(8, "BindOnInput", true);
                content.AddComponentParameter(9, "Value", Value);
                content.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Value = value; }));
                content.AddComponentReferenceCapture(11, reference => { tinput = (TEditInput)reference; });
                content.CloseComponent();
            }));
            builder.AddAttribute(12, "DropdownContent", (RenderFragment<ICellContext>)(context => dropdown =>
            {
                dropdown.OpenComponent<TEditList>(13);
                dropdown.AddComponentParameter(14, "Items", Items);
                dropdown.AddComponentParameter(15, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, blurred));
                dropdown.AddComponentParameter(16, "ProcessKeyDown", false);
                dropdown.AddComponentParameter(17, "SelectedItem", SelectedValue);
                // Picking an item goes through the SelectedValue setter, which updates Value and
                // raises SelectedValueChanged.
                dropdown.AddComponentParameter(18, "SelectedItemChanged", EventCallback.Factory.Create<object>(this, value => { SelectedValue = value; }));
                dropdown.AddAttribute(19, "ItemTemplate", (RenderFragment<object>)(item => template =>
                {
                    // Each row shows StringFunc's text when it is given, otherwise the item itself
                    // as content. This is the same text that ToString produces for matching.
                    if (StringFunc != null)
                    {
                        template.OpenElement(20, "div");
                        template.AddContent(21, StringFunc(item));
                        template.CloseElement();
                    }
                    else
                    {
                        template.OpenElement(22, "div");
                        template.AddContent(23, item);
                        template.CloseElement();
                    }
                }));
                // Stores the list in tlist, which keydown uses for arrow navigation. The field
                // holds null until the first render captures it.
                dropdown.AddComponentReferenceCapture(24, reference => { tlist = (TEditList)reference; });
                dropdown.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(25, reference => { tpopup = (TEditDropdown)reference; });
            builder.CloseComponent();
        }
    }
}
