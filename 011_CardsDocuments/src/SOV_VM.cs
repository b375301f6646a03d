/*
 * Exposes the fields of a wrapped ISOV document through a calculation view model. Each getter and
 * setter acts directly on the document, so the view model holds no copy of these values.
 */
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

public class SOV_VM<T> : CalculationVM<T>, ISOV where T : ISOV
{
	public SOV_VM(T doc, ILocator loc) : base(doc, loc)
	{

	}


	/// <summary>
	/// Has no setter, so the name can change only on the document itself.
	/// </summary>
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
}
