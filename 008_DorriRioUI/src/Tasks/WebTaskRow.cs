using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Services;
using Calteto.Repository;

namespace Dorririo.UI.Tasks;

/// <summary>
/// The browser's <see cref="ITaskRow"/>. It wraps a real repository <see cref="TaskItem"/>
/// document, so any change is an ordinary mutation of that document. It holds no persistence
/// logic of its own.
/// </summary>
/// <remarks>
/// It round-trips the <b>whole</b> row: every member is a real read/write against the
/// document, not a stub.
/// </remarks>
public sealed class WebTaskRow : MainDocumentVM<TaskItem>, ITaskRow, IHaveAttachments
{
    public WebTaskRow(TaskItem item, ILocator locator) : base(item, locator) { }

    // ---- ITaskRow content ---------------------------------------------------

    public string Description
    {
        get => doc.Description ?? string.Empty;
        set => doc.Description = value ?? string.Empty;
    }

    public UserLink AssignedTo
    {
        get => doc.AssignedTo;
        set => doc.AssignedTo = value;
    }

    public DateTime DateCreated
    {
        get => doc.DateCreated;
        set => doc.DateCreated = value;
    }

    /// <summary>
    /// The due date, expressed on the viewer clock.
    /// </summary>
    public DateTime? DateDue
    {
        get => doc.DateDue is { } due
            ? TaskDueClock.ToViewer(due, doc.DueTimeSet, TaskDueClock.Viewer)
            : null;
        // Passing null for the time flag leaves the decision about the time part to
        // TaskDueClock.WriteViewer.
        set => TaskDueClock.WriteViewer(doc, value, null);
    }

    /// <summary>Whether the due date carries a time. See <see cref="TaskDueClock"/>.</summary>
    public bool DueTimeSet
    {
        get => doc.DueTimeSet;
        // The current due value is converted to the viewer clock before rewriting, so toggling the
        // time flag keeps the same instant and only changes whether a time is carried.
        set => TaskDueClock.WriteViewer(doc, doc.DateDue is { } due ? TaskDueClock.ToViewer(due, doc.DueTimeSet, TaskDueClock.Viewer) : null, value);
    }

    /// <summary>
    /// Sets the due date and whether it carries a time as one write.
    /// </summary>
    public void SetDue(DateTime? due, bool? dueTimeSet)
        => TaskDueClock.WriteViewer(doc, due, dueTimeSet);

    public bool Completed
    {
        get => doc.Completed;
        set
        {
            // Setting the same value again is ignored, so an existing completion stamp and
            // completer are kept.
            if (doc.Completed == value) return;
            doc.Completed = value;
            if (value)
            {
                // The completion stamp uses local clock time, unlike the due date, which goes
                // through the viewer clock.
                doc.CompletedOn = DateTime.Now;
                // With no current user, the task is still marked complete with a stamp, and
                // CompletedBy keeps whatever it held before.
                if (Locator.Current.CurrentUser() is { } user) doc.CompletedBy = user;
            }
            else
            {
                // Reopening clears both the stamp and the completer, so a later completion records
                // fresh values.
                doc.CompletedOn = null;
                doc.CompletedBy = null;
            }
        }
    }

    public DateTime? CompletedOn
    {
        get => doc.CompletedOn;
        set => doc.CompletedOn = value;
    }

    public UserLink CompletedBy
    {
        get => doc.CompletedBy;
        set => doc.CompletedBy = value;
    }

    public string Bucket
    {
        get => doc.Bucket;
        set => doc.Bucket = value;
    }

    public string Notes
    {
        get => doc.Notes;
        set => doc.Notes = value;
    }

    public double Importance
    {
        get => doc.Importance;
        set => doc.Importance = value;
    }

    public bool Private
    {
        get => doc.Private;
        set => doc.Private = value;
    }

    public UserLink CreatedBy
    {
        get => doc.CreatedBy;
        set => doc.CreatedBy = value;
    }

    /// <summary>
    /// The glue children — the things this task is linked to.
    /// </summary>
    public ObservableDocumentCollection<Glue> Glue
    {
        get => doc.Glue;
        set => doc.Glue = value;
    }

    /// <summary>
    /// The step collection the document already holds.
    /// </summary>
    public ObservableDocumentCollection<TaskStep> Steps => doc.Steps;

    /// <summary>
    /// The glue captions joined for display, via the core's
    /// <c>DocumentGlueEX.GetGlueText</c>.
    /// </summary>
    public string GlueText => DocumentGlueEX.GetGlueText(this);

    /// <summary>
    /// The document's real <see cref="Attachment"/>s.
    /// </summary>
    ObservableDocumentCollection<Attachment> IHaveAttachments.Attachments
    {
        get => doc.Attachments;
        set => doc.Attachments = value;
    }

    public bool HasFiles => doc.Attachments?.Count > 0;

    /// <summary>
    /// A missing collection yields no files, and each call wraps every attachment in a new
    /// WebTaskFile.
    /// </summary>
    public IEnumerable<ITaskFile> Files => (doc.Attachments ?? [])
        .Select(file => (ITaskFile)ToTaskFile(file));

    /// <summary>
    /// Adds a step, creating the document's step collection on first use.
    /// </summary>
    public void AddStep(TaskStep step)
    {
        if (doc.Steps is null)
        {
            doc.Steps = [];
            // Steps reads doc.Steps directly, so the new collection replacing null has to be
            // announced before the first add.
            RaisePropertyChanged(nameof(Steps));
        }
        doc.Steps.Add(step);
    }

    // ---- File section -------------------------------------------------------

    /// <summary>
    /// Opens the file picker and adds the chosen file.
    /// </summary>
    public void NewAttachment() => _ = AddPickedAsync(paste: false);

    /// <summary>
    /// The editor's "Paste" button — adds a file from the clipboard.
    /// </summary>
    public void AddAttachmentFromClipboard() => _ = AddPickedAsync(paste: true);

    /// <summary>
    /// Removes a file from the document.
    /// </summary>
    public void RemoveAttachment(ITaskFile file)
    {
        if (file is not WebTaskFile webFile || doc.Attachments is null) return;
        // A file that is no longer in the collection raises no change notifications.
        if (!doc.Attachments.Remove(webFile.Source)) return;
        RaisePropertyChanged(nameof(HasFiles));
        RaisePropertyChanged("Attachments");
    }

    /// <summary>
    /// Loads the document's attachments through the attachment service and refreshes the
    /// file state.
    /// </summary>
    public async Task LoadAttachmentsAsync()
    {
        // Without an attachment service the load is skipped, and no change is raised.
        if (Locator.Resolve<IAttachmentService>() is not { } service) return;
        await service.LoadAttachments(doc);
        RaisePropertyChanged(nameof(HasFiles));
        RaisePropertyChanged("Attachments");
    }

    /// <summary>
    /// Opens the browser's file picker — or the clipboard — and lands whatever the user
    /// hands back on the row as a core <see cref="Attachment"/> built by
    /// <see cref="AttachmentPick"/>, then saves it through the attachment service.
    /// </summary>
    private async Task AddPickedAsync(bool paste)
    {
        try
        {
            if (Locator.Resolve<ITaskFilePicker>() is not { } picker) return;
            var picked = paste ? await picker.PasteAsync() : await picker.PickAsync();
            // A null pick means the user gave nothing back, and nothing is reported.
            if (picked is null) return;

            if (AttachmentPick.TryCreate(picked.Name, picked.Data) is not { } attachment)
            {
                // An unsupported file with content is reported; an empty pick stays silent.
                if (picked.Data is { Length: > 0 })
                    Locator.Resolve<ISnackbar>()?.Add(AttachmentPick.UnsupportedFileMessage(picked.Name), Severity.Warning);
                return;
            }

            // The attachment is marked new before it is added, so the save that follows treats it
            // as an insert.
            attachment.SetAsNew();
            ((IHaveAttachments)doc).AddAttachment(attachment);

            // Without an attachment service the file stays on the document unsaved, but the change
            // is still raised.
            if (Locator.Resolve<IAttachmentService>() is { } service)
                await service.SaveAttachment(attachment);

            RaisePropertyChanged(nameof(HasFiles));
            RaisePropertyChanged("Attachments");
        }
        catch (Exception ex) when (AttachmentPick.IsUserCancel(ex)) { }
        catch (Exception ex)
        {
            // Cancellations are filtered out by the filter above; anything else is reported and
            // shown to the user, never rethrown.
            Locator.SendError(ex);
            Locator.Resolve<ISnackbar>()?.Add("Could not add the attachment.", Severity.Error);
        }
    }

    /// <summary>Pairs the domain file with the row's locator.</summary>
    private WebTaskFile ToTaskFile(Attachment file) => new(file, Locator);
}
