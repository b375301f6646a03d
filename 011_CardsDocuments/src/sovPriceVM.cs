/*
 * Wraps an sovPrice document as a price view model. It forwards its SOV fields to the document and
 * also exposes the document's history of percent-complete values next to its status history.
 */
using System.Reactive.Linq;
using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using Calteto.Repository;
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class sovPriceVM : basePriceVM<sovPrice>, ISOVPriceVM
{
	private DocumentSet<ISOVVM> _sovs;
	public sovPriceVM(sovPrice _doc, ILocator loc) : base(_doc, loc)
	{
	}

	/// <summary>
	/// ActivatorUtilities selects this constructor under dependency injection, so the view model
	/// starts with no document.
	/// </summary>
	[ActivatorUtilitiesConstructor]
	public sovPriceVM(ILocator loc) : base(loc)
	{
	}

	public string SOVName
	{
		get => doc.SOVName;
	}


	public string bidItemId
	{
		get => doc.bidItemId;
		set => doc.bidItemId = value;

	}

	public string jobId
	{
		get => doc.jobId;
		set => doc.jobId = value;

	}

	public string sovId
	{
		get => doc.sovId;
		set => doc.sovId = value;

	}
	public SOVStatus Status
	{
		get => doc.Status;
		set => doc.Status = value;
	}

	public bool StatusChangable
	{
		get => doc.StatusChangable;
		set => doc.StatusChangable = value;
	}

	public HistoryCollection<SOVStatus> StatusHistory
	{
		get => doc.StatusHistory;
		set => doc.StatusHistory = value;
	}

	public decimal PercentComplete
	{
		get => doc.PercentComplete;
		set => doc.PercentComplete = value;
	}


	/// <summary>
	/// Filled by sovEX.VMChildren on first read, then cached; JsonIgnore leaves it out of
	/// System.Text.Json output.
	/// </summary>
	[JsonIgnore]
	public DocumentSet<ISOVVM> SOVs { get => _sovs ??= sovEX.VMChildren(this); }

	/// <summary>
	/// Both accessors act on the document's collection, so assigning here replaces the collection
	/// on the document.
	/// </summary>
	public HistoryCollection<decimal> PercentCompleteHistory
	{
		get => doc.PercentCompleteHistory;
		set => doc.PercentCompleteHistory = value;
	}
}
