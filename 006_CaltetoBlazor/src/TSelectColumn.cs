/*
 * Narrow read-only column that shows a TCellSelector in each cell, marking selected rows, under an
 * empty header.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Calteto.Repository;

namespace Calteto.Blazor
{
    public class TSelectColumn : TEditColumn
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
        public TSelectColumn()
        {
            MinWidth = 35;
            SortType = SortType.Regular;
            IsReadOnly = true;
            // The selector gets only the cell context; it finds out whether its row is selected
            // from the cascaded row.
            ContentTemplate = (context) => (__builder2) =>
            {
                __builder2.OpenComponent<TCellSelector>(0);
                __builder2.AddComponentParameter(1, "Context", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ICellContext>(context));
                __builder2.CloseComponent();
            };
            HeaderTemplate = (context) => (__builder2) =>
            {
                __builder2.AddMarkupContent(2, "<span></span>");
            };
            // Values are formatted with the standard "d" specifier.
            ToStringFunc = (val) =>
            {
                return string.Format("{0:d}", val);
            };
        }
    }
}
#pragma warning restore 1591
