/*
 * Grid column that edits its cells with a TCellAutoEditor and hands that editor the column's
 * search function.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calteto.Blazor
{
    /// Column definition with cell editor support.
    /// 
    public class TAutoCompleteColumn : TEditColumn
    {
        /// <summary>
        /// Takes the typed text, which may be null, and returns candidates; the default returns an
        /// empty sequence, so nothing is suggested until one is supplied.
        /// </summary>
        [Parameter]
        public Func<string?, Task<IEnumerable<object>>> SearchFunc { get; set; } = (s) => Task.FromResult(Enumerable.Empty<object>());

        public TAutoCompleteColumn()
        {
            SortType = SortType.Regular;
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
        protected override void OnParametersSet()
        {
            // Rebuilt on each parameter set; the lambda reads SearchFunc when a cell renders, so
            // the editor gets the current value.
            EditTemplate = (context) => (__builder2) =>
            {
                __builder2.OpenComponent<TCellAutoEditor>(0);
                __builder2.AddComponentParameter(1, "Context", (ICellContext)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ICellContext>(context));
                __builder2.AddComponentParameter(2, "SearchFunc", SearchFunc);
                __builder2.CloseComponent();
            };
            base.OnParametersSet();
        }
    }
}
