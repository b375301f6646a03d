/*
 * Defines the job document, a record that raises change notifications through Set: identity,
 * customer and contacts, contract money, billing progress, flags and assigned people. Several
 * money figures are computed on read from ContractAmount, Discount, TotalAmountBilled and
 * PercentComplete and have no storage, so RefreshTotals must be called when those inputs change.
 * Status, percent complete, tax rate and takeoff status each get a history collection in the
 * constructor; the SetInitial methods seed an empty history and PercentCompleteChanged appends to
 * it. Through ISOV the job also acts as a schedule-of-values item whose status maps to SOVStatus.
 * A small jobPin document pairs a user id with a job id.
 */
using System;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    [SyncGroup("Jobs", true)]
    [SyncGroup("JobInfo", "jobId", true)]
    [SyncGroup("JobTakeoff", "jobId", true)]
    public partial class job : TCalcDocument, IJob
    {
        private ObservableDocumentCollection<communication> _communications;
        private ObservableDocumentCollection<contactLink> _contacts;
        private HistoryCollection<JobStatus?> _jobStatusHistory;
        private HistoryCollection<decimal> _percentCompleteHistory;
        private HistoryCollection<SOVStatus> _statusHistory;
        private HistoryCollection<decimal> _taxRateHistory;
        private HistoryCollection<TakeoffStatus> _tstatusHistory;
        private string _name;
        private string _nickname;
        private string _number;
        private string _customerSpecialNumber;
        private string _engineer;
        private string _designDrawings;
        private prospect? _soldto;
        private string _soldtoId;
        private decimal _tax;
        private decimal _taxRate;
        private bool _tNm;
        private address? _address;
        private string? _architect;
        private string? _bidBy;
        private string? _pm;
        private DateTime? _date;
        private DateTime? _received;
        private string _jobType;
        private businessRecord? _customer;
        private contactRecord? _contact;
        private bool _void;
        private JobStatus? _status;
        private string? _contractNo;
        private decimal _contractAmount;
        private DateTime? _dateComlete;
        private decimal _percentComplete;
        private string? _county;
        private string? _licenseCity;
        private DateTime? _dateBilledComlete;
        private decimal _totalAmountBilled;
        private string? _bidId;
        private string? _detailer;
        private DateTime? _taxRateDate;
        private bool _resale;
        private string? _extraNames;
        private bool _certifiedPayrol;
        private bool _ocip;
        private DateTime? _lastBilled;
        private bool _isFlagged;
        private string? _detailerId;
        private string? _projectManagerId;
        private string? _teamChannelId;
        private string? _teamChannelName;
        private string? _teamId;
        private bool _flagForRush;
        private bool _flagForFieldMeasure;
        private bool _flagForDetailing;
        private bool _flagForRetention;
        private decimal _sOVDifference;
        private decimal _sovAmount;
        private string? _latestNote;
        private string? _latestBillingNote;
        private DocumentSet<drawing> _drawings;
        private DocumentSet<IJobItem> _takeoff;
        private TakeoffStatus _tstatus;
        private bool _statusChangable;
        private BidRates _rates;
        private JobHoursSummary? _activeHours;
        private decimal _coTotal;
        private UserLink? _estimator;
        private UserLink? _projectManager;
        private string? workmensCompCode;
        private decimal _discount;

        /// <summary>
        /// Every collection and history is built here, so none of them is null on a new job; each
        /// history is given the name of the property it tracks and the name of its own collection
        /// property.
        /// </summary>
        public job()
        {
            _address = new address(this, "address");
            _customer = new businessLink();
            _statusHistory = this.NewHistory<SOVStatus>("SOVStatus", "StatusHistory");
            _glue = new ObservableDocumentCollection<Glue>(this, "Glue");
            _communications = new ObservableDocumentCollection<communication>(this, "communications");
            _contacts = new ObservableDocumentCollection<contactLink>(this, "Contacts");
            _jobStatusHistory = this.NewHistory<JobStatus?>("Status", "JobStatusHistory");
            _percentCompleteHistory = this.NewHistory<decimal>("PercentComplete", "PercentCompleteHistory");
            _taxRateHistory = this.NewHistory<decimal>("taxRate", "TaxRateHistory");
            _tstatusHistory = this.NewHistory<TakeoffStatus>("takeoffStatus", "takeoffStatusHistory");
        }

        [JsonIgnore]
        public string SortMark => number;
        /// <summary>
        /// jobId is another name for the document Id, so reading or writing either one touches the
        /// same value.
        /// </summary>
        public string jobId { get => Id; set => Id = value; }

        public ObservableDocumentCollection<Glue> Glue
        {
            get => _glue;
            set => this.SetCollection(ref _glue, value);
        }
        /// <summary>
        /// A null Status is not HOLD, so a job with no status is not on hold.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool OnHold => Status == JobStatus.HOLD;

        public string? LatestStatusNote
        {
            get => _latestNote;
            set => Set(ref _latestNote, value);
        }

        /// <summary>
        /// Writes the note field and notifies under the LatestStatusNote name, but passes false to
        /// Set, which the property setter does not.
        /// </summary>
        public void RefreshLatestStatusNote(string? note)
        {
            Set(ref _latestNote, note, false, nameof(LatestStatusNote));
        }

        public string? LatestBillingNote
        {
            get => _latestBillingNote;
            set => Set(ref _latestBillingNote, value);
        }

        public void RefreshLatestBillingNote(string? note)
        {
            Set(ref _latestBillingNote, note, false, nameof(LatestBillingNote));
        }

        public string? WorkmensCompCode
        {
            get => workmensCompCode;
            set => Set(ref workmensCompCode, value);
        }

        public bool IsFlagged
        {
            get => _isFlagged;
            set => Set(ref _isFlagged, value);
        }

        /// <summary>
        /// Joins the five flags in a fixed order with pipes, e.g. "True|False|False|False|True"
        /// when only IsFlagged and FlagForRush are set; readers that split this string depend on
        /// that order.
        /// </summary>
        [JsonIgnore]
        public string Flags =>
            $"{IsFlagged}|{FlagForRetention}|{FlagForDetailing}|{FlagForFieldMeasure}|{FlagForRush}";

        /// <summary>
        /// Holds only the first two of the Flags fields, in the same order.
        /// </summary>
        [JsonIgnore]
        public string BillingFlags => $"{IsFlagged}|{FlagForRetention}";

        /// <summary>
        /// After mapping, customer and Contact are announced again so that listeners re-read both
        /// references.
        /// </summary>
        public override void EndMapping()
        {
            base.EndMapping();
            RaisePropertyChanged(nameof(customer));
            RaisePropertyChanged(nameof(Contact));

        }

        /// <summary>
        /// If the address was set to null, the next read builds a fresh empty address, so the
        /// getter never returns null.
        /// </summary>
        public address address
        {
            get => _address ??= new address(this, nameof(address));
            set => Set(ref _address, value);
        }

        public bool CertifiedPayrol
        {
            get => _certifiedPayrol;
            set => Set(ref _certifiedPayrol, value);
        }

        public bool Ocip
        {
            get => _ocip;
            set => Set(ref _ocip, value);
        }
        [JsonIgnore]
        public override string DisplayDescription => "Job - " + number;

        public JobStatus? Status
        {
            get => _status;
            set
            {
                Set(ref _status, value);
            }
        }

        public bool NewStatus { get; set; }


        public string? ExtraNames
        {
            get => _extraNames;
            set => Set(ref _extraNames, value);
        }

        /// <summary>
        /// Records the current status as the first history entry only when the history is empty, so
        /// calling it again does nothing; a null status is still recorded.
        /// </summary>
        public void SetInitialStatus(ILocator loc)
        {
            if (_jobStatusHistory.Count == 0)
            {
                _jobStatusHistory.AddNew(_status, loc);
            }
        }

        public TakeoffStatus? takeoffStatus
        {
            get => _tstatus;
            // A null takeoff status is stored as AUTO, so the getter never returns null.
            set => Set(ref _tstatus, value ?? TakeoffStatus.AUTO);
        }

        public HistoryCollection<TakeoffStatus> takeoffStatusHistory
        {
            get => _tstatusHistory;
            set => SetCollection(ref _tstatusHistory, value);
        }

        public HistoryCollection<JobStatus?> JobStatusHistory
        {
            get => _jobStatusHistory;
            set => SetCollection(ref _jobStatusHistory, value);
        }

        public HistoryCollection<decimal> PercentCompleteHistory
        {
            get => _percentCompleteHistory;
            set => SetCollection(ref _percentCompleteHistory, value);
        }

        public HistoryCollection<decimal> TaxRateHistory
        {
            get => _taxRateHistory;
            set => SetCollection(ref _taxRateHistory, value);
        }

        public string? TeamId
        {
            get => _teamId;
            set => Set(ref _teamId, value);
        }

        public string? TeamChannelId
        {
            get => _teamChannelId;
            set => Set(ref _teamChannelId, value);
        }

        public string? TeamChannelName
        {
            get => _teamChannelName;
            set => Set(ref _teamChannelName, value);
        }

        public string? architect
        {
            get => _architect;
            set => Set(ref _architect, value);
        }

        public bool resale
        {
            get => _resale;
            set => Set(ref _resale, value);
        }

        public string detailer
        {
            get => _detailer;
            // Both detailer and detailerId run DetailerChanged, so listeners to the combined
            // Detailer property hear of a change to either part.
            set => Set(ref _detailer, value, DetailerChanged);
        }

        public string? detailerId
        {
            get => _detailerId;
            set => Set(ref _detailerId, value, DetailerChanged);
        }

        void DetailerChanged(string? arg1, object? arg2)
        {
            RaisePropertyChanged(nameof(Detailer));
        }
        /// <summary>
        /// The getter builds a new UserLink on every read and never returns null; setting null
        /// clears both the name and the id.
        /// </summary>
        [JsonIgnore]
        public UserLink? Detailer
        {
            get => new UserLink() { Id = detailerId, DisplayName = detailer };
            set
            {
                Set(ref _detailer, value?.DisplayName, nameof(detailer));
                Set(ref _detailerId, value?.Id, nameof(detailerId));
                RaisePropertiesChanged([nameof(Detailer)]);
            }
        }

        public string? ContractNo
        {
            get => _contractNo;
            set => Set(ref _contractNo, value);
        }

        /// <summary>
        /// The value passes through RoundTo(2) before Set compares it, and when Set returns false
        /// the setter stops there, so dependent totals are refreshed only on a real change.
        /// </summary>
        public decimal ContractAmount
        {
            get => _contractAmount;
            set
            {
                var r = value.RoundTo(2);
                if (!Set(ref _contractAmount, r)) return;
                RefreshTotals();
                RaisePropertyChanged(nameof(ChangeOrderDifference));
                RaisePropertyChanged(nameof(AdjustedContractAmount));
            }
        }

        /// <summary>
        /// For example, a contract of 10000 with a discount of 500 gives 9500; every billing total
        /// below is based on this figure.
        /// </summary>
        public decimal AdjustedContractAmount => ContractAmount - Discount;

        /// <summary>
        /// Unlike ContractAmount, the value is not rounded, and notifications go out even when Set
        /// reports no change.
        /// </summary>
        public decimal Discount
        {
            get => _discount;
            set
            {
                Set(ref _discount, value);
                RaisePropertyChanged(nameof(AdjustedContractAmount));
                RefreshTotals();
            }

        }

        /// <summary>
        /// Rounded like the contract amount; only ChangeOrderDifference depends on it, so
        /// RefreshTotals is not called here.
        /// </summary>
        public decimal ChangeOrderAmount
        {
            get => _coTotal;
            set
            {
                var r = value.RoundTo(2);
                if (!Set(ref _coTotal, r)) return;
                RaisePropertyChanged(nameof(ChangeOrderDifference));
            }
        }

        /// <summary>
        /// Uses the contract amount before discount, e.g. 10000 - 10250 = -250 when change orders
        /// exceed the contract.
        /// </summary>
        public decimal ChangeOrderDifference => ContractAmount - ChangeOrderAmount;

        /// <summary>
        /// Rounded before storing; nothing else is recomputed from it.
        /// </summary>
        public decimal SOVAmount
        {
            get => _sovAmount;
            set
            {
                var r = value.RoundTo(2);
                Set(ref _sovAmount, r);
            }
        }

        public DateTime? DateComlete
        {
            get => _dateComlete;
            set => Set(ref _dateComlete, value);
        }

        public DateTime? DateBilledComlete
        {
            get => _dateBilledComlete;
            set => Set(ref _dateBilledComlete, value);
        }

        public DateTime? LastBilled
        {
            get => _lastBilled;
            set => Set(ref _lastBilled, value);
        }

        /// <summary>
        /// Rounded before storing; a real change refreshes the totals that subtract or divide by
        /// the amount billed.
        /// </summary>
        public decimal TotalAmountBilled
        {
            get => _totalAmountBilled;
            set
            {
                var r = value.RoundTo(2);
                if (!Set(ref _totalAmountBilled, r)) return;
                RefreshTotals();
            }
        }

        /// <summary>
        /// These five properties are computed on read and have no backing field, so this is the
        /// only way their listeners learn of a change; ContractAmount, Discount, TotalAmountBilled
        /// and PercentCompleteChanged all call it.
        /// </summary>
        public void RefreshTotals()
        {
            RaisePropertiesChanged([nameof(UnbilledAmount), nameof(UnbilledPercent),
                nameof(PercentBilled), nameof(BillableAmount), nameof(UncompleteAmount)]);
        }

        /// <summary>
        /// With an adjusted contract of 9500 and 3000 billed this gives 6500; it goes negative if
        /// billing exceeds the adjusted contract.
        /// </summary>
        public decimal UnbilledAmount =>
            AdjustedContractAmount - TotalAmountBilled;

        /// <summary>
        /// PercentComplete is used as a fraction: 9500 × 0.4 = 3800 earned, minus 3000 billed,
        /// leaves 800 to bill; a negative result means billing is ahead of progress.
        /// </summary>
        public decimal BillableAmount =>
            (AdjustedContractAmount * PercentComplete) - TotalAmountBilled;

        /// <summary>
        /// With the same numbers, 9500 - 3800 = 5700 of contract value is not yet complete.
        /// </summary>
        public decimal UncompleteAmount =>
            AdjustedContractAmount - (AdjustedContractAmount * PercentComplete);

        /// <summary>
        /// With 6500 unbilled on 9500 this returns about 0.684, a fraction rather than a percent.
        /// </summary>
        public decimal UnbilledPercent
        {
            get
            {
                // The guard checks the adjusted amount, so a discount equal to the contract returns
                // zero.
                if (AdjustedContractAmount == 0.0M) return 0.0M;
                return UnbilledAmount / AdjustedContractAmount;
            }
        }

        public string? County
        {
            get => _county;
            set => Set(ref _county, value);
        }

        public string? LicenseCity
        {
            get => _licenseCity;
            set => Set(ref _licenseCity, value);
        }

        /// <summary>
        /// With 3000 billed on 9500 this returns about 0.316, so PercentBilled and UnbilledPercent
        /// add up to 1 whenever the adjusted amount is not zero.
        /// </summary>
        public decimal PercentBilled
        {
            get
            {
                // Same guard as UnbilledPercent: the check is on AdjustedContractAmount, the value
                // the division uses.
                if (AdjustedContractAmount == 0) return 0.0M;
                return TotalAmountBilled / AdjustedContractAmount;
            }
        }

        /// <summary>
        /// Setting this does not refresh totals or history by itself; PercentCompleteChanged does
        /// both.
        /// </summary>
        public decimal PercentComplete
        {
            get => _percentComplete;
            set => Set(ref _percentComplete, value);
        }

        /// <summary>
        /// Does nothing while the document is being deserialized; otherwise it refreshes the totals
        /// and appends the current value to the history on each call, even when the value has not
        /// changed.
        /// </summary>
        public void PercentCompleteChanged(ILocator loc)
        {
            if (IsDeserializing) return;
            RefreshTotals();
            _percentCompleteHistory.AddNew(_percentComplete, loc);
        }

        public decimal SOVDifference
        {
            get => _sOVDifference;
            set => Set(ref _sOVDifference, value);
        }

        /// <summary>
        /// Seeds the history with the current value only when it is empty, so a job loaded with
        /// history already present is not given a duplicate first entry.
        /// </summary>
        public void SetInitialPercentComplete(ILocator loc)
        {
            if (_percentCompleteHistory.Count == 0)
            {
                _percentCompleteHistory.AddNew(_percentComplete, loc);
            }
        }

        protected override void InternalOnDeserialized()
        {
            base.InternalOnDeserialized();
        }

        /// <summary>
        /// The first tax-rate entry is recorded only when the history is empty, the rate is above
        /// zero and the locator returns a user; a zero rate leaves the history empty.
        /// </summary>
        public void SetInitialTaxRate(ILocator loc)
        {
            if (_taxRateHistory.Count == 0 && _taxRate > 0 && loc.GetUser() != null)
            {
                _taxRateHistory.AddNew(_taxRate, loc);
            }
        }

        public string? engineer { get => _engineer; set => Set(ref _engineer, value); }
        public string? designDrawings { get => _designDrawings; set => Set(ref _designDrawings, value); }
        public businessRecord? customer
        {
            get => _customer;
            set => Set(ref _customer, value, CustomerChanged);
        }

        /// <summary>
        /// Assigns the field directly instead of going through Set, then raises the change and runs
        /// the callback by hand, so listeners are notified even when the same link is assigned
        /// again.
        /// </summary>
        public void SetCustomer(businessLink link)
        {
            _customer = link;
            RaisePropertyChanged(nameof(customer));
            CustomerChanged(nameof(customer), link);
        }

        /// <summary>
        /// Also bypasses Set, so Contact is announced on every call.
        /// </summary>
        public void SetContact(contactRecord link)
        {
            _contact = link;
            RaisePropertyChanged(nameof(Contact));
        }

        private void CustomerChanged(string? arg1, object? arg2)
        {
        }

        /// <summary>
        /// When no estimator is held, the getter builds one from the "bidById" and "bidBy"
        /// additional data and keeps it; after that the additional data is not read again, and
        /// without the "bidById" key the result is null.
        /// </summary>
        public UserLink? estimator
        {
            get
            {
                if (_estimator == null)
                {
                    if(ContainsAdditionalData("bidById"))
                    {
                        UserLink link = new() { Id = AdditionalStringData("bidById"), DisplayName = AdditionalStringData("bidBy") };
                        Set(ref _estimator, link);
                    }
                }
                return _estimator;
            }
            set => Set(ref _estimator, value);
        }

        /// <summary>
        /// Follows the same lazy pattern as estimator, using the "projectManagerId" additional data
        /// for the id and the obsolete projectManager string for the name.
        /// </summary>
        public UserLink? manager
        {
            get
            {
                if (_projectManager == null)
                {
                    if (ContainsAdditionalData("projectManagerId"))
                    {
                        UserLink link = new() { Id = AdditionalStringData("projectManagerId"), DisplayName = projectManager };
                        Set(ref _projectManager, link);
                    }
                }
                return _projectManager;
            }
            set => Set(ref _projectManager, value);
        }
        [Obsolete("Use manager property instead.")]
        public string? projectManager { get; set; }

        public ObservableDocumentCollection<communication> communications
        {
            get => _communications;
            set => SetCollection(ref _communications, value);
        }

        public contactRecord? Contact
        {
            get => _contact;
            set => Set(ref _contact, value);
        }

        public ObservableDocumentCollection<contactLink> Contacts
        {
            get => _contacts;
            set => SetCollection(ref _contacts, value);
        }

        public DateTime? date { get => _date; set => Set(ref _date, value); }
        public bool FlagForRetention
        {
            get => _flagForRetention;
            set => Set(ref _flagForRetention, value);
        }

        public bool FlagForDetailing
        {
            get => _flagForDetailing;
            set => Set(ref _flagForDetailing, value);
        }

        public bool FlagForFieldMeasure
        {
            get => _flagForFieldMeasure;
            set => Set(ref _flagForFieldMeasure, value);
        }

        public bool FlagForRush
        {
            get => _flagForRush;
            set => Set(ref _flagForRush, value);
        }
        public bool Void { get => _void; set => Set(ref _void, value); }
        public string? jobType { get => _jobType; set => Set(ref _jobType, value); }
        public string? name { get => _name; set => Set(ref _name, value); }

        /// <summary>
        /// nickname falls back to name, so a job without a nickname passes its name twice.
        /// </summary>
        public string[] SearchWords => this.GetSearchWords(number, name, nickname,
            customer?.Name, address?.SingleLine, Contact?.Name, ContractNo);
        /// <summary>
        /// Only null falls back to name; an empty nickname is returned as is, and setting null
        /// brings the fallback back.
        /// </summary>
        public string? nickname { get => _nickname ?? _name; set => Set(ref _nickname, value); }

        public string? number
        {
            get => _number;
            set
            {
                Set(ref _number, value, nameof(number), nameof(number));
            }
        }
        public string? CustomerSpecialNumber { get => _customerSpecialNumber; set => Set(ref _customerSpecialNumber, value); }
        [JsonIgnore]
        public prospect? soldto { get => _soldto; set => Set(ref _soldto, value); }
        public string? soldtoId { get => _soldtoId; set => Set(ref _soldtoId, value); }
        public decimal tax { get => _tax; set => Set(ref _tax, value); }
        public decimal taxRate { get => _taxRate; set => Set(ref _taxRate, value); }
        public DateTime? taxRateDate { get => _taxRateDate; set => Set(ref _taxRateDate, value); }
        public bool tNm { get => _tNm; set => Set(ref _tNm, value); }
        public DateTime? Received { get => _received; set => Set(ref _received, value); }
        public string? bidId { get => _bidId; set => Set(ref _bidId, value); }
        [JsonIgnore]

        public string? SOVName => number;
        [JsonIgnore]

        public string? bidItemId { get => ""; set { } }

        [JsonIgnore]
        public string? sovId { get => ""; set { } }

        [JsonIgnore]
        public bool StatusChangable
        {
            get => _statusChangable;
            set => Set(ref _statusChangable, value);
        }

        [JsonIgnore]
        public HistoryCollection<SOVStatus> StatusHistory
        {
            get => _statusHistory;
            set => Set(ref _statusHistory, value);
        }

        /// <summary>
        /// Through the ISOV interface Status means SOVStatus, while the class's own Status property
        /// is the nullable JobStatus.
        /// </summary>
        SOVStatus ISOV.Status
        {
            get => SOVStatus;
            set => SOVStatus = value;
        }

        /// <summary>
        /// Both directions go through ConvertStatus. The setter writes _status directly and raises
        /// both names, and it adds nothing to JobStatusHistory.
        /// </summary>
        public SOVStatus SOVStatus
        {
            get => this.ConvertStatus();
            set
            {
                _status = value.ConvertStatus();
                RaisePropertyChanged(nameof(SOVStatus));
                RaisePropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Each assignment recomputes the actual and difference hours, even when the same summary
        /// is assigned again.
        /// </summary>
        public JobHoursSummary? ActiveHours
        {
            get => _activeHours;
            set
            {
                _activeHours = value;
                RaisePropertyChanged(nameof(ActiveHours));
                SetHoursDifference();
            }
        }

        /// <summary>
        /// When Calculation is null it returns early and the hour properties keep their old values.
        /// Otherwise, e.g. 120 estimated shop hours with 95 actual gives a shop difference of 25,
        /// and a negative value means more hours were worked than estimated. The four names are
        /// raised by hand because the properties are plain auto-properties.
        /// </summary>
        void SetHoursDifference()
        {
            BidCalculation? calc = Calculation;
            if (calc == null) return;
            ShopActualHours = ActiveHours.TotalHours("shop");
            FieldActualHours = ActiveHours.TotalHours("field");
            ShopHoursDifference = calc!.ShopTotalHours - ShopActualHours;
            FieldHoursDifference = calc!.FieldTotalHours - FieldActualHours;
            RaisePropertiesChanged(new string[]{nameof(ShopHoursDifference), nameof(FieldHoursDifference),
                nameof(ShopActualHours), nameof(FieldActualHours)});
        }

        /// <summary>
        /// A note is handed to JobNoteEX only when the job is editable, and the note is the stored
        /// _latestNote value.
        /// </summary>
        internal void LatestStatusNoteChanged(ILocator locator)
        {
            if (IsEditable)
                JobNoteEX.AddStatusNote(this, _latestNote, locator);
        }

        /// <summary>
        /// Follows the same rule as the status note, using the billing note field.
        /// </summary>
        internal void LatestBillingNoteChanged(ILocator locator)
        {
            if (IsEditable)
                JobNoteEX.AddBillingNote(this, _latestBillingNote, locator);
        }
        /// <summary>
        /// This and the three hour properties below are not serialized; SetHoursDifference fills
        /// them each time ActiveHours is set.
        /// </summary>
        [JsonIgnore]
        public decimal ShopHoursDifference { get; set; }

        [JsonIgnore]
        public decimal FieldHoursDifference { get; set; }

        [JsonIgnore]
        public decimal ShopActualHours { get; set; }

        [JsonIgnore]
        public decimal FieldActualHours { get; set; }
    }

    public class JobStatusList : AutoEnumList<JobStatus>
    {
        public JobStatusList() : base()
        {
        }
    }

    /// <summary>
    /// Links one user to one job by id.
    /// </summary>
    public class jobPin : TDocument, IJobPin
    {
        private string? _userId;
        private string? _jobId;

        public string? userId
        {
            get => _userId;
            set => Set(ref _userId, value);
        }

        public string? jobId
        {
            get => _jobId;
            set => Set(ref _jobId, value);
        }
    }
}
