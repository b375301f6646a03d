namespace DorriRio.Attachments;

using System.Windows;

using Cards.Documents;

using Calteto.UI.Tools;

/// <summary>
/// Removes an attachment from its owner and offers the user an undo.
/// </summary>
public interface IAttachmentUndoHost
{
    void OfferUndo(AttachmentVM attachment);

    /// <summary>
    /// Removal happens before the undo is offered, so the undo always starts from an owner that no
    /// longer lists the attachment.
    /// </summary>
    public void StageDelete(IHaveAttachmentsVM owner, AttachmentVM attachment)
    {
        owner.RemoveAttachment(attachment);
        OfferUndo(attachment);
    }
}

public static class AttachmentUndo
{
    public static void Restore(IHaveAttachmentsVM vm, AttachmentVM attachment)
    {
        var doc = attachment.Item;
        // An attachment without an underlying document has nothing to put back, so restoring it
        // does nothing.
        if (doc is null) return;
        vm.GetAttachmentDoc().AddAttachment(doc);
        vm.AttachmentsRefreshView();
    }
}
