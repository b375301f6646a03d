/*
 * Cell editor that wraps an auto-complete text box and reads and writes the pending value through
 * Context.TempValue. The search callback is passed straight to the inner TEditAuto. Tab and Escape
 * end the edit through Context.EndEdit with true or false, and any other key goes to the base
 * handler.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Calteto.Blazor.Tools;

namespace Calteto.Blazor;

public class TCellAutoEditor : TCellEditorBase
{
    /// <summary>
    /// The default search returns no suggestions, so without a callback the editor acts as a plain
    /// text box.
    /// </summary>
    [Parameter]
    public Func<String, Task<IEnumerable<Object>>> SearchFunc { get; set; }
        = (s) => Task.FromResult(Enumerable.Empty<Object>());

    TEditAuto editor;

    /// <summary>
    /// A null TempValue is shown as an empty string. Writing stores the string itself, which
    /// replaces any object picked earlier.
    /// </summary>
    private String TempText
    {
        get => Context.TempValue?.ToString() ?? String.Empty;
        set => Context.TempValue = value;
    }

    private void ValueSelected(Object value)
    {
        Context.TempValue = value;
    }

    private void HandleTextChanged(String text)
    {
        Context.TempValue = text;
    }

    protected override void keydown(KeyboardEventArgs args)
    {
        if (args.Key == "Tab")
        {
            Context.EndEdit(true);
        }
        else if (args.Key == "Escape")
        {
            Context.EndEdit(false);
        }
        else
        {
            base.keydown(args);
        }
    }

    protected override async Task focus(FocusEventArgs e)
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TEditAuto>(0);
        __builder.AddComponentParameter(1, "Value", TempText);
        __builder.AddComponentParameter(2, "SearchFunc", SearchFunc);
        __builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<String>(this, HandleValueChanged));
        __builder.AddComponentParameter(4, "OnBlur", EventCallback.Factory.Create(this, (FocusEventArgs __arg0) => blurred(__arg0)));
        __builder.AddComponentReferenceCapture(5, __value => editor = (TEditAuto)__value);
        __builder.CloseComponent();
    }
}
