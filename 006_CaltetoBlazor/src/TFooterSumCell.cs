using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Calteto.Repository;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Calteto.Blazor
{
    /// <summary>
    /// Footer cell showing the sum of one column's property over the grid items that pass Filter.
    /// </summary>
    public class TFooterSumCell : ComponentBase
    {
        private string Text = "";

        /// <summary>
        /// The items in our datagrid
        /// </summary>
        [Parameter]
        public IList? ItemsSource { get; set; }

        /// <summary>
        /// The column to find a sum of.
        /// </summary>
        [Parameter]
        public TEditColumn? Column { get; set; }

        /// <summary>
        /// The filter function
        /// </summary>
        [Parameter]
        public Func<object, bool>? Filter { get; set; } = null;

        /// <summary>
        /// The number format (the default N is "#.00")
        /// </summary>
        [Parameter]
        public string Format { get; set; } = "N2";

        /// <summary>
        /// Sums again on every parameter set, so the cost grows with the item count on each parent
        /// render.
        /// </summary>
        protected override Task OnParametersSetAsync()
        {
            Refresh();//this is not optimal at all.
            return base.OnParametersSetAsync();
        }
        /// <summary>
        /// Refresh.  We called this from the grid if there is a change notification.
        /// </summary>
        public void Refresh()
        {
            // Any failure while reading or summing shows "Error" in the cell instead of throwing
            // into the render.
            try
            {
                if (ItemsSource is IList list)
                {
                    if (Column?.Property is string prop)
                    {
                        // Items are filtered first, then the named property is read by reflection
                        // from each one and wrapped in Number before summing.
                        Number sum = list.OfType<object>().Where(o => FilterItem(o)).Select(o => new Number(GetValue(o, prop))).Sum();
                        // Builds a format string such as "{0:N2}", so a sum of 1234.5 shows as
                        // "1,234.50" in an en-US culture.
                        Text = string.Format($"{{0:{Format}}}", sum.Value);
                    }
                    else Text = "0.0";
                }
                else Text = "0.0";
            }
            catch
            {
                Text = "Error";
            }
            // Called even on the fallback and error paths, so the cell always shows the latest
            // Text.
            StateHasChanged();
        }
        private object? GetValue(object o, string prop)
        {
            return ReflectionEX.GetProperty(o, prop);
        }
        /// <summary>
        /// With no Filter set, every item is counted.
        /// </summary>
        protected bool FilterItem(object obj)
        {
            if (Filter != null)
            {
                return Filter(obj);
            }
            return true;

        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "span");
            __builder.AddContent(1, Text);
            __builder.CloseElement();
        }
    }
}
