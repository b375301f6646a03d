/*
 * Wraps MudTextField<T> so that its options, its value and text bindings, and its focus, blur and
 * key events are all set through one component's parameters. Each render forwards every parameter
 * to the inner field, and callbacks from the field are relayed to the caller's EventCallbacks. A
 * reference to the inner field, captured during rendering, backs FocusAsync, SelectAsync and
 * select-on-focus. After the first render, AutoFocus focuses the field and, when SelectOnFocus is
 * set, selects its text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Calteto.Blazor;

public class SylanexTextField<T> : ComponentBase
{
    /// <summary>
    /// Assigned by the reference capture during rendering, so it is null before the first render.
    /// The focus and select methods treat that case as a completed no-op.
    /// </summary>
    private MudTextField<T>? _field; 

    [Parameter] public bool AutoFocus { get; set; } = false;
    [Parameter] public MudBlazor.Variant Variant { get; set; } = MudBlazor.Variant.Text;
    [Parameter] public MudBlazor.Margin Margin { get; set; }
    [Parameter] public MudBlazor.Typo Typo { get; set; }
    [Parameter] public bool Immediate { get; set; } = true;
    [Parameter] public bool Disabled { get; set; } = false;
    [Parameter] public bool ReadOnly { get; set; } = false;
    [Parameter] public string? Format { get; set; } = null;
    [Parameter] public MudBlazor.InputType InputType { get; set; } = MudBlazor.InputType.Text;
    [Parameter] public MudBlazor.InputMode InputMode { get; set; } = MudBlazor.InputMode.text;
    [Parameter] public int Lines { get; set; } = 1;
    [Parameter] public int MaxLines { get; set; } = 0;
    [Parameter] public int MaxLength { get; set; } = 0;
    [Parameter] public bool Required { get; set; } = false;
    [Parameter] public bool Clearable { get; set; } = false;
    [Parameter] public bool FullWidth { get; set; } = true;
    [Parameter] public bool Underline { get; set; } = true;
    [Parameter] public MudBlazor.Adornment Adornment { get; set; } = MudBlazor.Adornment.None;
    [Parameter] public string? AdornmentText { get; set; } = null;
    [Parameter] public string? AdornmentIcon { get; set; } = null;
    [Parameter] public MudBlazor.Color AdornmentColor { get; set; } = MudBlazor.Color.Default;
    [Parameter] public string? Class { get; set; } = null;
    [Parameter] public string? Style { get; set; } = null;
    [Parameter] public bool Error { get; set; } = false;
    [Parameter] public string? ErrorText { get; set; } = null!;
    /// <summary>
    /// Forwarded as int?, so 0 is passed as a set value rather than as null.
    /// </summary>
    [Parameter] public int Counter { get; set; } = 0;

    /// <summary>
    /// Both the Value pair and the Text pair are always forwarded. The edit cell binds Text for
    /// strings and Value for other types, and the unbound pair passes its default.
    /// </summary>
    [Parameter] public T Value { get; set; } = default!;
    [Parameter] public EventCallback<T> ValueChanged { get; set; }    
    [Parameter] public string Text { get; set; } = default!;
    [Parameter] public EventCallback<string> TextChanged { get; set; }    
    [Parameter] public bool SelectOnFocus { get; set; } = true;
    [Parameter] public string? Label { get; set; } = null;
    [Parameter] public string? Placeholder { get; set; } = null;
    [Parameter] public string? HelperText { get; set; } = null;
    [Parameter] public bool HelperTextOnFocus { get; set; } = false;

    [Parameter] public EventCallback<FocusEventArgs> OnFocus { get; set; } = default!;
    [Parameter] public EventCallback<FocusEventArgs> OnBlur { get; set; } = default!;
    [Parameter] public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; } = default!;

    /// <summary>
    /// Collects any attributes that match no declared parameter. They are added after all the named
    /// parameters during rendering.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; } = default!;

    /// <summary>
    /// Moves the focus to element.
    /// </summary>
    public async Task FocusAsync() => await ElementFocus.TryAsync(async () =>
    {
        // The null-coalescing to ValueTask.CompletedTask makes this a no-op before the field
        // reference exists. The focus call itself runs inside ElementFocus.TryAsync.
        await(_field?.FocusAsync() ?? ValueTask.CompletedTask);
    });

    /// <summary>
    /// Selects all the text within the &lt;input>.
    /// </summary>
    public async Task SelectAsync()
    {
        // Selection goes straight to the inner field without the ElementFocus wrapper, and it also
        // does nothing while the field is null.
        await (_field?.SelectAsync() ?? ValueTask.CompletedTask);
    }
    
    /// <summary>
    /// Handlers for the two value callbacks relay each change unchanged to the caller's matching
    /// EventCallback.
    /// </summary>
    private async Task OnValueChanged(T value) => await ValueChanged.InvokeAsync(value);
    private async Task OnTextChanged(string value) => await TextChanged.InvokeAsync(value);
    /// <summary>
    /// The caller's OnFocus handler is awaited first, then the text is selected, so the handler
    /// runs before the selection happens.
    /// </summary>
    private async Task OnFocusAsync(FocusEventArgs args)
    {
        await OnFocus.InvokeAsync(args);
        await SelectOnFocusAsync();
    }
    private async Task OnBlurAsync(FocusEventArgs args) => await OnBlur.InvokeAsync(args);
    private async Task OnKeyDownAsync(KeyboardEventArgs args) => await OnKeyDown.InvokeAsync(args);

    /// <summary>
    /// This acts only on the first render, because the field reference is assigned during that
    /// render; later renders do not refocus. For example, with AutoFocus and SelectOnFocus both
    /// true, the field is focused and then its text is selected once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && AutoFocus)
        {
            await FocusAsync();
            // The text is selected explicitly after focusing, independent of the select triggered
            // by the focus event.
            if (SelectOnFocus) await SelectAsync();
        }
    }

    private async Task SelectOnFocusAsync()
    {
        if (SelectOnFocus && _field is not null)
        {
            await _field.SelectAsync();
        }
    }   

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants for each parameter, which keeps render diffs
        // matching parameter to parameter across renders.
        builder.OpenComponent<MudTextField<T>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<T>(this, OnValueChanged));
        builder.AddComponentParameter(3, "Text", Text);
        builder.AddComponentParameter(4, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
        builder.AddComponentParameter(5, "Label", Label);
        builder.AddComponentParameter(6, "Placeholder", Placeholder);
        builder.AddComponentParameter(7, "HelperText", HelperText);
        builder.AddComponentParameter(8, "HelperTextOnFocus", HelperTextOnFocus);
        builder.AddComponentParameter(9, "Variant", Variant);
        builder.AddComponentParameter(10, "Margin", Margin);
        builder.AddComponentParameter(11, "Typo", Typo);
        builder.AddComponentParameter(12, "Disabled", Disabled);
        builder.AddComponentParameter(13, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(14, "Immediate", Immediate);
        builder.AddComponentParameter(15, "Format", Format);
        builder.AddComponentParameter(16, "InputType", InputType);
        builder.AddComponentParameter(17, "InputMode", InputMode);
        builder.AddComponentParameter(18, "Lines", Lines);
        builder.AddComponentParameter(19, "MaxLines", MaxLines);
        builder.AddComponentParameter(20, "MaxLength", MaxLength);
        builder.AddComponentParameter(21, "Required", Required);
        builder.AddComponentParameter(22, "Clearable", Clearable);
        builder.AddComponentParameter(23, "FullWidth", FullWidth);
        builder.AddComponentParameter(24, "AutoFocus", AutoFocus);
        builder.AddComponentParameter(25, "Underline", Underline);
        builder.AddComponentParameter(26, "Adornment", Adornment);
        builder.AddComponentParameter(27, "AdornmentText", AdornmentText);
        builder.AddComponentParameter(28, "AdornmentIcon", AdornmentIcon);
        builder.AddComponentParameter(29, "AdornmentColor", AdornmentColor);
        builder.AddComponentParameter(30, "Class", Class);
        builder.AddComponentParameter(31, "Style", Style);
        builder.AddComponentParameter(32, "Error", Error);
        builder.AddComponentParameter(33, "ErrorText", ErrorText);
        builder.AddComponentParameter(34, "Counter", (int?)Counter);
        // These three events are passed as component parameters under lowercase names, each
        // carrying a callback that wraps the caller's handler. OnFocusAsync also adds the
        // select-on-focus step.
        builder.AddComponentParameter(35, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusAsync));
        builder.AddComponentParameter(36, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlurAsync));
        builder.AddComponentParameter(37, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDownAsync));
        // The null-forgiving operator forwards the dictionary even when it is null. Because it
        // comes after the named parameters, it is the last set of values added to the inner field.
        builder.AddMultipleAttributes(38, AdditionalAttributes!);
        // Stores the rendered MudTextField instance so that FocusAsync, SelectAsync and
        // SelectOnFocusAsync can call methods on it.
        builder.AddComponentReferenceCapture(39, value => _field = (MudTextField<T>)value);
        builder.CloseComponent();
    }
}
