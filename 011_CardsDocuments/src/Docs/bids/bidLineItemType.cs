/*
 * Categories a bid line item can take, from labor through material.
 */
namespace Cards.Documents.Docs.bids
{
	public enum bidLineItemType
	{
		ShopLabor,
		FieldLabor,
		Rental,
		Detailing,
		Sublet,
		Transportation,
		Misc,
		Paint,
		Material
	}
}
