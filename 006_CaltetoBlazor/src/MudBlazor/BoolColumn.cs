using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace MudBlazor
{
    /// <summary>
    /// A column with native tri-state checkbox support (true, false, null representation).
    /// This avoids the Yes/No/<null> dropdown that the default MudDataGrid generates
    /// for Nullable&lt;bool&gt; properties.
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    public class BoolColumn<T> : ValueTemplateColumn<T, bool?>
    {
        protected override RenderFragment<CellContext<T>> GetEditTemplate()
        {
            return context => builder =>
            {
                // The edit cell receives the value once per render and calls SetValue itself, so
                // the row item changes as soon as the box is toggled.
                builder.OpenComponent<BoolEditCell<T>>(0);
                builder.AddAttribute(1, "Item", context.Item);
                builder.AddAttribute(2, "Value", GetValue(context.Item));
                builder.AddAttribute(3, "SetProperty", SetValue);
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// The display cell is a read-only tri-state checkbox, so a null value shows as
        /// indeterminate and not as empty.
        /// </summary>
        public override RenderFragment<CellContext<T>> GetCellTemplate()
        {
            return context => builder =>
            {
                builder.OpenComponent<MudCheckBox<bool?>>(0);
                builder.AddAttribute(1, "ReadOnly", true);
                builder.AddAttribute(2, "Value", GetValue(context.Item));
                builder.CloseComponent();
            };
        }
    }
}
