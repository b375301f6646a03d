/*
 * Blazor page that lets the user grant access to a local folder through a JavaScript module and
 * lists that folder's entries. After the first render it imports the module, then tries to reuse a
 * directory handle stored under the key "userFolder", keeping it only if its permission still
 * checks out. Picking a folder replaces the current handle, stores it under that same key and
 * lists it. Status, the current handle and the entry list are the shared state that
 * BuildRenderTree reads to choose which buttons and list to show.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Calteto.Blazor.Components;

[Route("/filesystem")]
public class FileSystemAccess : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Assigned once in the first OnAfterRenderAsync; the other methods reach it through !, so they
    /// rely on that import having finished.
    /// </summary>
    private IJSObjectReference? _fsModule;
    /// <summary>
    /// JS reference to the chosen directory; null means no folder yet, which makes LoadFiles return
    /// at once and leaves only the Pick a Folder button.
    /// </summary>
    private IJSObjectReference? CurrentHandle;
    private List<Entry> Files = new();
    private string Status = "Not initialized";
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// JS interop is reliably available only after rendering, so the import waits for the first
    /// render and runs just once.
    /// </summary>
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _fsModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Calteto.Blazor/js/fs-access.js");
            await TryRestoreHandle();
        }
    }

    private async Task TryRestoreHandle()
    {
        try
        {
            Status = "Trying to restore previous folder...";
            // Re-render now so the message shows while the JS calls below are awaited.
            StateHasChanged();

            var savedHandle = await _fsModule!.InvokeAsync<IJSObjectReference?>("getDirectoryHandle", "userFolder");

            if (savedHandle != null)
            {
                // A stored handle can lose its permission, so it becomes current only if
                // verifyPermission returns true.
                var hasPermission = await _fsModule.InvokeAsync<bool>("verifyPermission", savedHandle);

                if (hasPermission)
                {
                    CurrentHandle = savedHandle;
                    Status = "✅ Restored previous folder access";
                    // LoadFiles re-renders on its own, so returning here skips the StateHasChanged
                    // at the end.
                    await LoadFiles();
                    return;
                }
            }

            Status = "No saved folder or permission was revoked.";
        }
        catch (Exception ex)
        {
            Status = "Error restoring: " + ex.Message;
        }

        StateHasChanged();
    }

    private async Task PickNewFolder()
    {
        try
        {
            Status = "Opening folder picker...";
            StateHasChanged();

            // If the picker throws, this assignment never happens and the previous handle stays.
            CurrentHandle = await _fsModule!.InvokeAsync<IJSObjectReference>("pickDirectory");

            // Stored under the key TryRestoreHandle reads, so a later visit can restore this
            // folder.
            await _fsModule.InvokeVoidAsync("saveDirectoryHandle", "userFolder", CurrentHandle);

            Status = "✅ Folder selected and permission saved";
            await LoadFiles();
        }
        catch (Exception ex)
        {
            // Any exception whose message contains "user" is reported as a cancellation; others
            // show their message.
            Status = ex.Message.Contains("user") ? "User cancelled the picker." : "Error: " + ex.Message;
        }

        StateHasChanged();
    }

    private async Task LoadFiles()
    {
        if (CurrentHandle == null) return;

        try
        {
            var result = await _fsModule!.InvokeAsync<Entry[]>("listFiles", CurrentHandle);
            // Replaces the whole list; if listing throws, the previous entries stay on screen.
            Files = result.ToList();
            Status = $"Loaded {Files.Count} entries";
        }
        catch (Exception ex)
        {
            Status = "Error listing files: " + ex.Message;
        }

        StateHasChanged();
    }

    private async Task RefreshFiles()
    {
        await LoadFiles();
    }

    public async ValueTask DisposeAsync()
    {
        if (_fsModule != null)
            await _fsModule.DisposeAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match nodes between
    /// renders; with a handle set, 4 to 12 are emitted and 13 to 16 are skipped.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h3>Persistent File System Access</h3>\r\n\r\n");
        __builder.OpenElement(1, "p");
        __builder.AddMarkupContent(2, "<strong>Status:</strong> ");
        __builder.AddContent(3, Status);
        __builder.CloseElement();
        if (CurrentHandle != null)
        {
            __builder.OpenElement(4, "button");
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshFiles));
            __builder.AddAttribute(6, "class", "btn btn-primary");
            __builder.AddContent(7, "Refresh Folder");
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n    ");
            __builder.OpenElement(9, "button");
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PickNewFolder));
            __builder.AddAttribute(11, "class", "btn btn-secondary");
            __builder.AddContent(12, "Pick Different Folder");
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(13, "button");
            __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PickNewFolder));
            __builder.AddAttribute(15, "class", "btn btn-success");
            __builder.AddContent(16, "Pick a Folder");
            __builder.CloseElement();
        }
        if (Files.Any())
        {
            __builder.AddMarkupContent(17, "<h5>Files & Folders in selected directory:</h5>\r\n    ");
            __builder.OpenElement(18, "ul");
            foreach (var entry in Files)
            {
                __builder.OpenElement(19, "li");
                // Only the kind "directory" gets bold text with a folder icon; every other kind is
                // shown as a plain span.
                if (entry.Kind == "directory")
                {
                    __builder.OpenElement(20, "strong");
                    __builder.AddMarkupContent(21, "📁 ");
                    __builder.AddContent(22, entry.Name);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(23, "span");
                    __builder.AddMarkupContent(24, "📄 ");
                    __builder.AddContent(25, entry.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
    private record Entry(string Name, string Kind, IJSObjectReference Handle);
}
#pragma warning restore 1591
