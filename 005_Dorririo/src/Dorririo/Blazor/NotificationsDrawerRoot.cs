/*
 * Renders the notifications panel inside the desktop frame, under a hybrid-notifications-host div.
 * Only the popover provider is included, with no dialog or snackbar provider, and the panel is
 * given no parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using Dorririo.UI.Components.Notifications;

namespace DorriRio.Blazor;

public class NotificationsDrawerRoot : ComponentBase {
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DesktopHostFrame>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(inner => {
            inner.OpenComponent<MudPopoverProvider>(2);
            inner.CloseComponent();
            inner.AddMarkupContent(3, "\r\n    ");
            inner.OpenElement(4, "div");
            inner.AddAttribute(5, "class", "hybrid-notifications-host");
            inner.OpenComponent<NotificationsPanel>(6);
            inner.CloseComponent();
            inner.CloseElement();
        }));
        builder.CloseComponent();
    }
}
