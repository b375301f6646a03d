/*
 * Job extra (job price) document holding number, scope, prices, status, takeoff status,
 * schedule-of-values figures and detailer link. It belongs to the "Jobs", "JobInfo" and
 * "JobTakeoff" sync groups. Setters only store values and raise notifications. Price, accepted and
 * percent-complete history entries are appended only when the OnXChanged methods are called with a
 * locator. BidNoChanged hands price refresh to jobEX.UpdatePrices. The history collections, price
 * list and glue collection are all created in the constructor, bound to this document.
 */
using System.ComponentModel;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;
using System.Text.Json.Serialization;

namespace Cards.Documents;

[SyncGroup("Jobs", true)]
[SyncGroup("JobInfo", "jobId", true)]
[SyncGroup("JobTakeoff", "jobId", true)]
public partial class jobExtra : TDocument, IJobExtra, ISortNumber, IJobItem
{
	private HistoryCollection<bool> _acceptedHistory;
	private HistoryCollection<decimal> _percentageCompleteHistory;
	private HistoryCollection<decimal> _priceHistory;
	private ObservableDocumentCollection<jobExtraPrice> _prices;
	private HistoryCollection<JobStatus?> _statusHistory;
	private HistoryCollection<TakeoffStatus> _tstatusHistory;
	/// <summary>
	/// Each history collection is bound to this document under a property name. Status history uses
	/// nameof(Status) and takeoff history the literal "takeoffStatus", both through
	/// HistoryEX.NewHistory.
	/// </summary>
	public jobExtra()
	{
		_priceHistory = new(this, nameof(PriceHistory));
		_acceptedHistory = new(this, nameof(AcceptedHistory));
		_statusHistory = HistoryEX.NewHistory<JobStatus?>(this, nameof(Status));
		_percentageCompleteHistory = new(this, nameof(PercentageCompleteHistory));
		_tstatusHistory = HistoryEX.NewHistory<TakeoffStatus>(this, "takeoffStatus");
		_prices = new(this, nameof(Prices));
		_glue = new(this, nameof(Glue));
	}

	private string _number;

	private string _scope;

	private decimal _price;

	private decimal _fobPrice;

	private bool _accepted;

	private string _jobId;

	private string _jobType;

	private DateTime _dateCreated;

	private DateTime _dateAccepted;

	private string _customerOrderNumber;

	private string _bidNo;
	private string _bidId;
	private TakeoffStatus _tstatus;
	private JobStatus? _status;
	private string _detailer;

	private decimal _percentageComplete;
	private bool _moneyOnly;

	public decimal SOVAmount
	{
		get => _sovAmount;
		set
		{
			// The value is rounded to two decimal places before Set, so the stored amount and any
			// change check use the rounded figure.
			var newVal = MathExt.RoundTo(value, 2);
			Set(ref _sovAmount, newVal);
		}
	}

	private double _sortNumber;
	private string _customerSpecialNumber;
	private string _detailerId;
	private decimal _retentionPercent;

	private DocumentSet<drawing> _drawings;

	private DocumentSet<IJobItem> _takeoff;

	public string sovId
	{
		get => _sovId;
		set => Set(ref _sovId, value);
	}

	/// <summary>
	/// The property is nullable, but the field is not: assigning null stores the enum's default
	/// value, and the getter never returns null.
	/// </summary>
	public TakeoffStatus? takeoffStatus
	{
		get
		{
			return _tstatus;
		}
		set
		{
			Set(ref _tstatus, value.GetValueOrDefault());
		}
	}

	bool _tNM;

	public bool TNM
	{
		get => _tNM;
		set
		{
			Set(ref _tNM, value);
		}
	}

	private string _sovId;
	private decimal _sOVDifference;
	private decimal _sovAmount;
	private UserLink _estimator;
	private string hierarchyId;

	public decimal Price
	{
		get { return _price; }
		set
		{
			Set(ref _price, value);
		}
	}

	/// <summary>
	/// Appends the current price to PriceHistory. The Price setter does not do this, so a caller
	/// must invoke it after a change, and each call adds an entry.
	/// </summary>
	public void OnPriceChanged(ILocator loc)
	{
		_priceHistory.AddNew(_price, loc);
	}

	public string jobId
	{
		get
		{
			return _jobId;
		}
		set
		{
			// Raises notifications for both parentId and jobId, because parentId is an alias of
			// jobId.
			Set(ref _jobId, value, nameof(parentId), nameof(jobId));
		}
	}

	public string JobType
	{
		get
		{
			return _jobType;
		}
		set
		{
			Set(ref _jobType, value);
		}
	}

	public double sortNumber
	{
		get => _sortNumber;
		set => Set(ref _sortNumber, value);
	}

	[JsonIgnore]
	public string SortMark => Number;

	public decimal SOVDifference
	{
		get => _sOVDifference;
		set => Set(ref _sOVDifference, value);
	}

	public decimal RetentionPercent
	{
		get => _retentionPercent;
		set => Set(ref _retentionPercent, value);
	}

	public bool MoneyOnlyExtra
	{
		get => _moneyOnly;
		set => Set(ref _moneyOnly, value);
	}

	public UserLink estimator
	{
		get => _estimator; 
		set => Set(ref _estimator, value);
	}

	/// <summary>
	/// Falls back to DateCreated while DateAccepted is still default(DateTime).
	/// </summary>
	[JsonIgnore]
	public DateTime AcceptedOn
	{
		get
		{
			if (DateAccepted != default)
				return DateAccepted;
			return DateCreated;
		}
	}

	[JsonConverter(typeof(DocumentDateConverter))]
	public DateTime DateCreated
	{
		get
		{
			return _dateCreated;
		}
		set
		{
			Set(ref _dateCreated, value);
		}
	}

	[JsonConverter(typeof(DocumentDateConverter))]
	public DateTime DateAccepted
	{
		get
		{
			return _dateAccepted;
		}
		set
		{
			Set(ref _dateAccepted, value);
		}
	}

	public string jobno
	{
		get => _jobno;
		set
		{
			// DisplayDescription depends on jobno, so it is re-raised only when Set reports an
			// actual change.
			if (Set(ref _jobno, value))
				RaisePropertyChanged(nameof(DisplayDescription));
		}
	}
	string _jobno;

	/// <summary>
	/// Joined with no separator, so jobno "J1" and Number "A" give "Job Price J1A".
	/// </summary>
	public override string DisplayDescription => "Job Price " + jobno + Number;

	public string Number
	{
		get
		{
			return _number;
		}
		set
		{
			if (Set(ref _number, value))
				RaisePropertyChanged(nameof(DisplayDescription));
		}
	}

	public string Scope
	{
		get
		{
			return _scope;
		}
		set
		{
			Set(ref _scope, value);
		}
	}

	public string CustomerOrderNumber
	{
		get
		{
			return _customerOrderNumber;
		}
		set
		{
			Set(ref _customerOrderNumber, value);
		}
	}

	public string CustomerSpecialNumber
	{
		get
		{
			return _customerSpecialNumber;
		}
		set
		{
			Set(ref _customerSpecialNumber, value);
		}
	}


	public string BidNo
	{
		get
		{
			return _bidNo;
		}
		set
		{
			Set(ref _bidNo, value);
		}
	}

	/// <summary>
	/// Delegates the price refresh after a bid number change to jobEX.UpdatePrices.
	/// </summary>
	public void BidNoChanged(ILocator loc)
	{
		jobEX.UpdatePrices(this, loc);
	}

	public string BidId
	{
		get
		{
			return _bidId;
		}
		set
		{
			Set(ref _bidId, value);
		}
	}

	public JobStatus? Status
	{
		get
		{
			return _status;
		}
		set
		{
			Set(ref _status, value);
		}
	}

	/// <summary>
	/// Plain auto-properties: they raise no notifications and are serialized.
	/// </summary>
	public bool NewStatus { get; set; }

	public bool NewPercentageComplete { get; set; }

	public HistoryCollection<JobStatus?> StatusHistory
	{
		get => _statusHistory;
		set => SetCollection(ref _statusHistory, value);
	}

	public string Detailer
	{
		get
		{
			return _detailer;
		}
		set
		{
			Set(ref _detailer, value);
		}
	}

	public string DetailerId
	{
		get => _detailerId; 
		set => Set(ref _detailerId, value);
	}
	/// <summary>
	/// The getter builds a new UserLink on each read, so two reads are never the same instance. The
	/// setter writes both backing fields, each with its own notification, then raises DetailerLink.
	/// A null link clears both fields.
	/// </summary>
	[JsonIgnore]
	public UserLink DetailerLink
	{
		get
		{
			return new UserLink()
			{
				Id = DetailerId,
				DisplayName = Detailer
			};
		}
		set
		{
			Set(ref _detailer, value?.DisplayName, nameof(Detailer));
			Set(ref _detailerId, value?.Id, nameof(DetailerId));
			RaisePropertyChanged(nameof(DetailerLink));
		}
	}

	/// <summary>
	/// Alias for jobId, so reading or writing it goes through the jobId property and its
	/// notifications.
	/// </summary>
	public string parentId
	{
		get => jobId;
		set => jobId = value;
	}

	public string PathName => Number;

	public ObservableDocumentCollection<jobExtraPrice> Prices
	{
		get
		{
			return _prices;
		}
		set
		{
			SetCollection(ref _prices, value);
		}
	}

	public ObservableDocumentCollection<Glue> Glue
	{
		get => _glue;
		set => Set(ref _glue, value);
	}

	public decimal PercentComplete
	{
		get { return _percentageComplete; }
		set
		{
			// Only the upper bound is clamped. For example, 1.2 is stored as 1.0, while negative
			// values are stored unchanged.
			Set(ref _percentageComplete, Math.Min(1.0m, value));
		}
	}
	public HistoryCollection<TakeoffStatus> takeoffStatusHistory
	{
		get => _tstatusHistory;
		set => SetCollection(ref _tstatusHistory, value);
	}

	public string HierarchyId
	{
		get => hierarchyId; 
		set => Set(ref hierarchyId, value);
	}

	/// <summary>
	/// Appends the current percent complete to its history. As with price, the setter does not do
	/// this.
	/// </summary>
	public void OnPercentCompleteChanged(ILocator loc)
	{
		_percentageCompleteHistory.AddNew(_percentageComplete, loc);
	}

	public decimal FobPrice
	{
		get
		{
			return _fobPrice;
		}
		set
		{
			Set(ref _fobPrice, value);
		}
	}

	public HistoryCollection<decimal> PriceHistory
	{
		get
		{
			return _priceHistory;
		}
		set
		{
			SetCollection(ref _priceHistory, value);
		}
	}

	public HistoryCollection<decimal> PercentageCompleteHistory
	{
		get
		{
			return _percentageCompleteHistory;
		}
		set
		{
			SetCollection(ref _percentageCompleteHistory, value);
		}
	}

	public bool Accepted
	{
		get
		{
			return _accepted;
		}
		set
		{
			Set(ref _accepted, value);
		}
	}

	/// <summary>
	/// Appends the current accepted flag to AcceptedHistory when called. Repeated calls add
	/// repeated entries.
	/// </summary>
	public void OnAcceptedChanged(ILocator loc)
	{
		_acceptedHistory.AddNew(_accepted, loc);
	}

	public HistoryCollection<bool> AcceptedHistory
	{
		get
		{
			return _acceptedHistory;
		}
		set
		{
			SetCollection(ref _acceptedHistory, value);
		}
	}
}
