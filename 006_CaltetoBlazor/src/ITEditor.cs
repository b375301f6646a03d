using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{
    /// <summary>
    /// The contract every cell editor meets so the cell can bind its value, focus it and react to
    /// its key and focus events.
    /// </summary>
    public interface ITEditor
    {
        /// <summary>
        /// INllable ElementReference to an underlying element for this editor.
        /// </summary>
        ElementReference? ERef { get; }
        /// <summary>
        /// To implement two way binding. Just pass through the "Value" property to some element 
        /// in the editor html code. Its critical that the editor is a plain component, w/o an <EditForm>
        /// tag to protect a form state. If an EditForm is required, the editor should implement
        /// an "OnChange" event that gets bound to something on the <EditForm> tag to either calculate the
        /// Value or to update the value in some other way.
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// To implement two way binding. Just pass through the ValueChanged Event to some element 
        /// in the editor html code. Its critical that the editor is a plain component, w/o an <EditForm>
        /// tag to protect a form state. If an EditForm is required, the editor should implement
        /// an "OnChange" event that gets bound to something on the <EditForm> tag to either calculate the
        /// Value or to update the value in some other way.
        /// </summary>
        EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// Raised on each keystroke, unlike ValueChanged, which fires once the value has changed.
        /// </summary>
        EventCallback<ChangeEventArgs> OnInput { get; set; }

        /// <summary>
        /// The cell uses blur and keydown events to decide when to end or commit the edit.
        /// </summary>
        EventCallback<FocusEventArgs> OnBlur { get; set; }

        EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

        EventCallback<FocusEventArgs> OnFocus { get; set; }

        /// <summary>
        /// When true, the editor applies its built-in CSS class as well as the one given in Class.
        /// </summary>
        bool UseDefaultClass { get; set; }

        /// <summary>
        /// CSS Class to associate with the editor
        /// </summary>
        string Class { get; set; }


    }
}
