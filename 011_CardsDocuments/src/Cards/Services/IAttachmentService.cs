/*
 * Attachment contract covering full content and thumbnails in three shapes: filling one Attachment
 * or all attachments of an IHaveAttachments item, returning bytes by id, or streaming by id. Saves
 * report success as a bool.
 */
using System.IO;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace Cards.Services
{
	public interface IAttachmentService : IHaveLocator
	{
		Task LoadAttachment(Attachment attachment);
		Task<byte[]> LoadAttachment(string id);
		Task LoadAttachments(IHaveAttachments item);
		Task LoadThumbnail(Attachment attachment);
		Task<byte[]> LoadThumbnail(string id);
		Task LoadThumbnails(IHaveAttachments item);
		Task<bool> SaveAttachment(Attachment a);
		Task<bool> SaveThumbnail(Attachment a);
		Task<Stream> StreamAttachment(string id);
		Task<Stream> StreamThumbnail(string id);
	}
}
