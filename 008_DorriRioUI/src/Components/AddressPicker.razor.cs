/*
 * Renders an address editor in one of two modes. In collapsed mode it shows the address as a
 * one-line button that opens a popover holding the street autocomplete and the other fields. In
 * inline mode it shows the street autocomplete with an edit button, and the popover holds the
 * remaining fields. Every suggestion pick or field edit writes into the address held in _selected
 * and raises SelectedItemChanged with that same object. OnParametersSet reloads _selected from the
 * host's SelectedItem on each parameter pass. Opening the popover sets a flag that
 * OnAfterRenderAsync consumes once to move focus to the street input.
 */
using Cards.Documents;
using Cards.Services.Local;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Calteto.Blazor;

namespace Dorririo.UI.Components;

public class AddressPicker : ComponentBase
{
    // The selected address. The host still binds SelectedItem/SelectedItemChanged; this
    // component keeps its own editable copy.
    private address? _selected;

    /// <summary>
    /// Street text field, rendered only inside the popover in inline mode; captured so
    /// OnAfterRenderAsync can focus it after opening.
    /// </summary>
    private MudTextField<string>? Address1;
    /// <summary>
    /// Collapsed-mode line button; focus returns to it when Escape closes the popover.
    /// </summary>
    private ElementReference _line;
    /// <summary>
    /// Autocomplete reference, focused after opening in collapsed mode, where it sits inside the
    /// popover.
    /// </summary>
    private MudAutocomplete<address>? _search;
    private bool isPopoverOpen;
    /// <summary>
    /// One-shot flag set by Open and cleared by OnAfterRenderAsync, so focus moves once per opening
    /// rather than after every render.
    /// </summary>
    private bool _focusStreet;

    [Inject]
    public required AutoCompleteService autocomplete { get; set; }

    [Parameter]
    public address? SelectedItem { get; set; }

    [Parameter]
    public EventCallback<address?> SelectedItemChanged { get; set; }

    [Parameter]
    public string Label { get; set; } = "User";

    [Parameter]
    public string Placeholder { get; set; } = "Enter Address";

    [Parameter]
    public bool Collapsed { get; set; }

    [Parameter]
    public string? PopupClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "address-picker");

        if (Collapsed)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "address-picker-line");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
            builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnLineKey));
            builder.AddAttribute(7, "title", "Edit address");
            // Screen readers hear the current single-line address, or the placeholder when there
            // is no address.
            builder.AddAttribute(8, "aria-label", "Edit address: " + (_selected?.SingleLine ?? Placeholder));
            builder.AddAttribute(9, "aria-haspopup", "dialog");
            builder.AddAttribute(10, "aria-expanded", isPopoverOpen ? "true" : "false");
            builder.AddElementReferenceCapture(11, element => _line = element);
            var line = _selected?.SingleLine;
            // A null or empty SingleLine falls back to Placeholder, so the button never renders
            // blank.
            builder.AddContent(12, string.IsNullOrEmpty(line) ? Placeholder : line);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<MudStack>(13);
            builder.AddComponentParameter(14, "Row", true);
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)BuildStreetRow);
            builder.CloseComponent();
        }

        // The overlay and popover are emitted in both modes and only their Open/Visible values
        // change; OnClosed routes overlay dismissal into Close so isPopoverOpen stays in step.
        builder.OpenComponent<MudOverlay>(16);
        builder.AddComponentParameter(17, "AutoClose", true);
        builder.AddComponentParameter(18, "Visible", isPopoverOpen);
        builder.AddComponentParameter(19, "OnClosed", EventCallback.Factory.Create(this, Close));
        builder.CloseComponent();

        builder.OpenComponent<MudPopover>(20);
        builder.AddComponentParameter(21, "Open", isPopoverOpen);
        builder.AddComponentParameter(22, "RelativeWidth", DropdownWidth.Adaptive);
        builder.AddComponentParameter(23, "Class", PopupClass);
        // Collapsed mode anchors the popover under the line button; inline mode anchors it at the
        // row's top-left.
        builder.AddComponentParameter(24, "AnchorOrigin", Collapsed ? Origin.BottomLeft : Origin.TopLeft);
        builder.AddComponentParameter(25, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(26, "ChildContent", (RenderFragment)BuildPopup);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildStreetRow(RenderTreeBuilder builder)
    {
        builder.AddContent(0, StreetSearch);
        builder.OpenComponent<MudIconButton>(1);
        builder.AddComponentParameter(2, "Icon", Icons.Material.Filled.Edit);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePopover));
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.AddComponentParameter(5, "Class", "ma-1 pa-1");
        builder.CloseComponent();
    }

    private void BuildPopup(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Blazor drops attributes whose value is null, so in inline mode the wrapper carries no
        // class, role or label.
        builder.AddAttribute(1, "class", Collapsed ? "pa-3 address-picker-popup" : null);
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnPopupKey));
        builder.AddAttribute(3, "role", Collapsed ? "dialog" : null);
        builder.AddAttribute(4, "aria-label", Collapsed ? "Edit address" : null);
        builder.OpenComponent<MudStack>(5);
        builder.AddComponentParameter(6, "Spacing", Collapsed ? 0 : 3);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildFields);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// In collapsed mode the autocomplete is the street field inside the popover; in inline mode it
    /// already sits in the row outside, so the popover uses a plain text field for address1
    /// instead.
    /// </summary>
    private void BuildFields(RenderTreeBuilder builder)
    {
        if (Collapsed)
        {
            builder.AddContent(0, StreetSearch);
        }
        else
        {
            builder.OpenComponent<MudTextField<string>>(1);
            builder.AddComponentParameter(2, "Label", "Address");
            builder.AddComponentParameter(3, "Value", _selected?.address1 ?? string.Empty);
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, OnAddress1Changed));
            builder.AddComponentReferenceCapture(5, field => Address1 = (MudTextField<string>)field);
            builder.CloseComponent();
        }

        // Sequences 6 to 9 open separate regions, so the same inner numbers in AddAddressField do
        // not collide across the four calls.
        AddAddressField(builder, 6, "Address 2", _selected?.address2, OnAddress2Changed);
        AddAddressField(builder, 7, "City", _selected?.city, OnCityChanged);
        AddAddressField(builder, 8, "State", _selected?.state, OnStateChanged);
        AddAddressField(builder, 9, "Zip", _selected?.zip, OnZipChanged);
    }

    /// <summary>
    /// Adds one labelled text field whose edits go to the given handler; null values show as an
    /// empty string.
    /// </summary>
    private void AddAddressField(RenderTreeBuilder builder, int sequence, string label, string? value, Func<string, Task> changed)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value ?? string.Empty);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        builder.AddComponentParameter(4, "Margin", Collapsed ? Margin.Dense : Margin.None);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Built on each access and placed in the row in inline mode or in the popover in collapsed
    /// mode; reads _selected and Collapsed at render time.
    /// </summary>
    private RenderFragment StreetSearch =>
        builder =>
        {
            builder.OpenComponent<MudAutocomplete<address>>(0);
            builder.AddComponentParameter(1, "Label", Label);
            builder.AddComponentParameter(2, "Value", _selected);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<address?>(this, OnSelectedItemChanged));
            // In collapsed mode the input shows only address1 because the other parts have their
            // own fields; inline shows the whole single line.
            builder.AddComponentParameter(4, "ToStringFunc",
                new Func<address?, string>(ad => (Collapsed ? ad?.address1 : ad?.SingleLine) ?? string.Empty));
            // Only collapsed mode listens to typed text, so free text becomes address1 even when
            // no suggestion is picked; CoerceText is off there for the same reason, keeping what
            // the user typed.
            builder.AddComponentParameter(5, "TextChanged",
                Collapsed ? EventCallback.Factory.Create<string>(this, OnSearchTextChanged) : default(EventCallback<string>));
            builder.AddComponentParameter(6, "CoerceText", !Collapsed);
            builder.AddComponentParameter(7, "CoerceValue", false);
            builder.AddComponentParameter(8, "ItemTemplate", Collapsed ? SuggestionText : null);
            builder.AddComponentParameter(9, "NoItemsTemplate", Collapsed ? ManualEntryNote : null);
            builder.AddComponentParameter(10, "SearchFunc",
                new Func<string, CancellationToken, Task<IEnumerable<address>>>(SearchItems));
            // SearchItems runs once typing pauses for 500 ms, and the list shows at most 15
            // suggestions.
            builder.AddComponentParameter(11, "DebounceInterval", 500);
            builder.AddComponentParameter(12, "ShowProgressIndicator", true);
            builder.AddComponentParameter(13, "MaxItems", (int?)15);
            // Off in collapsed mode, so the focus given by OnAfterRenderAsync does not pop the
            // list open before the user types.
            builder.AddComponentParameter(14, "OpenOnFocus", !Collapsed);
            builder.AddComponentParameter(15, "SelectValueOnTab", false);
            builder.AddComponentParameter(16, "Margin", Collapsed ? Margin.Dense : Margin.None);
            builder.AddComponentParameter(17, "Variant", Variant.Text);
            builder.AddComponentParameter(18, "ProgressIndicatorTemplate", (RenderFragment)(progress =>
            {
                progress.OpenComponent<MudProgressCircular>(0);
                progress.AddComponentParameter(1, "Size", Size.Small);
                progress.AddComponentParameter(2, "Indeterminate", true);
                progress.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(19, component => _search = (MudAutocomplete<address>)component);
            builder.CloseComponent();
        };

    /// <summary>
    /// Since collapsed mode shows only address1 in the input, each suggestion row shows the full
    /// single line to tell matches apart.
    /// </summary>
    private RenderFragment<address> SuggestionText => suggestion => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddContent(1, suggestion.SingleLine);
        builder.CloseElement();
    };

    /// <summary>
    /// Shown only in collapsed mode when a search returns nothing, telling the user typed text is
    /// kept as the address.
    /// </summary>
    private RenderFragment ManualEntryNote => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Class", "pa-2");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(note =>
            note.AddContent(0, "No suggestions. You can enter the address manually.")));
        builder.CloseComponent();
    };

    protected override void OnParametersSet()
    {
        // Handlers raise SelectedItemChanged with the same _selected, so a bound host passes back
        // an equal value and editing leaves the popover open; only a different value from the host
        // closes it.
        if (Collapsed && _selected != SelectedItem)
        {
            isPopoverOpen = false;
        }

        // Runs on every parameter pass, so whatever the host supplies, including null, replaces
        // the local value.
        _selected = SelectedItem;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focusStreet)
        {
            return;
        }

        _focusStreet = false;
        // The popover rendered in the preceding pass, so its fields now exist; collapsed mode
        // focuses the autocomplete, inline mode the address1 text field.
        if (Collapsed && _search is not null)
        {
            await ElementFocus.TryAsync(() => _search.FocusAsync().AsTask());
        }
        else if (Address1 is not null)
        {
            await ElementFocus.TryAsync(() => Address1.FocusAsync().AsTask());
        }
    }

    /// <summary>
    /// A picked suggestion replaces the whole address object rather than copying into the existing
    /// one.
    /// </summary>
    private async Task OnSelectedItemChanged(address? value)
    {
        _selected = value;
        await SelectedItemChanged.InvokeAsync(value);
    }

    private Task<IEnumerable<address>> SearchItems(string value, CancellationToken token) =>
        autocomplete.GetAddresses(value, token);

    /// <summary>
    /// Skips text equal to the current address1. Example: after selection the input shows "12 Main
    /// St" and reports it back, and no event is raised. Typing "12 Main Str" updates address1
    /// through OnAddress1Changed.
    /// </summary>
    private Task OnSearchTextChanged(string value) =>
        Collapsed && _selected?.address1 != value
            ? OnAddress1Changed(value)
            : Task.CompletedTask;

    /// <summary>
    /// Gives field edits a target when nothing is selected; an existing address is kept as is.
    /// </summary>
    private void EnsureAddress() => _selected ??= new address();

    /// <summary>
    /// Each field handler mutates _selected in place, then raises SelectedItemChanged with that
    /// same instance.
    /// </summary>
    private Task OnAddress1Changed(string value)
    {
        EnsureAddress();
        _selected!.address1 = value;
        return SelectedItemChanged.InvokeAsync(_selected);
    }

    private Task OnAddress2Changed(string value)
    {
        EnsureAddress();
        _selected!.address2 = value;
        return SelectedItemChanged.InvokeAsync(_selected);
    }

    private Task OnCityChanged(string value)
    {
        EnsureAddress();
        _selected!.city = value;
        return SelectedItemChanged.InvokeAsync(_selected);
    }

    private Task OnStateChanged(string value)
    {
        EnsureAddress();
        _selected!.state = value;
        return SelectedItemChanged.InvokeAsync(_selected);
    }

    private Task OnZipChanged(string value)
    {
        EnsureAddress();
        _selected!.zip = value;
        return SelectedItemChanged.InvokeAsync(_selected);
    }

    private void Open()
    {
        // The guard keeps a second open from re-arming the focus flag and stealing focus from a
        // field the user is in.
        if (isPopoverOpen)
        {
            return;
        }

        // The popover fields bind to _selected's parts, so a blank address is created before they
        // render.
        EnsureAddress();
        isPopoverOpen = true;

        _focusStreet = true;
    }

    private void Close()
    {
        isPopoverOpen = false;
    }

    private void TogglePopover(MouseEventArgs _)
    {
        if (isPopoverOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    /// <summary>
    /// Other keys are ignored here; Enter and Space already click a native button, which calls
    /// Open.
    /// </summary>
    private void OnLineKey(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown":
            case "F2":
                Open();
                break;
        }
    }

    private async Task OnPopupKey(KeyboardEventArgs e)
    {
        // Escape is handled only in collapsed mode, because _line is captured only there.
        if (!Collapsed || e.Key != "Escape")
        {
            return;
        }

        Close();
        await ElementFocus.TryAsync(() => _line.FocusAsync().AsTask());
    }
}
