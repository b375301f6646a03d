/*
 * Renders the inline editor for one data-grid cell. Each time parameters are set, it reads the
 * column's property from the row item into either a string buffer or a typed buffer. It then
 * renders a SylanexTextField bound to that buffer: string properties bind through Text and
 * TextChanged, and other types bind through Value and ValueChanged. Each edit writes the new value
 * back through the column and then asks the cascaded MudDataGrid to commit the item, so an
 * enclosing grid must supply DataGrid.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Calteto.Blazor;

public class SylanexPropertyColumnEditCell<T, TProperty> : ComponentBase
{
    private string? _text;
    private TProperty _value = default!;

    [CascadingParameter] public MudDataGrid<T> DataGrid { get; set; } = default!;
    [Parameter] public CellContext<T> Context { get; set; } = default!;
    [Parameter] public SylanexPropertyColumn<T, TProperty> Column { get; set; } = default!;
    [Parameter] public bool SelectOnFocus { get; set; } = true;

    private bool IsString => typeof(TProperty) == typeof(string);

    /// <summary>
    /// Rebuilds the buffer from the item on every parameter set. A value already of type TProperty
    /// is used as is. Any other non-null value is converted with Convert.ChangeType, so an int
    /// becomes a decimal when TProperty is decimal, and the call throws if no conversion exists. A
    /// null value resets the buffer to default.
    /// </summary>
    protected override void OnParametersSet()
    {
        var propertyValue = Column.GetPropertyValue(Context.Item);
        if (IsString)
        {
            // The as cast yields null for anything that is not a string, and the text field then
            // shows empty.
            _text = propertyValue as string;
        }
        else if (propertyValue is TProperty valueAsProperty)
        {
            _value = valueAsProperty;
        }
        else if (propertyValue is not null)
        {
            _value = (TProperty)Convert.ChangeType(propertyValue, typeof(TProperty));
        }
        else
        {
            _value = default!;
        }
    }

    /// <summary>
    /// The value is written to the item before CommitAsync, so the grid commits the edited item
    /// rather than the old value.
    /// </summary>
    private async Task OnTextChanged(string text)
    {
        _text = text;
        Column.SetPropertyValue(Context.Item, text);
        await DataGrid.CommitAsync(Context.Item);
    }
    
    private async Task OnValueChanged(TProperty value)
    {
        _value = value;
        Column.SetPropertyValue(Context.Item, value);
        await DataGrid.CommitAsync(Context.Item);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The string branch uses sequence numbers 0 to 9 and the typed branch uses 10 to 19, so
        // the two editors never share a position. AutoFocus is set so the editor takes focus as
        // soon as the cell renders.
        if (IsString)
        {
            builder.OpenComponent<SylanexTextField<string>>(0);
            builder.AddComponentParameter(1, "Text", _text);
            builder.AddComponentParameter(2, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            builder.AddComponentParameter(3, "Format", Column.GetContentFormat());
            builder.AddComponentParameter(4, "SelectOnFocus", SelectOnFocus);
            builder.AddComponentParameter(5, "Immediate", true);
            builder.AddComponentParameter(6, "AutoFocus", true);
            builder.AddComponentParameter(7, "FullWidth", true);
            builder.AddComponentParameter(8, "Margin", MudBlazor.Margin.Dense);
            builder.AddComponentParameter(9, "Variant", MudBlazor.Variant.Text);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SylanexTextField<TProperty>>(10);
        builder.AddComponentParameter(11, "Value", _value);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<TProperty>(this, OnValueChanged));
        builder.AddComponentParameter(13, "Format", Column.GetContentFormat());
        builder.AddComponentParameter(14, "SelectOnFocus", SelectOnFocus);
        builder.AddComponentParameter(15, "Immediate", true);
        builder.AddComponentParameter(16, "AutoFocus", true);
        builder.AddComponentParameter(17, "FullWidth", true);
        builder.AddComponentParameter(18, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(19, "Variant", MudBlazor.Variant.Text);
        builder.CloseComponent();
    }
}
