/*
 * Copies and reads text through the browser's navigator.clipboard API over JS interop; both
 * directions write failures to the console and rethrow them to the caller.
 */
using Microsoft.JSInterop;

namespace Calteto.Blazor;

public class ClipboardService
{
    private readonly IJSRuntime _jsRuntime;

    public ClipboardService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task CopyToClipboardAsync(string text)
    {
        // Empty or whitespace-only text is ignored, leaving the clipboard's current content
        // untouched.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        try
        {
            await _jsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Clipboard copy failed: {ex.Message}");
            throw;
        }
    }

    public async Task<string?> PasteFromClipboardAsync()
    {
        try
        {
            return await _jsRuntime.InvokeAsync<string?>("navigator.clipboard.readText");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Clipboard paste failed: {ex.Message}");
            throw;
        }
    }
}
