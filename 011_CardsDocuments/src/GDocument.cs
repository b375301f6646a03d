/*
 * Document base that creates its Glue collection, bound to itself and the property name, at
 * construction.
 */
using Calteto.Repository;

namespace Cards.Documents;

public abstract partial class GDocument : TDocument, IGlueable, IGlueTarget
{
	public GDocument()
	{
		_glue = new(this, nameof(Glue));
	}


	public ObservableDocumentCollection<Glue> Glue
	{
		get => _glue;
		set => Set(ref _glue, value);
	}
}
