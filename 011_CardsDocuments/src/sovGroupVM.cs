/*
 * Wraps an sovGroup document as a group view model. Its SOV fields are forwarded to the document,
 * and it offers a set of child SOV view models that is built on first use.
 */
using System.Reactive.Linq;
using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

public class sovGroupVM : baseGroupVM<sovGroup>, ISOVGroupVM
{
	private DocumentSet<ISOVVM> _sovs;
	public sovGroupVM(sovGroup _doc, ILocator loc) : base(_doc, loc)
	{
	}

	/// <summary>
	/// ActivatorUtilities picks this constructor when the view model is created through dependency
	/// injection, so the instance starts without a document.
	/// </summary>
	[ActivatorUtilitiesConstructor]
	public sovGroupVM(ILocator loc) : base(loc)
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
	/// Built by sovEX.VMChildren on first read and cached in _sovs, so later reads return the same
	/// set; JsonIgnore keeps it out of System.Text.Json output.
	/// </summary>
	[JsonIgnore]
	public DocumentSet<ISOVVM> SOVs { get => _sovs ??= sovEX.VMChildren(this); }
}
