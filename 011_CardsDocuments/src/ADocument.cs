/*
 * Document base that creates its Attachments collection, bound to itself and the property name, at
 * construction.
 */
using Calteto.Repository;

namespace Cards.Documents;

public abstract partial class ADocument : TDocument, IHaveAttachments
{
    public ADocument()
	{
		 _attachments = new(this, nameof(Attachments));
	}

	public ObservableDocumentCollection<Attachment> Attachments
	{
		get => _attachments;
		set => SetCollection(ref _attachments, value);
	}
}
