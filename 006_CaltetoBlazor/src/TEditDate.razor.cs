/*
 * Renders the date editor as a TEditDropdown with a TEditInput for typed text and a TEditCalendar
 * popup. Typed text goes through HandleValueChanged, and calendar picks go through the DateValue
 * setter. Each child is given Value or DateValue on render, so an edit in one view shows up in the
 * other. Captured references give keydown access to the input and the calendar.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{
    public partial class TEditDate
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TEditDropdown>(0);
            builder.AddComponentParameter(1, "IsOpen", IsOpen);
            builder.AddComponentParameter(2, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, IsOpenChanged));
            builder.AddComponentParameter(3, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keydown));
            builder.AddAttribute(4, "Content", (RenderFragment<ICellContext>)(context => content =>
            {
                content.OpenComponent<TEditInput>(5);
                content.AddComponentParameter(6, "Value", Value);
                content.AddComponentParameter(7, "OnFocus", EventCallback.Factory.Create<FocusEventArgs>(this, focus));
                content.AddComponentParameter(8, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, blurred));
                // Routed through HandleValueChanged so typed text is parsed into DateValue before
                // the base handling runs.
                content.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
                content.AddComponentReferenceCapture(10, reference => { tinput = (TEditInput)reference; });
                content.CloseComponent();
            }));
            builder.AddAttribute(11, "DropdownContent", (RenderFragment<ICellContext>)(context => dropdown =>
            {
                dropdown.OpenComponent<TEditCalendar>(12);
                dropdown.AddComponentParameter(13, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, blurred));
                // Set because the editor's keydown forwards each key to the calendar through
                // ProcessKeyDown.
                dropdown.AddComponentParameter(14, "IgnoreKeyDown", true);
                dropdown.AddComponentParameter(15, "Value", DateValue);
                // A picked date goes through the DateValue setter, which also rewrites the text.
                dropdown.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { DateValue = value; }));
                dropdown.AddComponentReferenceCapture(17, reference => { tcalendar = (TEditCalendar)reference; });
                dropdown.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(18, reference => { tpopup = (TEditDropdown)reference; });
            builder.CloseComponent();
        }
    }
}
