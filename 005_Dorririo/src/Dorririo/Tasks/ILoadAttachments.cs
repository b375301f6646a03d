/*
 * Declares an awaitable load of the attachments of an IHaveAttachmentsVM.
 */
namespace DorriRio.Tasks
{
    using System.Threading.Tasks;
    using Cards.Documents;

    public interface ILoadAttachments
    {
        Task LoadAttachmentsAsync(IHaveAttachmentsVM ha);
    }
}
