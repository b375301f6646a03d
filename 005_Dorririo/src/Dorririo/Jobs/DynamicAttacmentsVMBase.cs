/*
 * Wraps a document that has attachments in a view model: it exposes the attachments as
 * AttachmentVM items, tracks the selected one, and adds or removes attachments through extension
 * methods called on this object. Explicit interface members send IHaveAttachmentsVM and
 * IHaveAttachments calls to the same selection and to the document's own Attachments. Attachments
 * runs a new Transform on every read, so AttachmentsRefreshView raises change notification to make
 * bindings read it again.
 */
using System.Drawing;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Calteto.Repository;
using Calteto.UI.Tools;
using DorriRio.Tasks;
using Cards.Documents;

namespace DorriRio.Jobs;

public partial class DynamicAttacmentsVMBase<T> : DynamicVMBase<T>, IHaveAttachmentsVM where T : class, IHaveAttachments, IDocument
{
    private AttachmentVM selectedAttachment;

    public DynamicAttacmentsVMBase(T doc, IRepository rep) : base(doc, rep)
    {
    }

    public AttachmentVM SelectedAttachment
    {
        get => selectedAttachment;
        set => SetProperty(ref selectedAttachment, value);
    }
    /// <summary>
    /// The cast uses as, so an IAttachmentVM that is not an AttachmentVM clears the selection to
    /// null.
    /// </summary>
    IAttachmentVM? IHaveAttachmentsVM.SelectedAttachment { get => SelectedAttachment; set => SelectedAttachment = value as AttachmentVM; }
    ObservableDocumentCollection<Attachment> IHaveAttachments.Attachments { get => _doc.Attachments; set => _doc.Attachments = value; }

    /// <summary>
    /// Falls back to an empty set when Transform returns null.
    /// </summary>
    public DocumentSet<AttachmentVM> Attachments =>
        _doc.Attachments.Transform(a => new AttachmentVM(a, Locator)) ?? DocumentSet<AttachmentVM>.Empty();

    public void AddAttachmentFromClipboard()
    {
        (AttachmentType? at, byte[]? d) = ClipboardExtensions.GetAttachment(Locator.Resolve<ISystemClipboardService>());
        this.AddNewAttachment((at, d));
    }

    public void AttachmentsRefreshView() => OnPropertyChanged(nameof(Attachments));

    public IHaveAttachments GetAttachmentDoc() => _doc;

    public void NewAttachment() => this.AddNewAttachment();
    public void RemoveAttachment(AttachmentVM avm)
    {
        this.RemoveAttachmentVM(avm);
    }
    void IHaveAttachmentsVM.RemoveAttachment(IAttachmentVM avm) => this.RemoveAttachmentVM(avm);

    /// <summary>
    /// The toolkit generates a CopyAttachmentCommand from this method for binding.
    /// </summary>
    [RelayCommand]
    private void CopyAttachment()
    {
        // Copies only when there is a selection with a non-null Item whose AsImage gives a Bitmap;
        // otherwise nothing happens.
        if (SelectedAttachment is { Item: not null } avm && avm.AsImage() is Bitmap b)
        {
            Clipboard.SetData(DataFormats.Bitmap, b);
        }
    }
}
