/*
 * Renders a button that acts as a combobox, plus a MudPopover listbox of zone choices computed
 * from the wall time and the viewer's zone. The picker's state is whether the list is open and
 * which row is active. Keys pressed on the button move the active row and make picks, because the
 * popover never holds focus. A pick closes the list and raises ZoneChanged only when the zone
 * differs from Zone under TaskDueZone.SameZone. The selected row follows the Zone parameter, not
 * the last pick. Leaving the button closes the list and forwards the blur.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Tasks;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// A standalone control for choosing the zone a wall time was entered in, drawn as a trigger
/// button that opens onto a list of zones.
///
/// The list is built by <see cref="TaskDueZone.ChoicesFor"/> from the wall time and the viewer's
/// zone, and rebuilt whenever the parameters are set. The zone given to the control decides which
/// row reads as selected.
/// </summary>
public class SylanexZonePicker : ComponentBase
{
    [Parameter, EditorRequired] public DateTime Wall { get; set; }
    [Parameter, EditorRequired] public TimeZoneInfo Zone { get; set; } = null!;
    [Parameter, EditorRequired] public TimeZoneInfo ViewerZone { get; set; } = null!;
    [Parameter] public EventCallback<TimeZoneInfo> ZoneChanged { get; set; }

    /// <summary>
    /// Raised when focus leaves the trigger, rather than when a zone is picked.
    /// </summary>
    [Parameter] public EventCallback<FocusEventArgs> OnBlur { get; set; }

    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Set when a host routes keys to this control: Enter and Space then open the list, and key
    /// presses are kept from the page.
    /// </summary>
    [Parameter] public bool HostHandlesTab { get; set; }

    [Parameter, EditorRequired] public string Label { get; set; } = "";

    // The popover never takes keyboard focus itself, so the keys are handled on the trigger
    // against aria-activedescendant.
    private readonly string _id = $"sylanex-zone-{Guid.NewGuid():N}";
    /// <summary>
    /// _active indexes _choices and matters only while _open is set; Open resets it each time the
    /// list opens.
    /// </summary>
    private bool _open;
    private int _active;

    /// <summary>
    /// Starts empty so that SelectedIndex and rendering have a list to work on before
    /// OnParametersSet first runs.
    /// </summary>
    private IReadOnlyList<TaskDueZone.Choice> _choices = Array.Empty<TaskDueZone.Choice>();

    private string ListId => _id + "-list";

    /// <summary>
    /// Option ids share the instance's unique prefix, so several pickers on one page keep distinct
    /// ids; index 2 becomes the prefix plus "-2".
    /// </summary>
    private string OptionId(int index) => $"{_id}-{index}";

    /// <summary>
    /// The option whose zone is the one this value is stored in, or -1 if none is.
    /// </summary>
    private int SelectedIndex
    {
        get
        {
            // Linear scan that returns the first row matching by SameZone rather than by
            // reference; when Zone matches no choice, the result is -1.
            for (int i = 0; i < _choices.Count; i++)
            {
                if (TaskDueZone.SameZone(_choices[i].Zone, Zone))
                    return i;
            }

            return -1;
        }
    }

    private string AriaLabel
    {
        get
        {
            int index = SelectedIndex;
            // With Label "Due" and the selected row named N, this reads "Time zone N, Due"; with
            // no selected row it reads "Time zone Due".
            return index < 0 ? "Time zone " + Label : "Time zone " + _choices[index].Name + ", " + Label;
        }
    }

    protected override void OnParametersSet()
    {
        // Rebuilt on every parameter set so the rows follow the current Wall and ViewerZone; a
        // disabled picker is also forced shut here.
        _choices = TaskDueZone.ChoicesFor(Wall, ViewerZone);

        if (Disabled)
            _open = false;
    }

    /// <summary>
    /// Closes the list from outside the control.
    /// </summary>
    public void Close()
    {
        if (!_open)
            return;

        _open = false;
        // Needed because this is called from outside the component's own event handlers, which
        // would otherwise trigger the re-render themselves.
        StateHasChanged();
    }

    private void Toggle()
    {
        if (_open)
            _open = false;
        else
            Open();
    }

    private void Open()
    {
        // A disabled picker or an empty list never opens, so _active is never set without a row
        // for it to point at.
        if (Disabled || _choices.Count == 0)
            return;

        // The selected row starts active; when there is none (-1), the first row does.
        _active = Math.Max(SelectedIndex, 0);
        _open = true;
    }

    private async Task Key(KeyboardEventArgs e)
    {
        // Keys typed during IME composition belong to the composition and are ignored.
        if (Disabled || e.IsComposing)
            return;

        if (!_open)
        {
            switch (e.Key)
            {
                case "ArrowDown":
                case "ArrowUp":
                    Open();
                    break;
                // Without HostHandlesTab these keys are left to the button's default handling,
                // which clicks it and reaches Toggle. With it, the keydown default is prevented,
                // so the list is opened here instead.
                case "Enter" when HostHandlesTab:
                case "NumpadEnter" when HostHandlesTab:
                case " " when HostHandlesTab:
                    Open();
                    break;
            }

            return;
        }

        switch (e.Key)
        {
            case "ArrowDown":
                // Clamped at both ends rather than wrapping: with 4 rows, ArrowDown from index 3
                // stays at 3, and ArrowUp from 0 stays at 0.
                _active = Math.Min(_active + 1, _choices.Count - 1);
                break;
            case "ArrowUp":
                _active = Math.Max(_active - 1, 0);
                break;
            case "Home":
                _active = 0;
                break;
            case "End":
                _active = _choices.Count - 1;
                break;
            case "Enter":
            case "NumpadEnter":
            case " ":
                await Pick(_active);
                break;
            case "Tab":
            case "Escape":
                _open = false;
                break;
        }
    }

    private async Task Pick(int index)
    {
        // Closing first means every way out, including an out-of-range index, leaves the list
        // shut.
        _open = false;

        if (index < 0 || index >= _choices.Count)
            return;

        TimeZoneInfo picked = _choices[index].Zone;

        // Picking the zone that is already set raises nothing.
        if (!TaskDueZone.SameZone(picked, Zone))
            await ZoneChanged.InvokeAsync(picked);
    }

    private async Task FocusOut(FocusEventArgs e)
    {
        _open = false;
        await OnBlur.InvokeAsync(e);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "sylanex-zone-picker");
        __builder.OpenElement(2, "button");
        __builder.AddAttribute(3, "type", "button");
        __builder.AddAttribute(4, "class", "sylanex-stamp-zone");
        __builder.AddAttribute(5, "data-sylanex-zone");
        __builder.AddAttribute(6, "role", "combobox");
        __builder.AddAttribute(7, "aria-haspopup", "listbox");
        __builder.AddAttribute(8, "aria-expanded", _open ? "true" : "false");
        __builder.AddAttribute(9, "aria-controls", ListId);
        // Null drops the attribute, so no active descendant is announced while the list is closed.
        __builder.AddAttribute(10, "aria-activedescendant", _open ? OptionId(_active) : null);
        __builder.AddAttribute(11, "aria-label", AriaLabel);
        __builder.AddAttribute(12, "title", Disabled ? null : "Time zone for this time");
        __builder.AddAttribute(13, "disabled", Disabled);
        __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        __builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Key));
        // Key defaults are suppressed while the list is open, so arrows and Space do not scroll
        // the page, and always when a host routes the keys.
        __builder.AddEventPreventDefaultAttribute(16, "onkeydown", _open || HostHandlesTab);
        __builder.AddAttribute(17, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, FocusOut));
        __builder.AddContent(18, Label);
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n    ");

        __builder.OpenComponent<MudPopover>(20);
        __builder.AddComponentParameter(21, "Open", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_open));
        __builder.AddComponentParameter(22, "AnchorOrigin", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Origin>(Origin.BottomRight));
        __builder.AddComponentParameter(23, "TransformOrigin", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Origin>(Origin.TopRight));
        __builder.AddComponentParameter(24, "Class", "sylanex-zone-popover");
        __builder.AddAttribute(25, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(26, "ul");
            __builder2.AddAttribute(27, "id", ListId);
            __builder2.AddAttribute(28, "role", "listbox");
            __builder2.AddAttribute(29, "aria-label", "Time zone");
            __builder2.AddAttribute(30, "class", "sylanex-zone-list");

            for (int i = 0; i < _choices.Count; i++)
            {
                // Copied on each pass because the click lambda below would otherwise capture the
                // shared loop variable and see its final value.
                int index = i;
                TaskDueZone.Choice choice = _choices[i];

                __builder2.OpenElement(31, "li");
                __builder2.AddAttribute(32, "id", OptionId(index));
                __builder2.AddAttribute(33, "role", "option");
                __builder2.AddAttribute(34, "aria-selected", index == SelectedIndex ? "true" : "false");
                __builder2.AddAttribute(35, "class", "sylanex-zone-option " + (index == _active ? "sylanex-zone-option-active" : null));
                __builder2.AddAttribute(36, "data-sylanex-zone-option", choice.Name);
                // Keeps a press on an option from taking focus off the button; otherwise focusout
                // would close the list before the click arrived.
                __builder2.AddEventPreventDefaultAttribute(37, "onmousedown", true);
                __builder2.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(index)));

                __builder2.OpenElement(39, "span");
                __builder2.AddAttribute(40, "class", "sylanex-zone-name");
                __builder2.AddContent(41, choice.Name);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(42, "\r\n                    ");
                __builder2.OpenElement(43, "span");
                __builder2.AddAttribute(44, "class", "sylanex-zone-abbr");
                __builder2.AddContent(45, choice.Abbreviation);
                __builder2.CloseElement();

                __builder2.CloseElement();
            }

            __builder2.CloseElement();
        }));
        __builder.CloseComponent();

        __builder.CloseElement();
    }
}
