namespace DorriRio;

// The New-Item kinds.
public enum NewItemKind
{
	/// <summary>
	/// Each kind is one kind of document the user can create from New-Item.
	/// </summary>
	Task, Bid, Job, PurchaseOrder, WorkOrder, Shipper
}
