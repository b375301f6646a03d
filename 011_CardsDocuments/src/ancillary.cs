/*
 * Declares a schedule-of-values link document that ties a bid item, a job and an SOV together with
 * a status, its history and a percent complete. Alongside it sits an observable list that tracks
 * whether it has been summarized since its last insertion.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

[SyncGroup("JobInfo", "jobId", true)]
[CardsAuth("Jobs")]
public class sovLink : baseLink, ISOVLink
{
	private HistoryCollection<SOVStatus> _statusHistory;
	string _sOVName;
	string _bidItemId;
	string _jobId;
	string _sovId;
	SOVStatus _status;
	bool _statusChangable;
	decimal _percentComplete;

	public sovLink() : base()
	{
		// Created in the constructor with the owner and the names of StatusHistory and Status, so
		// each instance starts with a history rather than null.
		_statusHistory = new HistoryCollection<SOVStatus>(this, nameof(StatusHistory), nameof(Status));
	}

	/// <summary>
	/// Every property writes through the base Set method rather than assigning its field directly.
	/// </summary>
	public string SOVName { get => _sOVName; set => Set(ref _sOVName, value); }
	public string bidItemId { get => _bidItemId; set => Set(ref _bidItemId, value); }
	public string jobId { get => _jobId; set => Set(ref _jobId, value); }
	public string sovId { get => _sovId; set => Set(ref _sovId, value); }
	public SOVStatus Status { get => _status; set => Set(ref _status, value); }
	public bool StatusChangable { get => _statusChangable; set => Set(ref _statusChangable, value); }

	public HistoryCollection<SOVStatus> StatusHistory { get => _statusHistory; set => Set(ref _statusHistory, value); }

	public decimal PercentComplete { get => _percentComplete; set => Set(ref _percentComplete, value); }
}

public class SummaryList<T> : System.Collections.ObjectModel.ObservableCollection<T>
{
	public SummaryList() { }
	public SummaryList(IEnumerable<T> items) : base(items) { }
	public SummaryList(List<T> list) : base(list) { }

	public bool Summarized { get; set; }

	/// <summary>
	/// Add and Insert both go through here, so any new item clears Summarized; removals,
	/// replacements and clearing leave it unchanged.
	/// </summary>
	protected override void InsertItem(int index, T item)
	{
		base.InsertItem(index, item);
		Summarized = false;
	}
}
