/*
 * Grid column that edits dates with TCellDateEditor and displays values in short date form.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Calteto.Repository;

namespace Calteto.Blazor
{
    public class TDateColumn : TEditColumn
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        public TDateColumn()
        {
            base.SortType = SortType.Regular;
            // Set once in the constructor, unlike the columns that rebuild their template in
            // OnParametersSet.
            EditTemplate = (context) => (__builder2) =>
            {
                __builder2.OpenComponent<TCellDateEditor>(0);
                __builder2.AddComponentParameter(1, "Context", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ICellContext>(context));
                __builder2.CloseComponent();
            };
            ToStringFunc = (val) =>
            {
                // For a DateTime, "d" gives the current culture's short date; a null value yields
                // an empty string.
                return string.Format("{0:d}", val);
            };
        }
    }
}
#pragma warning restore 1591
