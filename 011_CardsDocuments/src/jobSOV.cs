/*
 * Holds one schedule-of-values entry for a job: its identifiers, status and percent complete with
 * their histories, scope and exclusions text, rates and a bid calculation. Any change of
 * calculation, whether through the Calculation setter, SetCalculation or CalculationChanged, runs
 * ApplyCalculationTotals. That method copies the calculation total into price and grandtotal and
 * then recomputes shop and field hour differences against ActiveHours. RecalculationComplete pulls
 * job price information through sovEX to refresh Scope, JobType and SOVDifference. Most setters go
 * through the base Set helper, and NeedsCalculating is a separate flag that callers raise and
 * clear themselves.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Calteto.Repository;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents
{
    [SyncGroup("JobInfo", "jobId", true)]
	public partial class jobSOV: TDocument, IJobSOV
    {
		/// <summary>
		/// Created in the constructor through NewHistory, keyed by the name of the property each
		/// one tracks.
		/// </summary>
		private HistoryCollection<decimal> _percentCompleteHistory;
		private HistoryCollection<SOVStatus> _statusHistory;
        private string _bidId, _jobId, _name;
		private BidRates _rates;
        private string _parentId;
        private SOVStatus _status;
        private decimal _percentComplete;
        private double _sortOrder;
        private bool _isActive;
        private BidCalculation _calculation;
        private decimal _price, _fobPrice;
        private string _jobType;
        private DocumentSet<ISOV> _sovs;
        private decimal _grandtotal;
        private bool _statusChangable;
        private AUTO _galvanized;
        private bool _fOB;
        private string _jobPriceId;
        private DocumentSet<ICalculation> _calcchildren;
        private string _scope;
        private string _exclusions;
        private bool _autoCombineScope;
        private string  _prescope, _postscope;
        private string  _preexclusions, _postexclusions;
        private bool _isOwnScope;
        private decimal _sovDiff;
        private JobHoursSummary _activeHours;
        private bool _newLine, _newParagraph, _newLineEx, _newParagraphEx;
    	/// <summary>
    	/// Set by RequestCalculation and reset only by ClearNeedsCalculating; no setter here
    	/// touches it.
    	/// </summary>
    	private bool _needsCalculating;
        private string hierarchyId;

        /// <summary>
        /// A new entry starts in AUTO status, active and with a changeable status, so the Status
        /// setter accepts values from the start.
        /// </summary>
        public jobSOV()
        {
            _status = SOVStatus.AUTO;
            _isActive = true;
            _statusChangable = true;
			_rates = DefaultRates();
        	_statusHistory = this.NewHistory<SOVStatus>(nameof(Status));
        	_percentCompleteHistory = this.NewHistory<decimal>(nameof(PercentComplete));
            _glue = new ObservableDocumentCollection<Glue>(this, nameof(Glue));
		}

        public ObservableDocumentCollection<Glue> Glue
        {
            get { return _glue; }
            set { Set(ref _glue, value); }
        }

        public string HierarchyId
        {
            get { return hierarchyId; }
            set { Set(ref hierarchyId, value); }
        }

        public bool NewLine
        {
            get { return _newLine; }
            set { Set(ref _newLine, value); }
        }
        
        public bool NewParagraph
        {
            get { return _newParagraph; }
            set { Set(ref _newParagraph, value); }
        }
        
        public bool NewLineExclusions
        {
            get { return _newLineEx; }
            set { Set(ref _newLineEx, value); }
        }
        
        public bool NewParagraphExclusions
        {
            get { return _newParagraphEx; }
            set { Set(ref _newParagraphEx, value); }
        }
                
        /// <summary>
        /// Each scope and exclusions property keeps its text in the form ScopeMarkup.Store produces
        /// and returns it through ScopeMarkup.Present, and JSON goes through
        /// ScopeMarkupJsonConverter.
        /// </summary>
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PreScope
        {
            get { return ScopeMarkup.Present(_prescope); }
            set { Set(ref _prescope, ScopeMarkup.Store(value)); }
        }
        
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string Scope
        {
            get { return ScopeMarkup.Present(_scope); }
            set { Set(ref _scope, ScopeMarkup.Store(value)); }
        }
        
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PostScope
        {
            get { return ScopeMarkup.Present(_postscope); }
            set { Set(ref _postscope, ScopeMarkup.Store(value)); }
        }
        
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PreExclusions
        {
            get { return ScopeMarkup.Present(_preexclusions); }
            set { Set(ref _preexclusions, ScopeMarkup.Store(value)); }
        }
        
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string Exclusions
        {
            get { return ScopeMarkup.Present(_exclusions); }
            set { Set(ref _exclusions, ScopeMarkup.Store(value)); }
        }
        
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PostExclusions
        {
            get { return ScopeMarkup.Present(_postexclusions); }
            set { Set(ref _postexclusions, ScopeMarkup.Store(value)); }
        }

        public bool AutoCombineScope
        {
            get { return _autoCombineScope; }
            set { Set(ref _autoCombineScope, value); }
        }
        
        /// <summary>
        /// Plain auto-properties that bypass Set, unlike the other properties here.
        /// </summary>
        public bool IsScopeEmpty { get; set; }
        public bool IsExclusionsEmpty { get; set; }
        
        [JsonIgnore]
        public bool NeedsCalculating => _needsCalculating;

        public void ClearNeedsCalculating() => _needsCalculating = false;
        
        /// <summary>
        /// Raises the change only when the flag goes from false to true, so repeated requests give
        /// one notification until ClearNeedsCalculating resets the flag.
        /// </summary>
        public void RequestCalculation()
        {
            if (_needsCalculating == false)
            {
                _needsCalculating = true;
                RaisePropertyChanged(nameof(NeedsCalculating));
            }
        }

        private BidRates DefaultRates() => new BidRates(this, "Rates");

        public string bidItemId 
        {
            get { return _bidId; }
            set
            {
                Set(ref _bidId, value);
            }
        }

        public string parentId
        {
            get { return _parentId; }
            set { Set(ref _parentId, value); }
        }

        public string jobPriceId
        {
            get { return _jobPriceId; }
            set { Set(ref _jobPriceId, value); }
        }

        /// <summary>
        /// Reads and writes the same _id field as the document id, not a separate field.
        /// </summary>
        public string sovId
        {
            get { return _id; }
            set { Set(ref _id, value); }
        }

        public double sortNumber
        {
            get { return _sortOrder; }
            set { Set(ref _sortOrder, value); }
        }
        
        public AUTO Galvanized
        {
            get { return _galvanized; }
            set { Set(ref  _galvanized, value); }
        }

        public decimal SOVDifference
        {
            get { return _sovDiff; }
            set { Set(ref _sovDiff, value); }
        }
        
        public bool fob
        {
            get { return _fOB; }
            set { Set(ref  _fOB, value); }
        }

        public string SOVName
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public string jobId
        {
            get { return _jobId; }
            set { Set(ref _jobId, value); }
        }
        
        /// <summary>
        /// While StatusChangable is false, ordinary assignments are ignored, but deserializing or
        /// mapping still writes the value so stored data is restored. For example, setting Complete
        /// on a locked entry does nothing unless IsDeserializing or IsMapping is true.
        /// </summary>
        public SOVStatus Status
        {
            get { return _status;}
            set 
            {
                if (_statusChangable || IsDeserializing || IsMapping)
                    Set(ref _status, value);
            }
        }

        /// <summary>
        /// When JobPrice returns null, all three properties keep their values. SOVDifference is
        /// measured against the current grandtotal, so a job price of 1050 against a grandtotal of
        /// 1000 gives 50; grandtotal therefore has to be up to date before this runs.
        /// </summary>
        public virtual void RecalculationComplete(ILocator loc)
        {
            var info = sovEX.JobPrice(this, loc);
            
            if (info != null)
            {
                Scope = info.Scope;
                SOVDifference = info.Price - grandtotal;
                JobType = info.JobType;
            }
        }

        public virtual bool IsOwnScope
        {
            get => _isOwnScope;
            set { Set(ref _isOwnScope, value); }
        }

        public bool StatusChangable
        {
            get { return _statusChangable; }
            set { Set(ref _statusChangable, value); }
        }

        public decimal PercentComplete
        {
            get { return _percentComplete; }
            set { Set(ref _percentComplete, value); }
        }

        public HistoryCollection<SOVStatus> StatusHistory
        {
            get => _statusHistory;
            set => _statusHistory = value;
        }

        public HistoryCollection<decimal> PercentCompleteHistory
        {
            get => _percentCompleteHistory;
            set => _percentCompleteHistory = value;
        }

        public BidRates Rates
        {
            get { return _rates; }
            // A null assignment is replaced by fresh default rates, so _rates is not left null by
            // this setter.
            set { Set(ref _rates, value ?? DefaultRates()); }
        }

        public bool IsActive
        {
            get => _isActive;
            set { Set(ref _isActive, value); }
        }

        public BidCalculation Calculation
        {
            get => _calculation;
            // Passes OnCalculationChanged as a callback, so a new calculation reapplies its totals
            // using this entry's own _rates.
            set => Set(ref _calculation, value, new Action<string, object>(OnCalculationChanged));
        }

        public decimal fobPrice
        {
            get => _fobPrice;
            // Only code in the same assembly can assign this.
            internal set { Set(ref _fobPrice, value); }
        }

        public decimal price
        {
            get { return _price; }
            set { Set(ref _price, value); }
        }

        public string JobType
        {
            get { return _jobType; }
            set { Set(ref _jobType, value); }
        }

        /// <summary>
        /// Writes the field directly instead of using Set, applies the totals and only then raises
        /// the Calculation change, so listeners see price and grandtotal already updated.
        /// </summary>
        public void SetCalculation(BidCalculation calc)
        {
            _calculation = calc;
            ApplyCalculationTotals(_rates, calc);
            RaisePropertyChanged(nameof(Calculation));
        }

        private void OnCalculationChanged(string prop, object calc) => ApplyCalculationTotals(_rates, calc);
        
        /// <summary>
        /// A null or non-BidCalculation argument returns early and leaves price, grandtotal and the
        /// hour figures unchanged. price always gets the raw total, while grandtotal is rounded to
        /// zero decimals only when rates exist and RoundPrice is set. For example, a total of
        /// 1234.56 with RoundPrice leaves price at 1234.56 while grandtotal gets the rounded
        /// figure. With null rates there is no rounding.
        /// </summary>
        private void ApplyCalculationTotals(BidRates rates, object calc)
        {
            var bidCalculation = calc as BidCalculation;
            
            if (bidCalculation == null)
                return;
            
            price      = bidCalculation.Total;
            grandtotal = rates != null && rates.RoundPrice ? bidCalculation.Total.RoundTo(0) : bidCalculation.Total;
            SetHoursDifference();
        }

        /// <summary>
        /// Uses rates looked up through SOV_EX.GetRates with the locator rather than the stored
        /// _rates, so the rounding rule can come from elsewhere.
        /// </summary>
        internal void CalculationChanged(ILocator loc)
        {
            ApplyCalculationTotals(SOV_EX.GetRates(this, loc), _calculation);
        }
        
        public decimal grandtotal
        {
            get => _grandtotal;
            set
            {
                // Passes DisplayPrice's name as well, because DisplayPrice mirrors grandtotal.
                Set(ref _grandtotal, value, nameof(DisplayPrice));
            }
        }
        
        [JsonIgnore]
        public decimal DisplayPrice => grandtotal;

        public string PathName => SOVName;

        /// <summary>
        /// Setting the hours raises the change and then recomputes the differences against the
        /// current calculation.
        /// </summary>
        public JobHoursSummary ActiveHours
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
        /// Does nothing without a calculation. Each difference is the calculated total minus actual
        /// hours, so 120 estimated shop hours against 95 actual gives 25. All four values are
        /// announced together in one call after they are set.
        /// </summary>
        private void SetHoursDifference()
        {
            var calc = Calculation;

            if (calc != null)
            {
                ShopActualHours = ActiveHours.TotalHours("shop");
                FieldActualHours = ActiveHours.TotalHours("field");
                ShopHoursDifference = calc.ShopTotalHours - ShopActualHours;
                FieldHoursDifference = calc.FieldTotalHours - FieldActualHours;
                RaisePropertiesChanged(nameof(ShopHoursDifference), nameof(FieldHoursDifference), nameof(ShopActualHours), nameof(FieldActualHours));
            }
        }

        /// <summary>
        /// Runs the base deserialization first and then normalizes the stored scope fields, so
        /// loaded text is in the same form the setters store.
        /// </summary>
        protected override void InternalOnDeserialized()
        {
            base.InternalOnDeserialized();
            ScopeMarkup.NormalizeStoredScope(this);
        }

        /// <summary>
        /// Derived values refilled by SetHoursDifference and left out of JSON, so they hold only
        /// what was last computed in memory.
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
}
