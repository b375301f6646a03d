/*
 * Receipt sub-document. Its plain auto-properties raise no change notifications.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

public class jobBillingReceipt : SubDocument
{
	public DateTime Date { get; set; }

	public decimal Amount { get; set; }

	public string Reference { get; set; }
}
