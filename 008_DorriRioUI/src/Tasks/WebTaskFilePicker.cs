/*
 * Turns a browser file pick or clipboard paste into a task attachment. It decodes the base64 bytes
 * and infers the attachment type from the MIME type and the file name.
 */
using Cards.Documents;
using Dorririo.UI.Services;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Gets an attachment through the browser, from its file picker or the clipboard.
/// </summary>
public sealed class WebTaskFilePicker : ITaskFilePicker
{
    private readonly BlazorBrowserService _browser;

    public WebTaskFilePicker(BlazorBrowserService browser)
    {
        _browser = browser;
    }

    public async Task<TaskFilePick?> PickAsync()
    {
        return ToPick(await _browser.PickFileAsync());
    }

    public async Task<TaskFilePick?> PasteAsync()
    {
        return ToPick(await _browser.PasteClipboardAsync());
    }

    /// <summary>
    /// Returns null when there is no pick, when the base64 is blank or malformed, or when it
    /// decodes to zero bytes, so callers treat every one of these cases as no file.
    /// </summary>
    private static TaskFilePick? ToPick(BrowserFilePick? picked)
    {
        if (picked is null || string.IsNullOrWhiteSpace(picked.Base64))
            return null;

        byte[] bytes;
        try
        {
            bytes = Convert.FromBase64String(picked.Base64);
        }
        catch (FormatException)
        {
            return null;
        }

        if (bytes.Length == 0)
            return null;

        return new TaskFilePick(picked.Name, Kind(picked.Type, picked.Name), bytes);
    }

    private static AttachmentType Kind(string mime, string name)
    {
        // Joining the MIME type and the name lets either one decide. The checks run pdf, then png,
        // then jpeg/jpg, and the first substring match wins, so type "image/png" with name
        // "scan.pdf" gives PDF.
        var text = mime + " " + name;

        if (text.Contains("pdf", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.PDF;
        if (text.Contains("png", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.PNG;
        if (text.Contains("jpeg", StringComparison.OrdinalIgnoreCase)
            || text.Contains("jpg", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.JPG;

        // Anything matching none of the substrings is kept as a plain file.
        return AttachmentType.File;
    }
}

/// <summary>A file picked by the browser, its bytes as base64.</summary>
public sealed record BrowserFilePick(string Name, string Type, string Base64);
