/*
 * Renders the tasks page inside the desktop frame with the MudBlazor popover, dialog and snackbar
 * providers, under a tasks-hybrid-root div instead of je-root. No focused-editor registration is
 * made here.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using Dorririo.UI.Tasks;

using DorriRio.Blazor;
using DorriRio.Tasks;

namespace DorriRio.Blazor;

public class TasksHybridRoot : ComponentBase {
    [Parameter] public TaskManagerViewModelBase? VM { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DesktopHostFrame>(0);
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
            inner.AddAttribute(9, "class", "tasks-hybrid-root");
            inner.OpenComponent<TasksPage>(10);
            // The VM reaches TasksPage typed as ITaskWorkbench. A null VM passes through the cast
            // as null, and the page is still created.
            inner.AddComponentParameter(11, "VM", (ITaskWorkbench?)VM);
            inner.CloseComponent();
            inner.CloseElement();
        }));
        builder.CloseComponent();
    }
}
