using Cards.Services.Files;

using Calteto.Blazor;

namespace Dorririo.UI.Services;

// Browser implementation of the file-save port. The bytes are handed to the
// browser as a download and the browser picks the destination, so the
// suggested file name is the only path known on this side.
public sealed class BrowserFileSaveService : IFileSaveService
{
    private readonly BlazorBrowserService _browser;

    public BrowserFileSaveService(BlazorBrowserService browser)
        => _browser = browser;

    // Succeeded means the bytes were handed to the browser; whether the user
    // completed the download is not observable here. Failures are reported as
    // a result rather than thrown.
    public async Task<FileSaveResult> SaveAsync(
        string suggestedFileName, string contentType, byte[] content, CancellationToken ct = default)
    {
        // Cancellation is checked only before the download is handed over.
        ct.ThrowIfCancellationRequested();

        try
        {
            await _browser.DownloadBytesAsync(suggestedFileName, content, contentType);
            return new FileSaveResult(FileSaveStatus.Downloaded, suggestedFileName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return new FileSaveResult(FileSaveStatus.Failed, null, ex.Message);
        }
    }
}
