/*
 * Renders the job submittals screen inside the desktop frame, with the MudBlazor popover, dialog
 * and snackbar providers. Unlike the billings, contracts and extras roots, it registers no
 * focused-editor commit and injects no JS runtime. Its VM is passed as the Screen parameter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using Dorririo.UI.Components.JobComponents;
using Dorririo.UI.Jobs;

namespace DorriRio.Blazor;

public class JobSubmittalsHybridRoot : ComponentBase {
    [Parameter] public IJobSubmittalsScreen? VM { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DesktopHostFrame>(0);
        // The providers come before the content div, so dialogs, popovers and snackbars opened by
        // the screen have a host to render into.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(inner => {
            inner.OpenComponent<MudPopoverProvider>(2);
            inner.CloseComponent();
            inner.AddMarkupContent(3, "\r\n    ");
            inner.OpenComponent<MudDialogProvider>(4);
            inner.CloseComponent();
            inner.AddMarkupContent(5, "\r\n    ");
            inner.OpenComponent<MudSnackbarProvider>(6);
            inner.CloseComponent();
            inner.AddMarkupContent(7, "\r\n    ");
            inner.OpenElement(8, "div");
            inner.AddAttribute(9, "class", "je-root");
            // With no VM, the je-root div renders empty instead of creating JobSubmittals with a
            // null Screen.
            if (VM is not null) {
                inner.OpenComponent<JobSubmittals>(10);
                inner.AddComponentParameter(11, "Screen", VM);
                inner.CloseComponent();
            }
            inner.CloseElement();
        }));
        builder.CloseComponent();
    }
}
