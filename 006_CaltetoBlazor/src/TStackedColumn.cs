/*
 * Composite grid column that stacks its child columns inside a single cell. It cascades itself to
 * its child content as a TEditColumn, and its content template draws one TCell for each child
 * column that has a content template, inside a div whose CSS class depends on Row. With no title,
 * its header borrows the first child header template. It reports NeedsCell as false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Calteto.Repository;
using System.Linq;

namespace Calteto.Blazor
{
    public class TStackedColumn : TEditColumn
    {
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public bool Row { get; set; } = false;

        public override bool NeedsCell => false;
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Cascading this instance lets nested column components receive it as a TEditColumn.
            __builder.OpenComponent<CascadingValue<TEditColumn>>(0);
            __builder.AddComponentParameter(1, nameof(CascadingValue<TEditColumn>.Value), Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TEditColumn>(this));
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(3, ChildContent);
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Row set to true gives "tstackedrow", otherwise "tstackedcolumn".
        /// </summary>
        string rowclass => Row ? "tstackedrow" : "tstackedcolumn";

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            ContentTemplate = (context) => (__builder2) =>
            {
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", rowclass);
                // ChildColumns is read each time a cell renders, so the current children are used;
                // children without a ContentTemplate are skipped.
                foreach (var c in this.ChildColumns)
                {
                    if (c.ContentTemplate != null)
                    {
                        __builder2.OpenComponent<TCell>(6);
                        __builder2.AddComponentParameter(7, nameof(TCell.Column), Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TEditColumn>(c));
                        __builder2.CloseComponent();
                    }
                }
                __builder2.CloseElement();
            };
            // A set Title leaves the header alone; otherwise the first child with a HeaderTemplate
            // supplies it, rendered with a context cloned for that child.
            if (Title.IsEmpty())
            {
                HeaderTemplate = (context) => (__builder2) =>
                {
                    var hc = this.ChildColumns.FirstOrDefault(c => c.HeaderTemplate != null);
                    if (hc != null && hc.HeaderTemplate != null)
                    {
                        __builder2.AddContent(8, hc.HeaderTemplate(context.Clone(hc)));
                    }
                };
            }
        }
    }
}
#pragma warning restore 1591
