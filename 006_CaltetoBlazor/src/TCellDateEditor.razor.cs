/*
 * Cell editor that wraps a date picker fed from Context.TempValue. The stored value may be a
 * DateTime or a string. TempDate turns either one into a nullable date for the picker, and a
 * picked date is written back as DateTime?. Tab commits and Escape cancels through
 * Context.EndEdit.
 */
using Microsoft.AspNetCore.Components.Web;

using Calteto.Blazor.Tools;

namespace Calteto.Blazor;

public class TCellDateEditor : TCellEditorBase
{
    private DateTime? TempDate
    {
        // A DateTime passes through unchanged. A string is parsed with DateTime.TryParse under the
        // current culture. An unparsable string, such as "not a date", or any other type gives
        // null, which shows an empty picker.
        get => Context.TempValue switch
        {
            DateTime dt => dt,
            String dt => DateTime.TryParse(dt, out var date) ? date : null,
            _ => null
        };
        set => Context.TempValue = value;
    }

    private void ValueSelected(DateTime? value)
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

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Calteto.Blazor.TEditDate>(0);
        __builder.AddComponentParameter(1, "DateValue", TempDate);
        __builder.AddComponentParameter(2, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, this.blurred));
        __builder.AddComponentParameter(3, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, this.input));
        __builder.AddComponentParameter(4, "OnFocus", EventCallback.Factory.Create<FocusEventArgs>(this, this.focus));
        __builder.AddComponentParameter(5, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, this.keydown));
        // Picked dates go through ValueSelected, which stores the nullable date. Clearing the
        // picker therefore leaves null in TempValue.
        __builder.AddComponentParameter(6, "DateValueChanged", EventCallback.Factory.Create<DateTime?>(this, ValueSelected));
        __builder.AddComponentReferenceCapture(7, __value => _cref = (Calteto.Blazor.TEditDate)__value);
        __builder.CloseComponent();
    }
}
