/*
 * Wraps one WorkScope document for editing and manages its attachments and the attachment the user
 * has selected. Edits made through the properties land on the document at once, so there is no
 * copy to copy back on save. Adding goes through the shared attachment helpers with this object as
 * the target. Removing works on the document's Attachments collection, and bindings are then told
 * to re-read that collection.
 */
using System;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Tasks
{
    /// <summary>
    /// A row of the scope managers over a WorkScope. The properties pass straight through to the
    /// document, which holds the state; the attachments are read and written on it too.
    /// </summary>
    public class WorkScopeVM : MainDocumentVM<WorkScope>, IWorkScopeVM
    {
        /// <summary>
        /// The only state this class keeps apart from the document; setting it through Set raises
        /// the change notice.
        /// </summary>
        private IAttachmentVM? selectedAttachment;

        public WorkScopeVM(WorkScope scope, ILocator loc) : base(scope, loc)
        {
        }

        /// <summary>
        /// Returns the wrapped document reference itself, so attachment changes made through it
        /// apply to this scope.
        /// </summary>
        public IHaveAttachments GetAttachmentDoc() => doc;

        /// <summary>
        /// The number a scope is known by, as its glue shows it: the job scope number when set.
        /// </summary>
        public string DisplayNumber => doc.JobScopeNumber ?? doc.Number;

        /// <summary>
        /// Each setter writes the document and raises no change notice of its own, so bound views
        /// are not told about these edits.
        /// </summary>
        public string Number { get => doc.Number; set => doc.Number = value; }
        public string JobScopeNumber { get => doc.JobScopeNumber; set => doc.JobScopeNumber = value; }
        public string Description { get => doc.Description; set => doc.Description = value; }
        public bool IsTemplate { get => doc.IsTemplate; set => doc.IsTemplate = value; }
        public DateTime DateCreated { get => doc.DateCreated; set => doc.DateCreated = value; }
        public DateTime? DateStart { get => doc.DateStart; set => doc.DateStart = value; }
        public DateTime? ShopStart { get => doc.ShopStart; set => doc.ShopStart = value; }
        public DateTime? FieldStart { get => doc.FieldStart; set => doc.FieldStart = value; }
        public string parentId { get => doc.parentId; set => doc.parentId = value; }
        public bool Completed { get => doc.Completed; set => doc.Completed = value; }
        public DateTime? CompletedOn { get => doc.CompletedOn; set => doc.CompletedOn = value; }
        public UserLink CompletedBy { get => doc.CompletedBy; set => doc.CompletedBy = value; }
        public UserLink CreatedBy { get => doc.CreatedBy; set => doc.CreatedBy = value; }
        public double Importance { get => doc.Importance; set => doc.Importance = value; }
        public bool Private { get => doc.Private; set => doc.Private = value; }
        public ObservableDocumentCollection<Glue> Glue { get => doc.Glue; set => doc.Glue = value; }
        public string[] SearchWords => doc.SearchWords;

        public ObservableDocumentCollection<Attachment> Attachments
        {
            get => doc.Attachments;
            set => doc.Attachments = value;
        }

        public IAttachmentVM? SelectedAttachment
        {
            get => selectedAttachment;
            set => Set(ref selectedAttachment, value);
        }

        /// <summary>
        /// Lets callers that changed the attachments elsewhere make bindings re-read the
        /// Attachments property.
        /// </summary>
        public void AttachmentsRefreshView() => RaisePropertyChanged(nameof(Attachments));

        public void AddAttachmentFromClipboard()
        {
            var clipboard = Locator.Resolve<ISystemClipboardService>();
            // A file the app cannot attach is reported and nothing is added.
            if (ClipboardExtensions.ReportRejectedClipboardFile(clipboard, Locator)) return;
            // Reached only when the rejection check returned false, so the clipboard content is
            // attached only after it has passed that check.
            DorriRio.AttachmentExtensions.AddNewAttachment(this, ClipboardExtensions.GetAttachment(clipboard));
        }

        public void NewAttachment() => DorriRio.AttachmentExtensions.AddNewAttachment(this);

        public void RemoveAttachment(IAttachmentVM avm)
        {
            // A null view model, an item that is not an Attachment, or a scope with no attachment
            // list removes nothing, yet the notice below is still raised.
            if (avm?.Item is Attachment a && doc.Attachments is not null)
                doc.Attachments.Remove(a);
            RaisePropertyChanged(nameof(Attachments));
        }
    }
}
