/*
 * Text input editor that binds the inherited Value string to an HTML input. Blur, focus and
 * keydown events go to the base editor handlers. BindOnInput chooses when Value updates: on every
 * keystroke, or only when the browser raises change on commit or when leaving the field. The
 * element reference is kept in _eref in both cases.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor;

public class TEditInput : TEditorBase, ITEditor
{
    [Parameter]
    public Boolean BindOnInput { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Both branches build one input but use separate sequence numbers (0–8 and 9–18). Because
        // of this, a change of BindOnInput makes the renderer replace the element rather than
        // patch attributes across the branches.
        if (BindOnInput)
        {
            __builder.OpenElement(0, "input");
            __builder.AddAttribute(1, "type", "text");
            __builder.AddAttribute(2, "class", (object)BuiltClass);
            __builder.AddAttribute(3, "onblur", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Func<FocusEventArgs, Task>(blurred)));
            __builder.AddAttribute(4, "onfocus", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Func<FocusEventArgs, Task>(focus)));
            __builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, new Func<KeyboardEventArgs, Task>(keydown)));
            __builder.AddAttribute(6, "value", BindConverter.FormatValue(Value, null));
            // Here oninput carries the binder, so Value changes as the user types, and the base
            // input handler is not attached.
            __builder.AddAttribute(7, "oninput", EventCallback.Factory.CreateBinder<String>((IHandleEvent)this, __value => Value = __value, Value, null));
            // Marks value as the attribute that the bound event updates. The renderer then tracks
            // the browser-side change and does not treat it as stale.
            __builder.SetUpdatesAttributeName("value");
            __builder.AddElementReferenceCapture(8, __value => _eref = __value);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(9, "input");
            __builder.AddAttribute(10, "type", "text");
            __builder.AddAttribute(11, "class", (object)BuiltClass);
            __builder.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Func<FocusEventArgs, Task>(blurred)));
            __builder.AddAttribute(13, "onfocus", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Func<FocusEventArgs, Task>(focus)));
            __builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, new Func<KeyboardEventArgs, Task>(keydown)));
            // In this branch oninput goes to the base input handler, while Value itself only
            // updates on change.
            __builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>((object)this, new Func<ChangeEventArgs, Task>(input)));
            __builder.AddAttribute(16, "value", BindConverter.FormatValue(Value, null));
            __builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder<String>((IHandleEvent)this, __value => Value = __value, Value, null));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddElementReferenceCapture(18, __value => _eref = __value);
            __builder.CloseElement();
        }
    }
}
