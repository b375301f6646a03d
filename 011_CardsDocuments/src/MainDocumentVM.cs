using Calteto.Repository;

namespace Cards.Documents;


/// <summary>
/// Narrows DocumentVM to main documents; it adds no members of its own.
/// </summary>
public class MainDocumentVM<T> : DocumentVM<T>, IMainDocumentBase where T : IMainDocument
{
	public MainDocumentVM(T doc, ILocator loc) : base(doc, loc)
    {

	}
	public MainDocumentVM(ILocator loc) : base(loc)
	{

	}
}
