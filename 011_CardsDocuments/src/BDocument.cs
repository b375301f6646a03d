/*
 * Abstract document base with an empty protected constructor.
 */
using Calteto.Repository;

namespace Cards.Documents;

public abstract class BDocument : TDocument
{
	protected BDocument()
	{
		  
	}
}
