/*
 * Presents a jobExtra document to callers, keeping its jobno in step with the linked job and
 * routing property changes to handlers on the document. Each time the document changes, and each
 * time jobId changes, the job is looked up through the view model's Locator and its number is
 * copied into the document. Drawings, takeoff items and the SOV calculator are built on first use,
 * then kept for reuse. The drawing and takeoff sets are released in Dispose. RefreshSOV walks the
 * prices in order, and all of them share one calculator.
 */
using System;
using Calteto.Repository;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Cards.Services;



namespace Cards.Documents
{
	public partial class jobExtraVM : MainDocumentVM<jobExtra>, IJobExtraVM
	{
		/// <summary>
		/// Injected cache, handed to the SOV calculator when GetCalculator first builds it.
		/// </summary>
		private IMTypeMSizeCache _cache;
		/// <summary>
		/// Built lazily by GetCalculator and shared by every price in each RefreshSOV pass.
		/// </summary>
		private SOVCalculator _calculator;
		private DocumentSet<drawing> _drawings;
		/// <summary>
		/// Both sets stay null until their property is first read, which is why Dispose uses
		/// null-conditional calls on them.
		/// </summary>
		private DocumentSet<IJobItem> _takeoff;
		/// <summary>
		/// Injected link service whose Links set is exposed as UserLinks.
		/// </summary>
		private IUserLinkService _users;

		public jobExtraVM(ILocator loc, IUserLinkService links, IMTypeMSizeCache cache) : base(loc)
		{
            _cache = cache;
            _users = links;
        }

        /// <summary>
        /// The first call builds an SOVCalculator from the document's first repository and the
        /// injected cache. Later calls return the same instance, so the repository is read only
        /// once.
        /// </summary>
        MaterialPartCalculator GetCalculator()
        {
            return _calculator ?? (_calculator = new SOVCalculator( doc.FirstRepository(Locator), _cache));
        }

        protected override void DocumentChanged()
        {
            base.DocumentChanged();
            // Runs after the base handling so that each new document gets the number of its own
            // job.
            SetJobNo();
        }

        void SetJobNo()
        {
            // If Job() returns null, jobno keeps whatever value it already had.
            if (Job() is job j)
            {
                doc.jobno = j.number;
            }
        }

        public DocumentSet<UserLink> UserLinks
        { get { return _users.Links; } }

        /// <summary>
        /// Maps a changed property name to an action that takes a locator. Names with no case fall
        /// through to the base mapping. For example, a change to jobId returns OnJobIdChanged,
        /// which reloads the job and rewrites jobno.
        /// </summary>
        protected override Action<ILocator> PropertyChangedAction(string property)
        {
            switch (property)
            {
                case nameof(PercentComplete):
                    return doc.OnPercentCompleteChanged;
                case nameof(jobId):
                    return OnJobIdChanged;
                case nameof(Price):
                    return doc.OnPriceChanged;
                case nameof(Accepted):
                    return doc.OnAcceptedChanged;
                // BidId and BidNo share one handler, so a change to either one runs
                // doc.BidNoChanged.
                case nameof(BidId):
                    return doc.BidNoChanged;
                case nameof(BidNo):
                    return doc.BidNoChanged;
                

                default:
                    return base.PropertyChangedAction(property);
            }
        }

        /// <summary>
        /// The locator argument is not passed on; SetJobNo reads the job through this view model's
        /// own Locator.
        /// </summary>
        void OnJobIdChanged(ILocator loc)
        {
            SetJobNo();
        }

        /// <summary>
        /// Each set is created on its first read and cached; Dispose releases both.
        /// </summary>
        public DocumentSet<drawing> Drawings { get { return _drawings ?? (_drawings = doc.Drawings(Locator)); } }
        public DocumentSet<IJobItem> Takeoff { get { return _takeoff ?? (_takeoff = doc.TakeoffVMs(Locator)); } }
        
		public override void Dispose()
		{
            // Base disposal runs first. A set that was never read is still null and is skipped.
            base.Dispose();
            _drawings?.Dispose();
            _takeoff?.Dispose();
        }

        /// <summary>
        /// A new price view model is made for each price, but all of them share one calculator.
        /// Each UpdateSOV is awaited before the next one starts, so the prices update one at a time
        /// and in collection order.
        /// </summary>
        public async Task RefreshSOV()
        { 
        foreach (var price in Prices)
            {
                var pvm = new JobExtraPriceViewModel(price, Locator, GetCalculator());
                await pvm.UpdateSOV(doc, price);
            }
        }

        /// <summary>
        /// These four pass this view model's Locator to the document and ignore the locator passed
        /// in. PropertyChangedAction hands out the document's own methods directly rather than
        /// these wrappers.
        /// </summary>
        public void BidNoChanged(ILocator loc) => doc.BidNoChanged(Locator);

        public void OnAcceptedChanged(ILocator loc) => doc.OnAcceptedChanged(Locator);

        public void OnPercentCompleteChanged(ILocator loc) => doc.OnPercentCompleteChanged(Locator);

        public void OnPriceChanged(ILocator loc) => doc.OnPriceChanged(Locator);

        /// <summary>
        /// Looks the job up through the document on every call. Nothing is cached here, so each
        /// SetJobNo does a fresh lookup.
        /// </summary>
        public job Job() => doc.Job(Locator);

        /// <summary>
        /// From here on, the properties read and write the wrapped document directly. Their names
        /// are the keys that PropertyChangedAction matches on.
        /// </summary>
        public bool Accepted
        {
            get=>doc.Accepted;
            set => doc.Accepted=value;
        }

        /// <summary>
        /// Read-only history collections come straight from the document; they cannot be replaced
        /// through this view model.
        /// </summary>
        public HistoryCollection<bool> AcceptedHistory
        {
            get=>doc.AcceptedHistory;
        }

        public DateTime AcceptedOn
        {
            get=>doc.AcceptedOn;
        }

        public string BidId
        {
            get=>doc.BidId;
            set => doc.BidId=value;
        }

        public string BidNo
        {
            get=>doc.BidNo;
            set => doc.BidNo=value;
        }

        public string CustomerOrderNumber
        {
            get=>doc.CustomerOrderNumber;
            set => doc.CustomerOrderNumber=value;
        }

        public string CustomerSpecialNumber
        {
            get=>doc.CustomerSpecialNumber;
            set => doc.CustomerSpecialNumber=value;
        }

        public DateTime DateAccepted
        {
            get=>doc.DateAccepted;
            set => doc.DateAccepted=value;
        }

        public DateTime DateCreated
        {
            get=>doc.DateCreated;
            set => doc.DateCreated=value;
        }

        public string Detailer
        {
            get=>doc.Detailer;
            set => doc.Detailer=value;
        }

        public string DetailerId
        {
            get=>doc.DetailerId;
            set => doc.DetailerId=value;
        }

        public UserLink DetailerLink
        {
            get=>doc.DetailerLink;
            set => doc.DetailerLink=value;
        }

        public UserLink estimator
        {
            get=>doc.estimator;
            set => doc.estimator=value;
        }

        public decimal FobPrice
        {
            get=>doc.FobPrice;
            set => doc.FobPrice=value;
        }

        public string JobType
        {
            get=>doc.JobType;
            set => doc.JobType=value;
        }

        public bool MoneyOnlyExtra
        {
            get=>doc.MoneyOnlyExtra;
            set => doc.MoneyOnlyExtra=value;
        }

        public bool NewPercentageComplete
        {
            get=>doc.NewPercentageComplete;
            set => doc.NewPercentageComplete=value;
        }

        public bool NewStatus
        {
            get=>doc.NewStatus;
            set => doc.NewStatus=value;
        }

        public string Number
        {
            get=>doc.Number;
            set => doc.Number=value;
        }

        public HistoryCollection<decimal> PercentageCompleteHistory
        {
            get=>doc.PercentageCompleteHistory;
        }

        public decimal PercentComplete
        {
            get=>doc.PercentComplete;
            set => doc.PercentComplete=value;
        }

        public decimal Price
        {
            get=>doc.Price;
            set => doc.Price=value;
        }

        public HistoryCollection<decimal> PriceHistory
        {
            get=>doc.PriceHistory;
        }

        /// <summary>
        /// RefreshSOV walks this collection, so its order decides the order in which SOV updates
        /// run.
        /// </summary>
        public ObservableDocumentCollection<jobExtraPrice> Prices
        {
            get=>doc.Prices;
        }

        public decimal RetentionPercent
        {
            get=>doc.RetentionPercent;
            set => doc.RetentionPercent=value;
        }

        public string Scope
        {
            get=>doc.Scope;
            set => doc.Scope=value;
        }

        public decimal SOVAmount
        {
            get=>doc.SOVAmount;
            set => doc.SOVAmount=value;
        }

        public decimal SOVDifference
        {
            get=>doc.SOVDifference;
            set => doc.SOVDifference=value;
        }

        public string sovId
        {
            get=>doc.sovId;
            set => doc.sovId=value;
        }

        public JobStatus? Status
        {
            get=>doc.Status;
            set => doc.Status=value;
        }

        public HistoryCollection<JobStatus?> StatusHistory
        {
            get=>doc.StatusHistory;
        }

        public bool TNM
        {
            get=>doc.TNM;
            set => doc.TNM=value;
        }

        /// <summary>
        /// The name of this property is the key that routes a change to OnJobIdChanged, and from
        /// there to the jobno refresh.
        /// </summary>
        public string jobId
        {
            get => doc.jobId;
            set => doc.jobId=value;
        }

        public TakeoffStatus? takeoffStatus
        {
            get=>doc.takeoffStatus;
            set => doc.takeoffStatus=value;
        }

        public HistoryCollection<TakeoffStatus> takeoffStatusHistory
        {
            get=>doc.takeoffStatusHistory;
        }

        public string SortMark
        {
            get=>doc.SortMark;
        }

        public double sortNumber
        {
            get=>doc.sortNumber;
            set => doc.sortNumber=value;
        }

        public string parentId
        {
            get=>doc.parentId;
            set => doc.parentId=value;
        }

		public string PathName
		{
			get=>doc.PathName;
		}

		public string HierarchyId
		{
			get => doc.HierarchyId;
            set => doc.HierarchyId = value;
		}

        public ObservableDocumentCollection<Glue> Glue
        {
            get => doc.Glue; set=>doc.Glue=value;
        }
    }

    
}
