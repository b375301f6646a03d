using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Dorririo.UI.Tasks;
using Calteto.Repository;

namespace Dorririo.UI.Components.Attachments;

/// <summary>The task-row path: operations read from the <see cref="ITaskRow"/> and changes
/// are applied onto it.</summary>
public sealed class TaskAttachmentDialogSource : IAttachmentDialogSource
{
    private readonly ITaskRow _item;

    public TaskAttachmentDialogSource(ITaskRow item)
    {
        _item = item;
    }

    /// <summary>
    /// Read-only is recomputed on every access, so it follows the task's completion state rather
    /// than freezing it when the dialog opens.
    /// </summary>
    public bool IsReadOnly => TaskCompletedGate.IsCompleted(_item);

    public string Description => _item.Description;

    public IHaveAttachments Document => _item;

    public ILocator Locator => _item.Locator;

    /// <summary>
    /// Subscriptions go straight onto the task row, so the dialog hears the row's own change
    /// notifications and this class never raises any itself.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add => _item.PropertyChanged += value;
        remove => _item.PropertyChanged -= value;
    }

    public Task LoadAttachmentsAsync() => _item.LoadAttachmentsAsync();

    public Task AddFileAsync()
    {
        _item.NewAttachment();
        return Task.CompletedTask;
    }

    public Task PasteFileAsync()
    {
        _item.AddAttachmentFromClipboard();
        return Task.CompletedTask;
    }

    public async Task<bool> OpenFileAsync(Attachment attachment)
    {
        // Matches by reference, not equality: the attachment must be the same instance a task file
        // wraps, so a reloaded copy returns false.
        var file = _item.Files.FirstOrDefault(file => ReferenceEquals(file.Source, attachment));
        if (file == null)
            return false;
        await file.ShowInNewWindow();
        return true;
    }

    public Task AddSavedAttachmentAsync(Attachment attachment)
    {
        Document.AddAttachment(attachment);
        return Task.CompletedTask;
    }

    /// <summary>Locates the task file this attachment belongs to and removes it.</summary>
    public Task RemoveSavedAttachmentAsync(Attachment attachment)
    {
        // Same reference match as opening; an attachment with no wrapping file is ignored
        // silently.
        var file = _item.Files.FirstOrDefault(file => ReferenceEquals(file.Source, attachment));
        if (file != null)
            _item.RemoveAttachment(file);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removals run before Apply so files marked for removal are gone from the row before the
    /// pending list is applied onto it. Files is copied with ToList because RemoveAttachment
    /// changes it during the loop.
    /// </summary>
    public Task ApplyChangesAsync(AttachmentDraft draft)
    {
        // Web tasks: drop the web files the draft marks for removal before applying
        if (_item is WebTaskRow)
            foreach (var file in _item.Files.ToList())
                if (file is WebTaskFile web && draft.PendingRemoves.Contains(web.Source))
                    _item.RemoveAttachment(file);

        // No save: apply the pending list onto the task
        draft.Apply(_item);
        return Task.CompletedTask;
    }
}
