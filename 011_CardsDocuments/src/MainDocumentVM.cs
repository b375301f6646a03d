using Calteto.Repository;

namespace Cards.Documents;


/// <summary>
/// Narrows DocumentVM to main documents; the main-document fields read and write the document.
/// </summary>
public class MainDocumentVM<T> : DocumentVM<T>, IMainDocumentBase where T : IMainDocument
{
	public MainDocumentVM(T doc, ILocator loc) : base(doc, loc)
    {

	}
	public MainDocumentVM(ILocator loc) : base(loc)
	{

	}

	public string CompanyId { get => doc.CompanyId; set => doc.CompanyId = value; }
	public string createdBy { get => doc.createdBy; set => doc.createdBy = value; }
	public string createdById { get => doc.createdById; set => doc.createdById = value; }
	public string SelfLink { get => doc.SelfLink; set => doc.SelfLink = value; }
	public string ResourceId { get => doc.ResourceId; set => doc.ResourceId = value; }
}
