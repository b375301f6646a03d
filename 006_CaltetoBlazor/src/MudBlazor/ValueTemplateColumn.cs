/*
 * Provides template columns whose cells read and write a value through caller-supplied delegates,
 * plus checkbox components for nullable booleans. On every parameter set, ValueTemplateColumn
 * rebuilds its cell template and keeps an edit template only while Editable is true and SetValue
 * exists. Subclasses supply both templates by overriding GetCellTemplate and GetEditTemplate.
 */
using Microsoft.AspNetCore.Components;

namespace MudBlazor
{
    public class ValueTemplateColumn<T, V> : TemplateColumn<T>
    {
        [Parameter]
        public required Func<T, V> GetValue { get; set; }

        [Parameter]
        public Action<T, V>? SetValue { get; set; }

        protected override void OnParametersSet()
        {
            CellTemplate = GetCellTemplate();
            // Because this runs on every parameter set, turning Editable off or clearing SetValue
            // drops an edit template that was built earlier.
            UpdateEditor();
        }
        private void UpdateEditor()
        {
            if (Editable && SetValue != null)
            {
                EditTemplate = GetEditTemplate();
            }
            else
            {
                EditTemplate = null;
            }
        }
        /// <summary>
        /// Returns null by default, so EditTemplate stays null unless a subclass overrides this.
        /// </summary>
        protected virtual RenderFragment<CellContext<T>>? GetEditTemplate()
        {
            return null;
        }
    }
    public class BoolCellEditTemplate<T> : ComponentBase
    {
        public required Func<T, bool?> GetProperty { get; set; }
        public required Action<T, bool?> SetProperty { get; set; }

        public RenderFragment<CellContext<T>> CellTemplate => context => builder =>
        {
            builder.OpenComponent<MudCheckBox<bool?>>(0);
            builder.AddAttribute(1, "ReadOnly", true);
            builder.AddAttribute(2, "Value", GetProperty(context.Item));
            builder.CloseComponent();
        };
        public RenderFragment<CellContext<T>> EditTemplate => context => builder =>
        {
            builder.OpenComponent<MudCheckBox<bool?>>(3);
            builder.AddAttribute(4, "Value", GetProperty(context.Item));
            // The lambda captures the cell context, so the change is written to that row's item.
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => ValueChanged(context, value)));
            builder.CloseComponent();
        };
        public EventCallback<T> change;

        private void ValueChanged(CellContext<T> context, bool? value)
        {
            SetProperty(context.Item, value);
        }
    }
    public class BoolEditCell<T> : ComponentBase
    {
        [Parameter]
        public T Item { get; set; } = default!;

        [Parameter]
        public bool? Value { get; set; }

        [Parameter]
        public Action<T, bool?>? SetProperty { get; set; }

        /// <summary>
        /// Stores the value locally so the checkbox re-renders with the new state; when SetProperty
        /// is null, only this local state changes.
        /// </summary>
        private void OnValueChanged(bool? value)
        {
            Value = value;
            SetProperty?.Invoke(Item, value);
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCheckBox<bool?>>(0);
            builder.AddAttribute(1, "Value", Value);
            builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<bool?>(this, OnValueChanged));
            builder.CloseComponent();
        }
    }
}
