/*
 * Renders a "Tools" menu whose nested "Column Order" submenu lets the user pick the Original or
 * Planner task column order. The choice is reported to the parent through ValueChanged and saved
 * per user through TaskColumnOrderPreferences. After a render, if no load has run yet for the
 * current UserKey, the component resets to Original, tells the parent, loads the stored mode, and
 * applies it. Loads and choices share a version counter, so a result that arrives after a newer
 * load or choice is ignored. When a save reports failure, a status note says the order applies to
 * this view only.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Tasks;

namespace DorriRio.Blazor;

public class TaskColumnOrderPicker : ComponentBase
{
    /// <summary>
    /// SVG path markup for the tools button, passed to MudIcon as its Icon string.
    /// </summary>
    private const string ToolsIcon = "<path fill=\"currentColor\" d=\"M7.275,0 L12.45,1.2 8.325,4.8 12.825,9.825 15.45,7.2 15.375,7.05 C15.225,6.675 15.15,6.225 15.15,5.775 15.15,3.375 17.1,1.425 19.5,1.425 19.95,1.425 20.325,1.5 20.7,1.575 L18,2.925 18.45,6.675 22.125,7.275 23.55,4.575 C23.925,4.875 24,5.25 24,5.7 24,8.1 22.05,10.05 19.65,10.05 18.975,10.05 18.3,9.9 17.775,9.6 L17.7,9.525 15,12.2249 21.3,19.2749 22.95,21.0749 C23.55,21.7499 23.55,22.7999 22.8,23.4749 22.125,24.0749 21.075,24.0749 20.4,23.3249 L19.875,22.7249 19.725,22.5749 18.225,20.9249 C18.15,20.8499 18.15,20.8499 18.15,20.7749 L12.525,14.5499 9.225,17.7749 9.3,17.9249 C9.45,18.3749 9.6,18.8999 9.6,19.4249 9.6,21.8249 7.65,23.7749 5.25,23.7749 4.8,23.7749 4.425,23.6999 4.05,23.6249 L6.75,22.2749 6.3,18.5249 2.475,17.9999 1.05,20.6999 C0.9,20.3249 0.9,19.8749 0.9,19.4249 0.9,17.025 2.85,15.075 5.25,15.075 5.85,15.075 6.45,15.2249 6.975,15.45 L7.05,15.525 10.425,12.2249 5.925,7.125 3,9.675 0,6.45 z\" />";

    [Inject]
    private IJSRuntime JS { get; set; }

    [Parameter]
    public string UserKey { get; set; }

    [Parameter]
    public EventCallback<TaskColumnOrderMode> ValueChanged { get; set; }

    /// <summary>
    /// Current selection; it drives the check mark, aria-checked and the value sent through
    /// ValueChanged.
    /// </summary>
    private TaskColumnOrderMode _mode;
    private bool _loaded;
    /// <summary>
    /// UserKey that the latest load was started for. Choose saves under this key, not under the
    /// current parameter value.
    /// </summary>
    private string _loadedFor;
    /// <summary>
    /// Bumped by each load and each choice; an awaited step compares its captured copy to drop
    /// stale results. Example: a load takes version 1, the user chooses before it returns (version
    /// 2), so the load sees 1 != 2 and leaves the choice alone.
    /// </summary>
    private long _version;
    /// <summary>
    /// True when the latest choice's save returned false; it shows the status note below the menu.
    /// </summary>
    private bool _localOnly;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Activator button for the outer menu; clicking it opens or closes the menu through
        // context.ToggleAsync.
        RenderFragment<MenuContext> activator = context => __builder2 =>
        {
            __builder2.OpenElement(7, "button");
            __builder2.AddAttribute(8, "type", "button");
            __builder2.AddAttribute(9, "class", "po-tool");
            __builder2.AddAttribute(10, "title", "Tools");
            __builder2.AddAttribute(11, "aria-label", "Tools");
            __builder2.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync));
            __builder2.AddAttribute(13, "b-d7wjcizykw");
            __builder2.OpenComponent<MudIcon>(14);
            __builder2.AddComponentParameter(15, "Icon", ToolsIcon);
            __builder2.AddComponentParameter(16, "Size", Size.Small);
            __builder2.CloseComponent();
            __builder2.CloseElement();
        };

        RenderFragment options = __builder3 =>
        {
            // Options are listed in a fixed order. Each item's OnClick lambda captures its own
            // option, because the foreach variable is fresh on each pass.
            foreach (var option in new[] { TaskColumnOrderMode.Original, TaskColumnOrderMode.Planner })
            {
                __builder3.OpenComponent<MudMenuItem>(22);
                __builder3.AddComponentParameter(23, "UserAttributes", OptionAttributes(option));
                __builder3.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(option)));
                RenderFragment choice = __builder4 =>
                {
                    __builder4.OpenElement(26, "span");
                    __builder4.AddAttribute(27, "class", "tasks-order-choice");
                    __builder4.AddAttribute(28, "b-d7wjcizykw");
                    __builder4.OpenElement(29, "span");
                    __builder4.AddAttribute(30, "class", "tasks-order-check");
                    __builder4.AddAttribute(31, "aria-hidden", "true");
                    __builder4.AddAttribute(32, "b-d7wjcizykw");
                    // The check span is always emitted; only the icon inside it depends on the
                    // selected mode.
                    if (_mode == option)
                    {
                        __builder4.OpenComponent<MudIcon>(33);
                        __builder4.AddComponentParameter(34, "Icon", Icons.Material.Filled.Check);
                        __builder4.AddComponentParameter(35, "Size", Size.Small);
                        __builder4.CloseComponent();
                    }
                    __builder4.CloseElement();
                    __builder4.AddMarkupContent(36, "\r\n                        ");
                    __builder4.OpenElement(37, "span");
                    __builder4.AddAttribute(38, "b-d7wjcizykw");
                    // The enum value renders as its name.
                    __builder4.AddContent(39, option);
                    __builder4.CloseElement();
                    __builder4.CloseElement();
                };
                __builder3.AddAttribute(25, "ChildContent", choice);
                __builder3.CloseComponent();
            }
        };

        RenderFragment columnOrder = __builder2 =>
        {
            __builder2.OpenComponent<MudMenu>(18);
            __builder2.AddComponentParameter(19, "Label", "Column Order");
            __builder2.AddComponentParameter(20, "Dense", true);
            __builder2.AddAttribute(21, "ChildContent", options);
            __builder2.CloseComponent();
        };

        __builder.OpenComponent<MudMenu>(0);
        __builder.AddComponentParameter(1, "Dense", true);
        __builder.AddComponentParameter(2, "Class", "po-menu tasks-tools-menu");
        __builder.AddComponentParameter(3, "AnchorOrigin", Origin.BottomLeft);
        __builder.AddComponentParameter(4, "TransformOrigin", Origin.TopLeft);
        __builder.AddComponentParameter(5, "AriaLabel", "Tools");
        __builder.AddAttribute(6, "ActivatorContent", activator);
        __builder.AddAttribute(17, "ChildContent", columnOrder);
        __builder.CloseComponent();
        if (_localOnly)
        {
            __builder.AddMarkupContent(40, "<span class=\"tasks-order-status\" role=\"status\" b-d7wjcizykw>For this view only; local preferences are unavailable.</span>");
        }
    }

    /// <summary>
    /// This runs after every render. The guard limits loading to once per UserKey, and a new key
    /// starts a fresh load. The mode is reset to Original and sent to the parent before the await,
    /// so the parent never keeps the previous user's order while the load is pending.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_loaded && _loadedFor == UserKey)
            return;
        _loaded = true;
        var userKey = UserKey;
        _loadedFor = userKey;
        var version = ++_version;
        _mode = TaskColumnOrderMode.Original;
        _localOnly = false;
        await ValueChanged.InvokeAsync(_mode);
        var value = await TaskColumnOrderPreferences.LoadAsync(JS, userKey);
        // A choice or another load happened during the await, so this result is stale and is
        // dropped.
        if (version != _version)
            return;
        _mode = value;
        await ValueChanged.InvokeAsync(_mode);
        // Finishing OnAfterRenderAsync does not re-render by itself, so the loaded mode needs an
        // explicit render. The next pass returns early at the guard.
        StateHasChanged();
    }

    /// <summary>
    /// Marks each item as a radio-style menu entry and tags it with the mode name.
    /// </summary>
    private Dictionary<string, object> OptionAttributes(TaskColumnOrderMode mode) => new()
    {
        ["role"] = "menuitemradio",
        ["aria-checked"] = _mode == mode ? "true" : "false",
        ["data-task-column-order"] = mode.ToString()
    };

    /// <summary>
    /// The mode changes and the parent is told before the save is awaited, so the UI updates
    /// without waiting for storage.
    /// </summary>
    private async Task Choose(TaskColumnOrderMode mode)
    {
        var version = ++_version;
        var userKey = _loadedFor;
        _mode = mode;
        await ValueChanged.InvokeAsync(mode);
        var saved = await TaskColumnOrderPreferences.SaveAsync(JS, userKey, mode);
        // Only the most recent choice updates the status, so a slow earlier save cannot overwrite
        // a newer result.
        if (version == _version)
            _localOnly = !saved;
    }
}
