/*
 * Bridges browser actions (opening URLs and PDFs, downloading text or bytes, picking files and
 * reading the clipboard) to functions in one JavaScript module. The module is imported on first
 * use through a Lazy task, and later calls await that same task, so the import runs once per
 * service instance. Text and binary payloads cross to the browser as base64 strings.
 */
using Microsoft.JSInterop;
using Dorririo.UI.Tasks;
using Calteto.Tools;

namespace Dorririo.UI.Services;

public class BlazorBrowserService(IJSRuntime js)
{
    /// <summary>
    /// A failed import leaves a faulted task in the Lazy, so every later call rethrows that same
    /// error.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask = new(() => LoadModuleAsync(js));

    public async Task OpenUrlAsync(string url)
    {
        if (url.IsEmpty())
            return;

        var module = await _moduleTask.Value;
        await module.InvokeVoidAsync("openUrl", url);
    }

    public async Task DownloadTextAsync(string fileName, string content, string contentType = "application/json")
    {
        var module = await _moduleTask.Value;

        // Text becomes UTF-8 bytes before base64, e.g. "ab" is bytes 0x61 0x62 and is sent as
        // "YWI=".
        var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(content));
        await module.InvokeVoidAsync("downloadBase64", fileName, base64, contentType);
    }

    public async Task DownloadBytesAsync(string fileName, byte[] content, string contentType = "application/octet-stream")
    {
        var module = await _moduleTask.Value;

        await module.InvokeVoidAsync("downloadBytes", fileName, Convert.ToBase64String(content), contentType);
    }

 
    public async Task<BrowserFilePick> PickFileAsync() =>
        await (await _moduleTask.Value).InvokeAsync<BrowserFilePick>(
            "pickFile", ".pdf,.png,.jpg,.jpeg");

    public async Task<BrowserFilePick> PasteClipboardAsync() =>
        await (await _moduleTask.Value).InvokeAsync<BrowserFilePick>("pasteClipboard");

    public async Task<ClipboardFile> ReadClipboardFileAsync() =>
        await (await _moduleTask.Value).InvokeAsync<ClipboardFile>("readClipboardFile");

    public async Task OpenPdfAsync(byte[] pdf, string fileName = null)
    {
        // Null or zero-length input returns before the module is loaded.
        if (pdf is null || pdf.Length == 0)
            return;

        var module = await _moduleTask.Value;
        // Without a name the browser side receives "Report.pdf".
        await module.InvokeVoidAsync("openPdfBytes", Convert.ToBase64String(pdf), fileName ?? "Report.pdf");
    }

    public sealed class ClipboardFile
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string Base64 { get; set; }
    }

    private static async Task<IJSObjectReference> LoadModuleAsync(IJSRuntime js) =>
        await js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/Dorririo.UI/dorririoInterop.js");
}
