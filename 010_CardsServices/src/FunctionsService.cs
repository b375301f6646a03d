namespace Cards.Services;

using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

/// <summary>
/// FunctionsService - A client service to get new document skeletons from the server
/// </summary>
public class FunctionsService : BaseHttpService2, IFunctionService, ISaveService
{
	/// <summary>
	/// All skeleton endpoints share the base URL; each document type has its own action name.
	/// </summary>
	readonly string NewPurchaseOrderUrl = $"{BaseURL}NewPurchaseOrder";
	readonly string NewWorkOrderUrl = $"{BaseURL}NewWorkOrder";
	readonly string NewShipperUrl = $"{BaseURL}NewShipper";
	readonly string NewBidUrl = $"{BaseURL}NewBid";
	readonly string NewJobUrl = $"{BaseURL}NewJob";

	/// <summary>
	/// Creates a new FunctionsService
	/// </summary>
	/// <param name="factory">The <see cref="ITokenProviderFactory"/></param>
	/// <param name="loc">The service locator</param>
	public FunctionsService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc, true)
	{
	}

	/// <summary>
	/// Get a new bid skeleton object
	/// </summary>
	/// <returns>A new bid</returns>
	public async Task<bid> GetNewBid() =>
		await NewItem<bid>(NewBidUrl);

	/// <summary>
	/// Get a new job skeleton object
	/// </summary>
	/// <returns>A new job</returns>
	public async Task<job> GetNewJob() =>
		await NewItem<job>(NewJobUrl);

	/// <summary>
	/// Get a new purchase order skeleton object from the server
	/// </summary>
	/// <returns>The purchase order</returns>
	public async Task<purchaseorder> GetNewPurchaseOrder() =>
		await NewItem<purchaseorder>(NewPurchaseOrderUrl);

	/// <summary>
	/// Returns a new workorder from the server
	/// </summary>
	/// <returns>The workorder</returns>
	public async Task<workorder> GetNewWorkOrder() =>
		await NewItem<workorder>(NewWorkOrderUrl);

	/// <summary>
	/// Returns a new shipper from the server
	/// </summary>
	/// <returns>The shipper</returns>
	public async Task<shipper> GetNewShipper() =>
		await NewItem<shipper>(NewShipperUrl);

}//end of FunctionsService class

/// <summary>
/// Identifies the name of a group for connection
/// </summary>
public class GroupMessage
{
	/// <summary>
	/// Gets and Sets Name of Group for joining
	/// </summary>
	public string? GroupName { get; set; }

}

/// <summary>
/// The set of entity types a search should cover.
/// </summary>
public class SearchTypes
{
	/// <summary>
	/// Search the job table
	/// </summary>
	public bool Jobs { get; set; }
	/// <summary>
	/// Search the bid table
	/// </summary>
	public bool Bids { get; set; }
	/// <summary>
	/// Search the purchase order table
	/// </summary>
	public bool POs { get; set; }
	/// <summary>
	/// Search the Work Order table
	/// </summary>
	public bool WOs { get; set; }
	/// <summary>
	/// Search the shipper table
	/// </summary>
	public bool Shippers { get; set; }
	/// <summary>
	/// Search the work scopes
	/// </summary>
	public bool Scopes { get; set; }
	/// <summary>
	/// Search the submittals attached to a job and its nested entities
	/// </summary>
	public bool Submittals { get; set; }
	/// <summary>
	/// Gets the names of the selected entity types
	/// </summary>
	public string[] List
	{
		// Rebuilt on every read, so changes to the flags take effect at once; it is empty when no
		// flag is set.
		get => CreateList().ToArray();
	}

	/// <summary>
	/// Builds the set of entity types the user may view.
	/// </summary>
	/// <param name="user">The user whose scopes apply.</param>
	/// <returns>A populated set.</returns>
	public static SearchTypes VisibleTo(user? user) => new()
	{
		Jobs = user != null && user.CanViewJobs(),
		Bids = user != null && user.CanViewBids(),
		POs = user != null && user.CanViewPOs(),
		WOs = user != null && user.CanViewWOs(),
		Shippers = user != null && user.CanViewShippers(),
		Scopes = user != null && user.CanViewJobs()
	};

	/// <summary>
	/// Names the wire type, so renaming a document class changes what the server is asked to
	/// search.
	/// </summary>
	IEnumerable<string> CreateList()
	{
		if (Jobs) yield return nameof(job);
		if (Bids) yield return nameof(bid);
		if (POs) yield return nameof(purchaseorder);
		if (WOs) yield return nameof(workorder);
		if (Shippers) yield return nameof(shipper);
		if (Scopes) yield return nameof(WorkScope);
		if (Submittals) yield return nameof(jobSubmittal);
	}

}
