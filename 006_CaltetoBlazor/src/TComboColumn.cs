/*
 * Grid column whose cell editor is a TCellComboEditor filled from the Items list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections;

namespace Calteto.Blazor
{
    public class TComboColumn : TEditColumn
    {
        public TComboColumn()
        {
            base.SortType = SortType.Regular;
        }

        /// <summary>
        /// The list that goes in the combo.
        /// </summary>
        [Parameter]
        public IList? Items { get; set; }
        /// <summary>
        /// Renders no markup; the column acts only through its settings and templates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
        /// <summary>
        /// The base runs first, then EditTemplate is replaced on every parameter set; the template
        /// reads Items when a cell renders, so it passes the current list.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            EditTemplate = (context) => (writer) =>
            {
                writer.OpenComponent<TCellComboEditor>(0);
                writer.AddComponentParameter(1, "Context", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ICellContext>(context));
                writer.AddComponentParameter(2, nameof(Items), Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IList>(Items));
                writer.CloseComponent();
            };
        }
    }
}
