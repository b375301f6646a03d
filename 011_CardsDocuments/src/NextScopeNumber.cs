/*
 * Document holding a year and number pair for INextNumber.
 */
using Calteto.Repository;

namespace Cards.Documents;

public class NextScopeNumber : TDocument, INextNumber
{
	public int year { get; set; }

	public int number { get; set; }
}
