/*
 * Wraps a MudSelect as a grid cell editor that keeps the picked value in a private draft instead
 * of passing it through the base editor's text. FormatValue seeds the draft from the incoming
 * value and returns empty text. OnSelected overwrites the draft and signals an input. TryParse
 * returns the draft whatever text it receives, so the draft is the only carrier of the value
 * between these calls. The select instance is captured during rendering and the open and close
 * overrides use it, so they need the component to have rendered first.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// A select cell: a MudSelect, opened as soon as the cell is activated.
///
/// The chosen value is held in the draft rather than committed on every change, and reaches the
/// grid when the cell commits. See <see cref="SylanexDropdownCellEditor{T}"/>.
/// </summary>
///
/// <remarks>
/// The options are the select's own children: ChildContent passes straight through. A value that
/// is not among them is simply not selected, and stays on the row until another choice is made.
/// </remarks>
public class SylanexSelectCell<T> : SylanexDropdownCellEditor<T>
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree and null until the first render; the
    /// null-forgiving uses below depend on that render having happened.
    /// </summary>
    private MudSelect<T>? _select;
    private T? _draft;

    protected override bool CaptureTab => true;

    protected override async Task OpenDropdownAsync()
    {
        // Focus goes to the select before its menu opens; the disposal check after the await keeps
        // OpenMenu from running on a component torn down while focusing was pending.
        await _select!.FocusAsync();

        if (!IsDisposed)
            await _select!.OpenMenu();
    }

    protected override Task CloseDropdownAsync() => _select!.CloseMenu();

    // Held, not committed — TryParse hands the draft to the grid when the cell commits.
    private Task OnSelected(T value)
    {
        _draft = value;
        // The text passed to Input is a fixed marker; TryParse ignores its text argument and reads
        // _draft, so only the fact that an input happened matters here.
        Input(new ChangeEventArgs { Value = "selected" });
        return Task.CompletedTask;
    }

    protected override string FormatValue(T value)
    {
        // Seeding the draft here means a commit with no new choice returns the value last
        // formatted: a row holding X formats to "" and TryParse still yields X.
        _draft = value;
        return "";
    }

    protected override bool TryParse(string? text, out T value, out string? error)
    {
        value = _draft!;
        error = null;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "sylanex-cell");
        __builder.AddAttribute(2, "data-sylanex-cell");
        // Change events bubbling up from inside the cell reach FocusedCommit through this wrapper.
        __builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, FocusedCommit));
        __builder.AddAttribute(4, "data-sylanex-dropdown");
        __builder.AddElementReferenceCapture(5, (__value) => { Root = __value; });
        __builder.OpenComponent<MudSelect<T>>(6);
        __builder.AddMultipleAttributes(7, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, object>>>(UserAttributes));
        __builder.AddComponentParameter(8, "Placeholder", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Placeholder));
        // The select shows the draft rather than a committed value, so a pick is visible at once
        // although it is not yet committed.
        __builder.AddComponentParameter(9, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<T>(_draft));
        __builder.AddComponentParameter(10, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<T>>(EventCallback.Factory.Create<T>(this, OnSelected)));
        __builder.AddComponentParameter(11, "ReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ReadOnly));
        __builder.AddComponentParameter(12, "OnBlur", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<FocusEventArgs>>(EventCallback.Factory.Create<FocusEventArgs>(this, Blur)));
        __builder.AddComponentParameter(13, "OnKeyDown", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<KeyboardEventArgs>>(EventCallback.Factory.Create<KeyboardEventArgs>(this, DropdownKeyDown)));
        __builder.AddComponentParameter(14, "RelativeWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<DropdownWidth>(DropdownWidth.Adaptive));
        __builder.AddComponentParameter(15, "PopoverClass", "sylanex-cell-popover");
        __builder.AddComponentParameter(16, "Dense", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(17, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Text));
        __builder.AddComponentParameter(18, "Margin", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Margin>(Margin.Dense));
        __builder.AddComponentParameter(19, "Adornment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Adornment>(Adornment.None));
        __builder.AddComponentParameter(20, "aria-label", Label);
        __builder.AddAttribute(21, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(22, ChildContent);
        }));
        __builder.AddComponentReferenceCapture(23, (__value) => { _select = (MudBlazor.MudSelect<T>)__value; });
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
