/*
 * Wraps an Attachment document held by the base view model and presents it to task and attachment
 * views. Every property reads and writes the wrapped document directly, so edits land on it, and a
 * relay command puts the attachment on the clipboard as a bitmap.
 */
#nullable enable
using CommunityToolkit.Mvvm.Input;
using Dorririo.UI.Tasks;
using DorriRio;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace Cards.Documents;
public partial class AttachmentVM : DocumentVM<Attachment>, ITaskFile, IAttachmentVM, IAttachment
{
    Attachment ITaskFile.Source => Item;
    string ITaskFile.Description => Description;
    string ITaskFile.Kind => AttachmentType.ToString();

    Task ITaskFile.ShowInNewWindow()
    {
        return this.ShowInNewWindow();
    }

    public AttachmentVM(Attachment a, ILocator rep) : base(a, rep)
    {
    }

    /// <summary>
    /// A null Data array makes the lifted comparison false, so both missing and empty data count as
    /// not loaded.
    /// </summary>
    public bool DataLoaded => doc.Data?.Length > 0;

    public Attachment Item => doc;

    [RelayCommand]
    void CopyAttachment()
    {
        // Nothing is copied when the image conversion yields null.
        if(this is { Item: {} ai } && ClipboardExtensions.AsImage(this) is {} b)
        {
            System.Windows.Clipboard.SetData(DataFormats.Bitmap, b);
        }
    }

    /// <summary>
    /// A new ByteAttachment is built on every read from the document's current data and type.
    /// </summary>
    public ByteAttachment Bytes => new ByteAttachment(doc.Data, doc.AttachmentType);
    public AttachmentType AttachmentType { get => doc.AttachmentType; set => doc.AttachmentType = value; }
    public string? blobId { get => doc.blobId; set => doc.blobId = value; }
    public byte[] Data { get => doc.Data; set => doc.Data = value; }
    public byte[]? Thumbnail { get => doc.Thumbnail; set => doc.Thumbnail = value; }
    public string? Description { get => doc.Description; set => doc.Description = value; }
    public bool Superceded { get => doc.Superceded; set => doc.Superceded = value; }
}
