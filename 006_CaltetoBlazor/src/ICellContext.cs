using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.ComponentModel;

namespace Calteto.Blazor
{
    /// <summary>
    /// Per-cell state shared by the cell, its column and its editor, covering the displayed value,
    /// the pending edit value and the editing status.
    /// </summary>
    public interface ICellContext : IDisposable
    {
        /// <summary>
        /// The current cell value
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Formatted value of the cell (only the first time set), which gets the output of ToStringFunc for this cell when it is first set.
        /// </summary>
        object FormattedValue { get; }
        /// <summary>
        /// The cell value as text, as the editor displays it.
        /// </summary>
        string TextValue { get; }

        /// <summary>
        /// The value of the cell that is potentially being edited. 
        /// </summary>
        object TempValue { get; set; }

        ITCell Cell { get; set; }

        bool IsHeader { get; }

        bool IsFooter { get; }

        bool IsEditing { get; }

        /// <summary>
        /// Sets a class on the enclosing table cell (td) to the given value.
        /// </summary>
        string Class { get; set; }

        TEditColumn Column { get; set; }

        ComponentBase compref { get; set; }

        /// <summary>
        /// Receive notification that the value has changed.
        /// </summary>
        Action<object> ValueChanged { get; set; }

        ListSortDirection? SortDirection { get; }

        Task Activate(ElementReference eref);

        void blurred(FocusEventArgs e);

        /// <summary>
        /// Moves TempValue into Value.
        /// </summary>
        void CommitValue();

        Task Focus(ElementReference eref);
        void HandleValueChanged(object val);

        /// <summary>
        /// An implementation of a function that takes a string and returns another object that can
        /// be set as a CellContext.Value. This is typically used for numbers or other CellContext.Values
        /// that cannot be directly set, requiring a translation from the string value. 
        /// 
        /// Called when either receiving or sending back notification from a TEditor when the value has changed there.
        /// </summary>
        Func<object, object> FromStringFunc { get; set; }

        /// <summary>
        /// Reciprocal of FromStringFunc
        /// </summary>
        Func<object, string> ToStringFunc { get; set; }
        /// <summary>
        /// With commit false the pending TempValue is discarded, and with true it is committed.
        /// </summary>
        void EndEdit(bool commit);

        /// <summary>
        /// Copies this context for another column.
        /// </summary>
        public ICellContext Clone(TEditColumn col);

        public void keydown(KeyboardEventArgs e);
    }

}
