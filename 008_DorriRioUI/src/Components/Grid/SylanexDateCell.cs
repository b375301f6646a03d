using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// A date-only in-cell editor — SylanexDateTimeCell with the time part suppressed
/// (SylanexDateTimeCell.ShowTime = false), forwarding the value, read-only state and the
/// MinDate/MaxDate range.
/// </summary>
public class SylanexDateCell : ComponentBase
{
    [Parameter]
    public DateTime? Value { get; set; }

    [Parameter]
    public EventCallback<DateTime?> ValueChanged { get; set; }

    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>Lower date bound, forwarded to SylanexDateTimeCell.</summary>
    [Parameter] public DateTime? MinDate { get; set; }

    /// <summary>Upper date bound, forwarded to SylanexDateTimeCell.</summary>
    [Parameter] public DateTime? MaxDate { get; set; }

    [Parameter] public string Label { get; set; } = "Date";

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? UserAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SylanexDateTimeCell>(0);
        __builder.AddMultipleAttributes(1, RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<KeyValuePair<string, object>>?>(UserAttributes));
        __builder.AddComponentParameter(2, "Value", RuntimeHelpers.TypeCheck<DateTime?>(Value));
        // The caller's callback is wrapped and passed straight on. Nothing is converted, so a
        // picked date comes back with whatever time part SylanexDateTimeCell gives it.
        __builder.AddComponentParameter(3, "ValueChanged", RuntimeHelpers.TypeCheck<EventCallback<DateTime?>>(EventCallback.Factory.Create<DateTime?>(this, ValueChanged)));
        __builder.AddComponentParameter(4, "Label", Label);
        __builder.AddComponentParameter(5, "ReadOnly", RuntimeHelpers.TypeCheck<bool>(ReadOnly));
        // The time part is always hidden here, and the captured attributes cannot turn it back on,
        // because explicit parameters added later win.
        __builder.AddComponentParameter(6, "ShowTime", RuntimeHelpers.TypeCheck<bool>(false));
        // Null bounds are forwarded as they are, leaving that side of the range open.
        __builder.AddComponentParameter(7, "MinDate", RuntimeHelpers.TypeCheck<DateTime?>(MinDate));
        __builder.AddComponentParameter(8, "MaxDate", RuntimeHelpers.TypeCheck<DateTime?>(MaxDate));
        __builder.CloseComponent();
    }
}
