using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Tasks
{
    /// <summary>
    /// A row of the scope managers over a WorkScope; the document holds the state, and the
    /// attachments are read and written on it.
    /// </summary>
    public class WorkScopeVM : MainDocumentVM<WorkScope>, IHaveAttachmentsVM
    {
        private IAttachmentVM? selectedAttachment;

        public WorkScopeVM(WorkScope scope, ILocator loc) : base(scope, loc)
        {
        }

        public IHaveAttachments GetAttachmentDoc() => doc;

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

        public void AttachmentsRefreshView() => RaisePropertyChanged(nameof(Attachments));

        public void AddAttachmentFromClipboard()
        {
            var clipboard = Locator.Resolve<ISystemClipboardService>();
            // A file the app cannot attach is reported and nothing is added.
            if (ClipboardExtensions.ReportRejectedClipboardFile(clipboard, Locator)) return;
            DorriRio.AttachmentExtensions.AddNewAttachment(this, ClipboardExtensions.GetAttachment(clipboard));
        }

        public void NewAttachment() => DorriRio.AttachmentExtensions.AddNewAttachment(this);

        public void RemoveAttachment(IAttachmentVM avm)
        {
            if (avm?.Item is Attachment a && doc.Attachments is not null)
                doc.Attachments.Remove(a);
            RaisePropertyChanged(nameof(Attachments));
        }
    }
}
