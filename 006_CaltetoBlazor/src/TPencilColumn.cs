/*
 * Narrow read-only column whose cells each show a TCellEditButton and whose header is an empty
 * span.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Calteto.Blazor
{
    public class TPencilColumn : TEditColumn
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
        public TPencilColumn()
        {
            // A minimum width of 35 keeps the column just wide enough for the button.
            MinWidth = 35;
            SortType = SortType.Regular;
            IsReadOnly = true;
            ContentTemplate = (context) => (__builder2) =>
            {
                __builder2.OpenComponent<TCellEditButton>(0);
                __builder2.AddComponentParameter(1, "Context", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ICellContext>(context));
                __builder2.CloseComponent();
            };
            // The header stays blank, as an empty span, instead of showing a title.
            HeaderTemplate = (context) => (__builder2) =>
            {
                __builder2.AddMarkupContent(2, "<span></span>");
            };
        }
    }
}
#pragma warning restore 1591
