using Cards.Services;
using DynamicData;
using Microsoft.Extensions.DependencyInjection;
using DorriRio;
using DorriRio.Tasks;
using Dorririo.UI.Tasks;
using DorriRio.Shell;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;
using Cards.Documents;

namespace Cards.Documents;


/// <summary>
/// View model over a TaskItem. Most properties pass straight through to the document, so the
/// document holds the state and this class adds no copy of it.
/// </summary>
public class TaskItemVM : MainDocumentVM<TaskItem>, IHaveAttachmentsVM, IHaveAttachments, ITaskItemVM, ITaskItem, IGlueableVM, ITaskRow
{
    private IAttachmentVM selectedAttachment;
    
    IAttachmentService _aservice;
    ISystemClipboardService _clipboard;

    WebTaskGlueSearch _linkPanelVM;

    IUserLinkService _users;

    /// <summary>
    /// The DI container uses this constructor when it creates the view model. The other constructor
    /// wraps an item that already exists.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public TaskItemVM(ILocator loc, IUserLinkService userv)
        : base(loc)
    {
        _users = userv;
        _aservice = loc.Resolve<IAttachmentService>();
        _clipboard = loc.Resolve<ISystemClipboardService>();
    }

    public TaskItemVM(TaskItem item, ILocator loc, UserLinkService userv)
        : base(item, loc)
    {
        _users = userv;
        _aservice = loc.Resolve<IAttachmentService>();
        _clipboard = loc.Resolve<ISystemClipboardService>();
    }


    /// <summary>
    /// Resolved on first access and then kept for the life of this view model.
    /// </summary>
    public WebTaskGlueSearch LinkPanelDataContext => _linkPanelVM ??= Locator.Resolve<WebTaskGlueSearch>();


    public IHaveAttachments GetAttachmentDoc()
    { return doc; }
    public void RaiseAttachmentsChanged() => RaisePropertyChanged(nameof(Attachments));

    public DocumentSet<UserLink> UserLinks => _users.Links;
    #region Attachments

    public void AddAttachmentFromClipboard()
    {
        try
        {
            // A file the app cannot attach is reported and the paste stops here, so the
            // unsupported file is never read.
            if (ClipboardExtensions.ReportRejectedClipboardFile(_clipboard, Locator)) return;
            var (type, file) = ClipboardExtensions.GetAttachment(_clipboard);
            // An empty clipboard, or a cancelled read, adds nothing.
            if (!AttachmentPick.HasPayload(type, file)) return;
            DorriRio.AttachmentExtensions.AddNewAttachment(this, (type, file));
        }
        catch (Exception ex) when (AttachmentPick.IsUserCancel(ex)) { /* user cancelled */ }
    }

    public void NewAttachment()
    {
        _aservice.AddNewAttachment(this);
       
    }
    internal void RemoveAttachment(IAttachment a)
    {
        // An item that is not in the collection is ignored, but the change is still raised.
        if (doc.Attachments is null) return;
        var index = doc.Attachments.IndexOf(a);
        if (index >= 0) doc.Attachments.RemoveAt(index);
        RaisePropertyChanged(nameof(Attachments));
    }
    public void RemoveAttachment(IAttachmentVM avm)
    {
        // Only view models that wrap an Attachment are removed. Any other item is ignored.
        if (avm?.Item is Attachment a) RemoveAttachment((IAttachment)a);
    }


    public void RemoveAttachment(ITaskFile file)
    {
        if (file is IAttachmentVM avm) RemoveAttachment(avm);
    }
    #endregion

  
    /// <summary>
    /// A null Attachments compares as null, not true, so this gives false.
    /// </summary>
    public bool HasFiles => Attachments?.Count > 0;
    public IEnumerable<ITaskFile> Files => Attachments is null ? Array.Empty<ITaskFile>() : Attachments.Cast<ITaskFile>();

    public Task LoadAttachmentsAsync()
    {
        var svc = Locator.Resolve<IAttachmentService>();
        return svc is null ? Task.CompletedTask : this.LoadAttachmentsAsync(svc);
    }

    public System.Windows.Input.ICommand CopyAttachmentCommand => _addAttachmentCommand ??= new RelayCommandAction(CopyAttachment);
    System.Windows.Input.ICommand _addAttachmentCommand;

    void CopyAttachment()
    {
        // AsImage returns null for anything but Image and Signature attachments, so a PDF leaves
        // the clipboard untouched.
        if (SelectedAttachment is AttachmentVM vm &&  vm.Item is not null)
        {
            var bitmap = vm.AsImage();
            if (bitmap is not null) System.Windows.Clipboard.SetData(System.Windows.DataFormats.Bitmap, bitmap);
        }
    }

    public IAttachmentVM SelectedAttachment 
    { 
        get => selectedAttachment; 
        set => Set(ref selectedAttachment, value); 
    }

    public void AttachmentsRefreshView()
    {
        RaisePropertyChanged(nameof(Attachments));
    }

    public UserLink AssignedTo
    {
        get => doc.AssignedTo;
        set => doc.AssignedTo = value;
    }
    public bool Private
    {
        get => doc.Private;
        set => doc.Private = value;
    }
    public ObservableDocumentCollection<TaskStep> Steps => doc.Steps;

    public void AddStep(TaskStep step)
    {
        // Steps is created on the first add. Bindings must be told about the new collection,
        // because they were bound to null.
        if (doc.Steps is null)
        {
            doc.Steps = new ObservableDocumentCollection<TaskStep>();
            RaisePropertyChanged(nameof(Steps));
        }

        doc.Steps.Add(step);
    }

    DocumentSet<AttachmentVM>? _attachments;

    /// <summary>
    /// Built once on first access and cached. It follows the attachment collection that was present
    /// at that moment.
    /// </summary>
    public DocumentSet<AttachmentVM> Attachments => _attachments ??= GetAttchments();
    
    DocumentSet<AttachmentVM> GetAttchments()
    {
        // Transform needs a source collection, so an empty one is stored on the document first.
        doc.Attachments ??= new ObservableDocumentCollection<Attachment>();
        return doc.Attachments.Transform(a => new AttachmentVM(a, Locator));
    }


    public string Description
    {
        get => doc.Description;
        set => doc.Description = value;
    }

    public bool NotCompleted => !Completed;
   
    public bool Completed
    {
        get => doc.Completed;
        set
        {
            // Setting the current value again keeps the original CompletedOn and CompletedBy.
            if (doc.Completed != value)
            {
                doc.Completed = value;
                if (doc.Completed)
                {
                    // Local time, not UTC.
                    doc.CompletedOn = DateTime.Now;
                    doc.CompletedBy = (UserLink)Locator.Current.CurrentUser();

                    // Completing a supertask offers to complete its open
                    // subtasks too.
                    TaskSubtaskCompletion.NoteChecked(this, AskAboutSubtasks);
                }
                else
                {
                    // Unchecking clears who completed the task and when, so a later completion
                    // records them again.
                    doc.CompletedOn = null;
                    doc.CompletedBy = null;
                }
            }
        }
    }

    /// <summary>
    /// Put the supertask-completion question to the user, tailored to
    /// <paramref name="openCount"/>. Returns the answer as a completed
    /// task: Yes / No / null (cancelled).
    /// </summary>
    private Task<bool?> AskAboutSubtasks(int openCount)
    {
        // Stays null when the dialog is cancelled.
        bool? answer = null;
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // The dialog must run on the UI thread. With no application (no dispatcher), it is shown
        // on the calling thread.
        if (dispatcher is not null && !dispatcher.CheckAccess())
            dispatcher.Invoke(() => answer = DialogService.Ask(
                TaskSubtaskCompletion.Message(openCount), Locator, "Complete subtasks"));
        else
            answer = DialogService.Ask(
                TaskSubtaskCompletion.Message(openCount), Locator, "Complete subtasks");
        // The dialog is modal and has already returned, so the answer is wrapped in a task that is
        // already complete.
        return Task.FromResult(answer);
    }

    public DateTime? DateDue
    {
        // The stored due date is shown in the viewer's zone; TaskDueClock
        // does the conversion both ways.
        get
        {
            // No stored due date shows as no due date.
            if (doc.DateDue is not DateTime utc) return null;
            return TaskDueClock.ToViewer(utc, doc.DueTimeSet, TaskDueClock.Viewer);
        }
        set => TaskDueClock.WriteViewer(doc, value);
    }

    public bool DueTimeSet
    {
        get => doc.DueTimeSet;
        set
        {
            // The current due date is read back as the viewer sees it, using the old flag, then
            // written again with the new flag. Only the time-set flag changes meaning; the shown
            // date is carried over.
            var viewerDue = doc.DateDue is DateTime utc
                ? (DateTime?)TaskDueClock.ToViewer(utc, doc.DueTimeSet, TaskDueClock.Viewer)
                : null;
            TaskDueClock.WriteViewer(doc, viewerDue, value);
        }
    }

    public double Importance { get => doc.Importance; set => doc.Importance = value; }

    public string? Bucket { get => doc.Bucket; set => doc.Bucket = value; }

    public string Notes { get => doc.Notes; set => doc.Notes = value; }

    public UserLink CreatedBy { get => doc.CreatedBy; set => doc.CreatedBy = value; }
    public DateTime DateCreated { get => doc.DateCreated; set => doc.DateCreated = value; }
    public DateTime? CompletedOn { get => doc.CompletedOn; set => doc.CompletedOn = value; }
    public UserLink? CompletedBy { get => doc.CompletedBy; set => doc.CompletedBy = value; }

    public ObservableDocumentCollection<Glue> Glue { get => doc.Glue; set => doc.Glue = value; }

    /// <summary>
    /// The interface exposes the raw Attachment collection. The public Attachments property exposes
    /// the view-model set built over it.
    /// </summary>
    ObservableDocumentCollection<Attachment> IHaveAttachments.Attachments { get => doc.Attachments; set => doc.Attachments = value; }

    
    public string GlueText => this.GetGlueText();

    AttachmentVM ToVm(Attachment a) => new AttachmentVM(a,Locator);
}

#region Byte Array Attachment
public record class ByteAttachment(byte[] data, AttachmentType? type) { }
#endregion

public static class DataVM_Extensions
{
    /// <summary>
    /// Checks if a directional glue has already been created.
    /// </summary>
    /// <param name="vm">The current doc(Viewmodel) to check.</param>
    /// <param name="g">The glue to look for.</param>
    /// <returns>If glue has been created.</returns>
    public static bool GlueExists<T>(this IDocumentVM vm, Glue g)
        where T : IDocument
        => (vm?.Document as IGlueable)?.HasGlued(g) == true;
}
