using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Services;
using Calteto.Repository;

namespace Dorririo.UI.Tasks;

/// <summary>
/// The browser's <see cref="ITaskFile"/> — wraps the document's real <see cref="Attachment"/>.
/// </summary>
public sealed class WebTaskFile : ITaskFile
{
    private readonly ILocator _locator;

    public WebTaskFile(Attachment source, ILocator locator)
    {
        Source  = source;
        _locator = locator;
    }

    /// <summary>The backing document.</summary>
    public Attachment Source { get; }

    /// <summary>The caption the user gave the file.</summary>
    public string Description => Source.Description;

    /// <summary>
    /// The attachment type's name.
    /// </summary>
    public string Kind => Source.AttachmentType.ToString();

    /// <summary>
    /// Loads the bytes, then hands them to the browser: a PDF opens in the browser's PDF
    /// viewer, while every other type downloads under the file's description.
    /// </summary>
    public async Task ShowInNewWindow()
    {
        // Without an attachment service, whatever bytes Source already holds are used as they are.
        if (_locator.Resolve<IAttachmentService>() is { } service)
            await service.LoadAttachment(Source);

        // Nothing is opened when there are no bytes or no browser service, and the user gets no
        // message.
        if (Source.Data is not { Length: > 0 } data) return;
        if (_locator.Resolve<BlazorBrowserService>() is not { } browser) return;

        // A blank description falls back to a fixed name, so the browser always receives a usable
        // file name.
        var name = string.IsNullOrWhiteSpace(Source.Description) ? "attachment" : Source.Description;
        if (Source.AttachmentType == AttachmentType.PDF)
            await browser.OpenPdfAsync(Source.Data, name);
        else
            await browser.DownloadBytesAsync(name, Source.Data, Mime(Source.AttachmentType));
    }

    /// <summary>
    /// Types without a listed MIME type are sent as a generic binary stream, so the browser
    /// downloads them.
    /// </summary>
    private static string Mime(AttachmentType type) => type switch
    {
        AttachmentType.PDF    => "application/pdf",
        AttachmentType.JPG   => "image/jpeg",
        AttachmentType.PNG    => "image/png",
        _                     => "application/octet-stream",
    };
}
