using System.ComponentModel;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace Dorririo.UI.Components.Attachments;

/// <summary>Abstraction over where an attachment dialog's attachments live. Two
/// implementations: the task-row path and the web path, which edits the owning
/// document directly.</summary>
public interface IAttachmentDialogSource : INotifyPropertyChanged
{
    string Description { get; }
    IHaveAttachments Document { get; }
    /// <summary>The locator for resolving attachment services.</summary>
    ILocator Locator { get; }
    /// <summary>Whether the dialog is read-only (a completed task). Default editable.</summary>
    bool IsReadOnly => false;
    /// <summary>
    /// Implementations raise PropertyChanged for Attachments after loading, so a bound list
    /// refreshes once the load finishes.
    /// </summary>
    Task LoadAttachmentsAsync();
    /// <summary>
    /// The web implementation treats add and paste as no-ops, so callers can't rely on a file
    /// appearing after these complete.
    /// </summary>
    Task AddFileAsync();
    Task PasteFileAsync();
    /// <summary>Opens a saved attachment in a new app window. Returns false if it's not in this
    /// source.</summary>
    Task<bool> OpenFileAsync(Attachment attachment);
    Task AddSavedAttachmentAsync(Attachment attachment);
    Task RemoveSavedAttachmentAsync(Attachment attachment);
    /// <summary>
    /// Applies the draft's pending list onto the document; neither implementation saves here,
    /// persistence is left to whoever saves the owning row.
    /// </summary>
    Task ApplyChangesAsync(AttachmentDraft draft);
}
