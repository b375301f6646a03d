namespace DorriRio;

/// <summary>
/// A view whose rows take dropped files as attachments (IAttachmentViewEX.DropAttach).
/// </summary>
public interface IAttachmentView
{
}
