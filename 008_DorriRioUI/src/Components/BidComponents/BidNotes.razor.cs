/*
 * Shows the notes of the cascaded bid view model as a toolbar with add and delete buttons above a
 * single-selection data grid, with a loading text while the notes list is null. The component
 * subscribes to the view model's OnChange in OnInitialized and unsubscribes in Dispose, and routes
 * each notification through InvokeAsync so that a change raised off the render thread still
 * re-renders. The buttons forward to the view model's NewNote and DeleteNote. The grid writes the
 * clicked row back to VM.CurrentNote, and that property then decides whether delete is enabled and
 * which row is highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.BidComponents
{
    public class BidNotes : ComponentBase, IDisposable
    {
        /// <summary>
        /// Raw SVG path markup, passed as the Icon parameter of the add button.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Supplied by an ancestor's cascading value and dereferenced in OnInitialized, so a
        /// BidsViewModel must be cascaded above this component.
        /// </summary>
        [CascadingParameter]
        public required BidsViewModel VM { get; set; }

        protected override void OnInitialized()
        {
            // Pairs with the removal in Dispose; without that removal the view model's event would
            // keep referencing this component after it leaves the page.
            VM.OnChange += OnVMChanged;
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, because OnChange may be
        /// raised from a thread that is not the component's.
        /// </summary>
        private void OnVMChanged() => InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            VM.OnChange -= OnVMChanged;
        }

        private void NewNote()
        {
            VM.NewNote();
        }

        private void DeleteNote()
        {
            VM.DeleteNote();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null list is treated as still loading; an empty list falls through and renders the
            // toolbar and an empty grid.
            if (VM.Notes == null)
            {
                builder.OpenComponent<MudText>(0);
                builder.AddAttribute(1, "Typo", Typo.body2);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, "Loading...")));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudStack>(4);
            builder.AddAttribute(5, "Class", "pa-2");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudToolBar>(7);
                stack.AddAttribute(8, "Dense", true);
                stack.AddAttribute(9, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudIconButton>(10);
                    toolbar.AddAttribute(11, "Icon", AddIcon);
                    toolbar.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewNote));
                    toolbar.AddAttribute(13, "Title", "New Note");
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudIconButton>(15);
                    toolbar.AddAttribute(16, "Icon", DeleteIcon);
                    // Delete stays disabled until a row is selected, so DeleteNote is only
                    // reachable from the button while a current note exists.
                    toolbar.AddAttribute(17, "Disabled", VM.CurrentNote == null);
                    toolbar.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteNote));
                    toolbar.AddAttribute(19, "Title", "Delete Selected");
                    toolbar.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<SylanexDataGrid<bidNote>>(21);
                stack.AddAttribute(22, "Items", VM.Notes);
                stack.AddAttribute(23, "CurrentItem", VM.CurrentNote);
                // Clicking a row stores it in VM.CurrentNote; the grid's CurrentItem and the row
                // highlight read the same property on the next render.
                stack.AddAttribute(24, "CurrentItemChanged", EventCallback.Factory.Create<bidNote>(this, n => VM.CurrentNote = n));
                // The highlight function is built from the current note captured at render time,
                // so it updates only when this component re-renders, for example after OnChange.
                stack.AddAttribute(25, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<bidNote>(VM.CurrentNote));
                stack.AddAttribute(26, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<PropertyColumn<bidNote, DateTime?>>(27);
                    columns.AddAttribute(28, "Property", (Expression<Func<bidNote, DateTime?>>)(n => n.createdOn));
                    columns.AddAttribute(29, "Title", "Date");
                    // The standard "g" pattern shows the date with a short time in the current
                    // culture; a null createdOn leaves the cell empty.
                    columns.AddAttribute(30, "Format", "g");
                    columns.AddAttribute(31, "Filterable", false);
                    columns.CloseComponent();

                    columns.OpenComponent<PropertyColumn<bidNote, string>>(33);
                    columns.AddAttribute(34, "Property", (Expression<Func<bidNote, string>>)(n => n.Notes));
                    columns.AddAttribute(35, "Title", "Note");
                    // The wrap class on both cell and header lets long note text break across
                    // lines instead of widening the column.
                    columns.AddAttribute(36, "CellClass", "sylanex-col-wrap");
                    columns.AddAttribute(37, "HeaderClass", "sylanex-col-wrap");
                    columns.CloseComponent();

                    columns.OpenComponent<PropertyColumn<bidNote, NoteType>>(39);
                    columns.AddAttribute(40, "Property", (Expression<Func<bidNote, NoteType>>)(n => n.NoteType));
                    columns.AddAttribute(41, "Title", "Type");
                    columns.CloseComponent();

                    columns.OpenComponent<PropertyColumn<bidNote, string>>(43);
                    columns.AddAttribute(44, "Property", (Expression<Func<bidNote, string>>)(n => n.createdBy));
                    columns.AddAttribute(45, "Title", "Editor");
                    columns.AddAttribute(46, "Filterable", false);
                    columns.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
