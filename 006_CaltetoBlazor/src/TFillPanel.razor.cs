/*
 * Panel with header, body and footer sections whose height is set through JavaScript interop after
 * each render. It subscribes to window-resize notifications from the injected CaltetoJsInterop.
 * Each resize triggers a re-render, and OnAfterRenderAsync then calls SetFillPanelHeight on the
 * outer div again. Dispose ends the subscription.
 */
using System;
using Microsoft.AspNetCore.Components.Rendering;
using Calteto.Blazor;

namespace Calteto.Blazor;

public class TFillPanel : ComponentBase, IDisposable
{
    [Inject]
    public CaltetoJsInterop jsi { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public RenderFragment HeaderContent { get; set; }

    [Parameter]
    public RenderFragment FooterContent { get; set; }

    /// <summary>
    /// The subscription is made once and is disposed when the component is removed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        resizeSubscription ??= jsi.WindowResizeNotifications.Subscribe(WindowResized);
        await base.OnParametersSetAsync();
    }

    private IDisposable resizeSubscription;

    public void Dispose()
    {
        // Setting the field to null makes a second Dispose call do nothing.
        resizeSubscription?.Dispose();
        resizeSubscription = null;
    }

    /// <summary>
    /// Re-rendering is enough here, because the render that follows leads OnAfterRenderAsync to
    /// size the panel again.
    /// </summary>
    private void WindowResized(double size)
    {
        StateHasChanged();
    }

    /// <summary>
    /// Captured from the outer div during rendering and handed to the interop call.
    /// </summary>
    private ElementReference container;

    private ElementReference contentcontainer;

    protected override async Task OnAfterRenderAsync(Boolean firstRender)
    {
        // Runs after every render, not only the first, so changes in content also refresh the
        // height. By this point the container reference has been filled by the render that just
        // finished.
        await jsi.SetFillPanelHeight(container);
        await base.OnAfterRenderAsync(firstRender);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tfillpanel");
        __builder.AddElementReferenceCapture(2, __value => container = __value);
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "theader");
        __builder.AddContent(5, HeaderContent);
        __builder.CloseElement();
        __builder.AddMarkupContent(6, "\r\n    ");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "tbody");
        __builder.AddContent(9, ChildContent);
        __builder.AddMarkupContent(10, ";\r\n    ");
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\r\n    ");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "tfooter");
        __builder.AddContent(14, FooterContent);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
