using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// A Boolean in-cell editor — a single dense MudCheckBox&lt;bool&gt;. On change it first commits
/// the cascading grid's pending edit, then reports the new value through ValueChanged. It is
/// read-only when ReadOnly is set, when no ValueChanged handler is bound, or when the grid
/// cannot edit.
/// </summary>
public class SylanexCheckCell : ComponentBase
{
    [CascadingParameter]
    public ISylanexEditGrid? Grid { get; set; }

    [Parameter]
    public bool Value { get; set; }

    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }

    [Parameter] public bool ReadOnly { get; set; }

    [Parameter] public string Label { get; set; } = "Value";

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? UserAttributes { get; set; }

    /// <summary>
    /// A missing grid does not make the cell read-only. Only a grid with CanEdit false does.
    /// </summary>
    public bool IsReadOnly => ReadOnly || !ValueChanged.HasDelegate || Grid is { CanEdit: false };

    private async Task Changed(bool value)
    {
        // A repeat of the current value, or a change while read-only, is dropped. Nothing is
        // committed or reported for it.
        if (IsReadOnly || value == Value) return;
        // The grid's pending edit is committed before the new value is reported, so the earlier
        // edit is settled before this change lands.
        if (Grid is not null) await Grid.CommitEditAsync();
        await ValueChanged.InvokeAsync(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "sylanex-check-cell");
        __builder.OpenComponent<MudBlazor.MudCheckBox<bool>>(2);
        __builder.AddMultipleAttributes(3, RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<KeyValuePair<string, object>>?>(UserAttributes));
        __builder.AddComponentParameter(4, "Value", RuntimeHelpers.TypeCheck<bool>(Value));
        __builder.AddComponentParameter(5, "ValueChanged", RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, Changed)));
        __builder.AddComponentParameter(6, "ReadOnly", RuntimeHelpers.TypeCheck<bool>(IsReadOnly));
        __builder.AddComponentParameter(7, "Dense", RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(8, "Size", RuntimeHelpers.TypeCheck<Size>(Size.Small));
        __builder.AddComponentParameter(9, "aria-label", Label);
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
