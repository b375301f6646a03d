/*
 * Declares font size and style choices for cells and the contract for one grid cell. A cell links
 * an item, row and column, exposes its context, and can activate an editor and end editing.
 */
using System;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Calteto.Blazor
{
    public enum CellFontSize { Small, Regular, Large }

    public enum CellFontType { Regular, Bold, Italic, BoldItalic }

    public interface ITCell : IDisposable
    {
        TEditColumn Column { get; set; }

        ICellContext Context { get; }

        bool IsReadOnly { get; set; }

        object Item { get; }

        IViewRow Row { get; set; }

        bool IsEditing { get; }

        Task ActivateEditor();

        void EndEdit(bool commit);

        ICellContext GetContext();

        void UpdateState(object item);

        Task<bool> FocusedWithin();
        CaltetoJsInterop jsi { get; }
    }
}
