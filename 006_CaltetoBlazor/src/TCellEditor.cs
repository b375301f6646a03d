/*
 * Text cell editor that wraps a TEditInput, feeds it the cell's text value and routes its blur,
 * input, focus, key-down and value-change events to inherited handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Calteto.Blazor
{
    public class TCellEditor : TCellEditorBase
    {
        /// <summary>
        /// Filled by the reference capture when TEditInput renders, so ERef can be read only after
        /// this component has rendered; before that cref is null.
        /// </summary>
        private TEditInput cref;
        public override ElementReference? ERef => cref.ERef;
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<TEditInput>(0);
            // Value is taken from Context.TextValue on every render, so the input shows the
            // context's current text.
            __builder.AddComponentParameter(1, "Value", (string)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Context.TextValue));
            __builder.AddComponentParameter(2, "OnBlur", (EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs>)EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, blurred));
            __builder.AddComponentParameter(3, "OnInput", (EventCallback<ChangeEventArgs>)EventCallback.Factory.Create<ChangeEventArgs>(this, input));
            __builder.AddComponentParameter(4, "OnFocus", (EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs>)EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, focus));
            __builder.AddComponentParameter(5, "OnKeyDown", (EventCallback<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>)EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, keydown));
            __builder.AddComponentParameter(6, "ValueChanged", (EventCallback<string>)EventCallback.Factory.Create<string>(this, HandleValueChanged));
            // Runs during rendering and keeps the child instance that ERef reads from.
            __builder.AddComponentReferenceCapture(7, (__value) => {
                 cref = (TEditInput)__value;
            });
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
