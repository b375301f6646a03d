/*
 * Wraps an sovPart document as a part view model. It forwards its SOV fields to the document and
 * keeps a set of child SOV view models built on first use. A change of quanPer is routed to the
 * document's own handler.
 */
using System;
using System.Reactive.Linq;
using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

public class sovPartVM : basePartVM<sovPart>, ISOVVM
{
	private DocumentSet<ISOVVM> _sovs;
	public sovPartVM(sovPart doc, ILocator loc) : base(doc, loc)
	{
	}

	/// <summary>
	/// ActivatorUtilities uses this constructor under dependency injection, leaving the document to
	/// be supplied later.
	/// </summary>
	[ActivatorUtilitiesConstructor]
	public sovPartVM(ILocator loc) : base(loc)
	{
	}
	/// <summary>
	/// Created on first read by sovEX.VMChildren and cached in _sovs; each later read reuses that
	/// set.
	/// </summary>
	public DocumentSet<ISOVVM> SOVs { get => _sovs ??= sovEX.VMChildren(this); }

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
	/// Maps a changed property name to the action to run. quanPer maps to OnquanPerChanged on the
	/// document wrapped at the time of this call. Every other name falls through to the base
	/// mapping.
	/// </summary>
	protected override Action<ILocator> PropertyChangedAction(string property)
	{
		return property switch
		{
			"quanPer" => doc.OnquanPerChanged,
			_ => base.PropertyChangedAction(property)
		};
	}

	public void OnquanPerChanged(ILocator loc)
	{
		doc.OnquanPerChanged(loc);	
	}
}
