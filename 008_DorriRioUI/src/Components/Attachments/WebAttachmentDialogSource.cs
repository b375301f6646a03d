/*
 * Edits attachments directly on a supplied document, using a locator to find services. Loading
 * goes through an attachment service resolved from the locator. Adding, removing and applying a
 * draft all change the document itself. After changes it raises PropertyChanged for Attachments so
 * bound views refresh. Adding or pasting a file does nothing here, and opening works only for
 * attachments found in the document's collection.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Tasks;
using Calteto.Repository;

namespace Dorririo.UI.Components.Attachments;

/// <summary>The web path: attachments are edited directly on the owning document instance and
/// persist with the row it already saves. No separate save.</summary>
public sealed class WebAttachmentDialogSource : IAttachmentDialogSource
{
    private readonly IHaveAttachments _document;

    public WebAttachmentDialogSource(IHaveAttachments document, string description, ILocator locator)
    {
        // A null document or locator throws, while a null description becomes empty.
        _document = document ?? throw new ArgumentNullException(nameof(document));
        Locator = locator ?? throw new ArgumentNullException(nameof(locator));
        Description = description ?? string.Empty;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string Description { get; }

    public IHaveAttachments Document => _document;

    public ILocator Locator { get; }

    public async Task LoadAttachmentsAsync()
    {
        var service = Locator.Resolve<IAttachmentService>();
        // If no service is resolved, loading is skipped, but subscribers are still notified.
        if (service != null)
            await service.LoadAttachments(_document);
        RaiseAttachments();
    }

    /// <summary>
    /// These complete at once without changing anything.
    /// </summary>
    public Task AddFileAsync() => Task.CompletedTask;

    public Task PasteFileAsync() => Task.CompletedTask;

    // Saved attachments live directly in the document's collection; open them via WebTaskFile.
    public async Task<bool> OpenFileAsync(Attachment attachment)
    {
        // A null collection counts as not containing the attachment, so the result is false.
        if (!(_document.Attachments?.Contains(attachment) ?? false))
            return false;
        await new WebTaskFile(attachment, Locator).ShowInNewWindow();
        return true;
    }

    public Task AddSavedAttachmentAsync(Attachment attachment)
    {
        // The event is raised every time, with no check of whether the add changed anything.
        _document.AddAttachment(attachment);
        RaiseAttachments();
        return Task.CompletedTask;
    }

    public Task RemoveSavedAttachmentAsync(Attachment attachment)
    {
        // The event is raised only when Remove returns true, so a null collection or a missing
        // attachment raises nothing.
        if (_document.Attachments?.Remove(attachment) == true)
            RaiseAttachments();
        return Task.CompletedTask;
    }

    public Task ApplyChangesAsync(AttachmentDraft draft)
    {
        draft.Apply(_document);
        RaiseAttachments();
        return Task.CompletedTask;
    }

    /// <summary>Raised after any mutation so subscribers see the attachments changed.</summary>
    private void RaiseAttachments() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Cards.Documents.IHaveAttachments.Attachments)));
}
