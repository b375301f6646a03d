/*
 * Hosts the job extras panel inside the desktop frame, with the MudBlazor popover, dialog and
 * snackbar providers around it. A VM that implements IFocusedEditorHost receives a registered
 * callback that commits the focused browser input through JS interop. When the VM instance
 * changes, the old registration is removed before the new one is added. Dispose performs the final
 * removal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using Dorririo.UI.Components;
using Dorririo.UI.Components.JobComponents;
using Dorririo.UI.Jobs;

namespace DorriRio.Blazor;

public class JobExtrasHybridRoot : ComponentBase, IDisposable {
    [Parameter] public IJobExtrasScreen? VM { get; set; }
    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;

    private IFocusedEditorHost? _editorHost;
    /// <summary>
    /// Stored so that Unregister receives the exact delegate that was registered.
    /// </summary>
    private Func<Task<FocusedCommitOutcome>>? _commit;

    protected override void OnParametersSet() {
        base.OnParametersSet();
        var host = VM as IFocusedEditorHost;
        // Returning when the host is unchanged avoids registering the callback again on every
        // parameter update.
        if (ReferenceEquals(_editorHost, host)) return;
        DetachEditor();
        _editorHost = host;
        if (host is null) return;
        _commit = CommitFocusedEdit;
        host.FocusedEditors.Register(_commit);
    }

    private Task<FocusedCommitOutcome> CommitFocusedEdit() =>
        FocusedInputCommit.CommitFocused(JS, TimeSpan.FromSeconds(5));

    private void DetachEditor() {
        if (_editorHost is not null && _commit is not null)
            _editorHost.FocusedEditors.Unregister(_commit);
        _editorHost = null;
        _commit = null;
    }

    public void Dispose() => DetachEditor();

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DesktopHostFrame>(0);
        // Sequence numbers are literal constants so the renderer can diff consistently.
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
            inner.OpenComponent<JobExtrasPanel>(10);
            inner.AddComponentParameter(11, "VM", VM);
            inner.CloseComponent();
            inner.CloseElement();
        }));
        builder.CloseComponent();
    }
}
