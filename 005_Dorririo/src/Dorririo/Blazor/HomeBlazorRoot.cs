using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using Dorririo.UI;

namespace DorriRio.Blazor;

/// <summary>
/// Hosts the home page (008 HomePage, the quick search that HomeViewModel's tab shows) with the
/// popover, dialog and snackbar providers; the page resolves its own view model.
/// </summary>
public class HomeBlazorRoot : ComponentBase {
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DesktopHostFrame>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(inner => {
            inner.OpenComponent<MudPopoverProvider>(2);
            inner.CloseComponent();
            inner.OpenComponent<MudDialogProvider>(3);
            inner.CloseComponent();
            inner.OpenComponent<MudSnackbarProvider>(4);
            inner.CloseComponent();
            inner.OpenElement(5, "div");
            inner.AddAttribute(6, "class", "home-hybrid-root");
            inner.OpenComponent<HomePage>(7);
            inner.CloseComponent();
            inner.CloseElement();
        }));
        builder.CloseComponent();
    }
}
