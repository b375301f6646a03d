using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Tasks
{
    /// <summary>Loads an attachment's file the first time it is shown.</summary>
    public static class ILoadAttachmentsEX
    {
        /// <summary>Reads the data through the AttachmentService unless it is loaded already.</summary>
        public static async Task LoadAttachment(this AttachmentVM avm)
        {
            if (avm?.Item == null || avm.DataLoaded) return;
            await avm.Locator.Resolve<IAttachmentService>().LoadAttachment(avm.Item);
        }
    }
}
