/*
 * Calculation document whose RequestSave passes straight to the base.
 */
using Calteto.Repository;

namespace Cards.Documents;

	public class BCalcDocument : TCalcDocument
	{
	    public override void RequestSave(string property)
	    {
			base.RequestSave(property);
	    }
	}
