/*
 * Extends a MudBlazor property column so that string and numeric properties get a default editor
 * component when editing is enabled and no edit template was supplied. The column passes itself,
 * the cell context and SelectOnFocus to that editor. It also exposes internal accessors for the
 * property value and the content format.
 */
using Microsoft.AspNetCore.Components;
using Calteto.Blazor;

namespace MudBlazor
{
    public class SylanexPropertyColumn<T, TProperty> : PropertyColumn<T, TProperty>
    {
        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // An EditTemplate that is already set, by the caller or by an earlier call, is kept,
            // so the default is not rebuilt on later parameter sets.
            if (Editable && EditTemplate == null && SupportsTextFieldEditor)
            {
                EditTemplate = BuildDefaultEditTemplate();
            }
        }

        /// <summary>
        /// Nullable numerics qualify too, but bool, DateTime and enum properties get no default
        /// editor.
        /// </summary>
        private bool SupportsTextFieldEditor =>
            PropertyType == typeof(string) || IsNumericType(PropertyType);

        private static bool IsNumericType(Type type)
        {
            if (type is null)
            {
                return false;
            }

            // GetUnderlyingType returns null for non-nullable types, so int? is checked as int
            // while int is used as is.
            type = Nullable.GetUnderlyingType(type) ?? type;

            return type == typeof(byte) ||
                type == typeof(sbyte) ||
                type == typeof(short) ||
                type == typeof(ushort) ||
                type == typeof(int) ||
                type == typeof(uint) ||
                type == typeof(long) ||
                type == typeof(ulong) ||
                type == typeof(float) ||
                type == typeof(double) ||
                type == typeof(decimal);
        }

        internal object GetPropertyValue(T item) => PropertyFunc(item);

        internal void SetPropertyValue(T item, object value) => SetProperty(item, value);

        internal string GetContentFormat() => ContentFormat;

        private RenderFragment<CellContext<T>> BuildDefaultEditTemplate()
        {
            return context => builder =>
            {
                // Attribute names come from nameof, so renaming the editor's parameters keeps
                // these in step.
                builder.OpenComponent<SylanexPropertyColumnEditCell<T, TProperty>>(0);
                builder.AddAttribute(1, nameof(SylanexPropertyColumnEditCell<T, TProperty>.Context), context);
                builder.AddAttribute(2, nameof(SylanexPropertyColumnEditCell<T, TProperty>.Column), this);
                builder.AddAttribute(3, nameof(SylanexPropertyColumnEditCell<T, TProperty>.SelectOnFocus), SelectOnFocus);
                builder.CloseComponent();
            };
        }

        [Parameter]
        public bool SelectOnFocus { get; set; } = true;
    }
}
