/*
 * Selection marker cell that draws an inline SVG icon inside a tcellbutton span only when its
 * cascaded row is an editable row marked selected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Calteto.Blazor
{
    public class TCellSelector : TCellEditorBase
    {
        [CascadingParameter]
        public IViewRow? Row { get; set; }
        /// <summary>
        /// A cascaded row that is not an IEditRow, or no row at all, counts as not selected, so the
        /// span stays empty.
        /// </summary>
        private IEditRow? EditRow =>    Row as IEditRow;
        private bool Selected => EditRow?.Selected??false;
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "tcellbutton");
            if (Selected)
            {
                __builder.OpenElement(2, "svg");
                __builder.AddAttribute(3, "class", "tsvgbutton");
                __builder.AddContent(4, (MarkupString)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
