/*
 * Renders the job manager page alone inside the desktop host frame. The MudBlazor popover, dialog
 * and snackbar providers come ahead of it, and a full-size flex container wraps it. It takes no
 * parameters, so it always shows JobManager. The container's CSS is emitted as raw markup after
 * the frame.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.Pages;

namespace DorriRio.Blazor;

public class JobManagerBlazorHost : ComponentBase
{
    /// <summary>
    /// Must name the same class as the container div below, or the page loses its full-size flex
    /// layout.
    /// </summary>
    private const string HostStyle =
        "<style>\r\n" +
        "    .job-manager-blazor-host {\r\n" +
        "        height: 100%;\r\n" +
        "        width: 100%;\r\n" +
        "        display: flex;\r\n" +
        "        flex-direction: column;\r\n" +
        "        overflow: hidden;\r\n" +
        "        background: var(--mud-palette-background, #fff);\r\n" +
        "    }\r\n" +
        "</style>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DesktopHostFrame>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudBlazor.MudPopoverProvider>(2);
            content.CloseComponent();
            content.OpenComponent<MudBlazor.MudDialogProvider>(4);
            content.CloseComponent();
            content.OpenComponent<MudBlazor.MudSnackbarProvider>(6);
            content.CloseComponent();
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "job-manager-blazor-host");
            content.OpenComponent<JobManager>(10);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
        // Emitted as a sibling after the frame at the outer builder level.
        builder.AddMarkupContent(12, HostStyle);
    }
}
