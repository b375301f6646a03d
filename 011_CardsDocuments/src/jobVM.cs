/*
 * Presents a job document to the UI as a calculation view model, mostly by passing property reads
 * and writes through to the document. The extras, billings, drawings and SOV child collections are
 * built on first access, cached in private fields and disposed together in Dispose. DisplayPrice
 * sums the extras' prices, and on its first read it subscribes to the extras so that later price
 * changes raise a DisplayPrice notification. Changes to percent complete and to the latest notes
 * are routed to matching document handlers. A change of document reruns its initial percent,
 * status and tax-rate setup.
 */
using System.Collections.ObjectModel;
using Cards.Services;
using DynamicData;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Documents;

public class jobVM : CalculationVM<job>, IJobVM
{
	#region Services
	/// <summary>
	/// User link service supplied by the constructor; UserLinks reads its Links set again on every
	/// access.
	/// </summary>
	private readonly IUserLinkService _users;
	public DocumentSet<UserLink> UserLinks => _users.Links;
	#endregion

	/// <summary>
	/// Both constructors arm setupdisplay, so the DisplayPrice subscription is created lazily on
	/// the first read rather than here.
	/// </summary>
	public jobVM(job j, ILocator loc, IUserLinkService links) : base(j, loc)
	{
		setupdisplay = true;
		_users = links;
	}
	/// <summary>
	/// Runs when the wrapped document changes and calls the document's initial percent-complete,
	/// status and tax-rate setup, in that order, using this view model's locator.
	/// </summary>
	protected override void DocumentChanged()
	{
		doc.SetInitialPercentComplete(Locator);
		doc.SetInitialStatus(Locator);
		doc.SetInitialTaxRate(Locator);
	}

	/// <summary>
	/// This attribute makes ActivatorUtilities in dependency injection pick this constructor when
	/// it creates the view model without an existing job.
	/// </summary>
	[ActivatorUtilitiesConstructor]
	public jobVM(ILocator loc, IUserLinkService users) : base(loc)
	{
		setupdisplay = true;
		_users = users;
	}

	


	/// <summary>
	/// Maps the name of a changed property to the document handler run for it. For example, a
	/// change to PercentComplete returns doc.PercentCompleteChanged. Any other name falls back to
	/// the base mapping, whose result may be null.
	/// </summary>
	protected override Action<ILocator>? PropertyChangedAction(string property)
    {
        switch (property)
        {
            case nameof(PercentComplete):
                return doc.PercentCompleteChanged;
            case nameof(LatestStatusNote):
                return doc.LatestStatusNoteChanged;
            case nameof(LatestBillingNote):
                return doc.LatestBillingNoteChanged;
            default:
                return base.PropertyChangedAction(property);
        }
    }


	/// <summary>
	/// Created on the first read of Extras or Takeoff and reused afterwards; Takeoff is the same
	/// set under another name.
	/// </summary>
	private DocumentSet<jobExtraVM>? _extras;
	public DocumentSet<jobExtraVM> Extras => _extras ??= jobEX.Extras(this);
	public DocumentSet<jobExtraVM> Takeoff => Extras;
	/// <summary>
	/// Billings follows the same lazy pattern through jobEX.Billings(this), which is passed the
	/// view model rather than the document.
	/// </summary>
	private DocumentSet<jobBillingVM>? _billings;
	public DocumentSet<jobBillingVM> Billings => _billings ??= jobEX.Billings(this);
    /// <summary>
    /// Built from the document and locator on the first read. Dispose disposes it only if the
    /// runtime object implements IDisposable.
    /// </summary>
    private ReadOnlyObservableCollection<drawing>? _drawings;
    public ReadOnlyObservableCollection<drawing> drawings => _drawings ??= jobEX.Drawings(doc, Locator);
    /// <summary>
    /// SOV children are transformed from ISOV to ISOVVM view models once; RefreshSOVs drops this
    /// cache so that the next read rebuilds it.
    /// </summary>
    private DocumentSet<ISOVVM>? _sovChildren;
    public DocumentSet<ISOVVM> SOVs => _sovChildren ??= sovEX.SOVChildren(doc, Locator).VMTransform<ISOV, ISOVVM>(Locator);
    /// <summary>
    /// Pin state is read and written through jobPinEX on each access rather than stored here; the
    /// setter raises IsPinned itself.
    /// </summary>
    public bool IsPinned
    {
        get => jobPinEX.IsPinned(doc, Locator);
        set
        {
            jobPinEX.SetPin(doc, value, Locator);
            RaisePropertyChanged();
        }
    }
    /// <summary>
    /// Lets other code in this assembly signal IsPinned when the pin changes without going through
    /// the setter.
    /// </summary>
    internal void RaiseIsPinnedChanged() => RaisePropertyChanged(nameof(IsPinned));
    /// <summary>
    /// BasePrice is recomputed through jobEX on every read.
    /// </summary>
    public decimal BasePrice => jobEX.BasePrice(doc, Locator);
    public JobHoursSummary ActiveHours { get => doc.ActiveHours; set => doc.ActiveHours = value; }
	public decimal AdjustedContractAmount => doc.AdjustedContractAmount;
	public string architect { get => doc.architect; set => doc.architect = value; }
	public string bidId { get => doc.bidId; set => doc.bidId = value; }
	public decimal BillableAmount => doc.BillableAmount;
	public string BillingFlags => doc.BillingFlags;
	public bool CertifiedPayrol { get => doc.CertifiedPayrol; set => doc.CertifiedPayrol = value; }
	public decimal ChangeOrderAmount { get => doc.ChangeOrderAmount; set => doc.ChangeOrderAmount = value; }
	public decimal ChangeOrderDifference => doc.ChangeOrderDifference;
	/// <summary>
	/// Declared new to hide the base member of the same name and return the document's collection
	/// instead.
	/// </summary>
	public new ObservableDocumentCollection<communication> communications => doc.communications;
	public contactRecord Contact { get => doc.Contact; set => doc.Contact = value; }
	public new ObservableDocumentCollection<contactLink> Contacts => doc.Contacts;
	public decimal ContractAmount { get => doc.ContractAmount; set => doc.ContractAmount = value; }
	public string ContractNo { get => doc.ContractNo; set => doc.ContractNo = value; }
	public string County { get => doc.County; set => doc.County = value; }
	public businessRecord customer { get => doc.customer; set => doc.customer = value; }
	public string CustomerSpecialNumber { get => doc.CustomerSpecialNumber; set => doc.CustomerSpecialNumber = value; }
	public DateTime? date { get => doc.date; set => doc.date = value; }
	public DateTime? DateBilledComlete { get => doc.DateBilledComlete; set => doc.DateBilledComlete = value; }
	public DateTime? DateComlete { get => doc.DateComlete; set => doc.DateComlete = value; }
	public string designDrawings { get => doc.designDrawings; set => doc.designDrawings = value; }
	public string detailer { get => doc.detailer; set => doc.detailer = value; }
	public UserLink Detailer { get => doc.Detailer; set => doc.Detailer = value; }
	public string detailerId { get => doc.detailerId; set => doc.detailerId = value; }
	public decimal Discount { get => doc.Discount; set => doc.Discount = value; }
	public override string DisplayDescription => doc.DisplayDescription;

	/// <summary>
	/// Subscription that keeps DisplayPrice notifications flowing; it is disposed in Dispose.
	/// </summary>
	private IDisposable? _displayprice;
	/// <summary>
	/// True until the DisplayPrice subscription is made. It is cleared before subscribing, so the
	/// setup runs at most once.
	/// </summary>
	private Boolean setupdisplay;
	private void SetupDisplayPrice()
	{
		if (setupdisplay)
		{
			setupdisplay = false;
			// AutoRefresh on Price re-emits when any extra's Price changes, not only when extras
			// are added or removed, so each such change raises DisplayPrice.
			_displayprice = Extras
			.Connect()
			.AutoRefresh(y => y.Price)
			.Subscribe((cs)=>
			{
				RaisePropertyChanged("DisplayPrice");
			});
			if (_displayprice == null) { throw new Exception("JobVM Display price cannot be setup"); }
		}
	}
	/// <summary>
	/// Total of the extras' prices, computed on every read; for example, extras priced 100 and 250
	/// give 350. The first read also starts the change subscription.
	/// </summary>
	public decimal DisplayPrice 
	{ 
		get 
		{ 
			SetupDisplayPrice();
			return Extras.Sum(e => e.Price); 
		} 
	}
	public string engineer { get => doc.engineer; set => doc.engineer = value; }
	public UserLink estimator { get => doc.estimator; set => doc.estimator = value; }
	public string ExtraNames { get => doc.ExtraNames; set => doc.ExtraNames = value; }
	public decimal FieldActualHours { get => doc.FieldActualHours; set => doc.FieldActualHours = value; }
	public decimal FieldHoursDifference { get => doc.FieldHoursDifference; set => doc.FieldHoursDifference = value; }
	public bool FlagForDetailing { get => doc.FlagForDetailing; set => doc.FlagForDetailing = value; }
	public bool FlagForFieldMeasure { get => doc.FlagForFieldMeasure; set => doc.FlagForFieldMeasure = value; }
	public bool FlagForRetention { get => doc.FlagForRetention; set => doc.FlagForRetention = value; }
	public bool FlagForRush { get => doc.FlagForRush; set => doc.FlagForRush = value; }
	public string Flags => doc.Flags;
	public Boolean IsFlagged { get => doc.IsFlagged; set => doc.IsFlagged = value; }
	public HistoryCollection<JobStatus?> JobStatusHistory => doc.JobStatusHistory;
	public string jobType { get => doc.jobType; set => doc.jobType = value; }
	public DateTime? LastBilled { get => doc.LastBilled; set => doc.LastBilled = value; }
	public string LatestBillingNote { get => doc.LatestBillingNote; set => doc.LatestBillingNote = value; }
	public string LatestStatusNote { get => doc.LatestStatusNote; set => doc.LatestStatusNote = value; }
	public string LicenseCity { get => doc.LicenseCity; set => doc.LicenseCity = value; }
	public UserLink manager { get => doc.manager; set => doc.manager = value; }
	public string name { get => doc.name; set => doc.name = value; }
	public Boolean NewStatus { get => doc.NewStatus; set => doc.NewStatus = value; }
	public string nickname { get => doc.nickname; set => doc.nickname = value; }
	public string number { get => doc.number; set => doc.number = value; }
	public bool Ocip { get => doc.Ocip; set => doc.Ocip = value; }
	public bool OnHold => doc.OnHold;
	public decimal PercentBilled => doc.PercentBilled;
	public HistoryCollection<decimal> PercentCompleteHistory => doc.PercentCompleteHistory;
	public string projectManager { get => doc.projectManager; set => doc.projectManager = value; }
	public DateTime? Received { get => doc.Received; set => doc.Received = value; }
	public decimal ShopActualHours { get => doc.ShopActualHours; set => doc.ShopActualHours = value; }
	public decimal ShopHoursDifference { get => doc.ShopHoursDifference; set => doc.ShopHoursDifference = value; }
	public prospect soldto { get => doc.soldto; set => doc.soldto = value; }
	public string soldtoId { get => doc.soldtoId; set => doc.soldtoId = value; }
	public decimal SOVAmount { get => doc.SOVAmount; set => doc.SOVAmount = value; }
	public decimal SOVDifference { get => doc.SOVDifference; set => doc.SOVDifference = value; }
	public decimal tax { get => doc.tax; set => doc.tax = value; }
	public decimal taxRate { get => doc.taxRate; set => doc.taxRate = value; }
	public DateTime? taxRateDate { get => doc.taxRateDate; set => doc.taxRateDate = value; }
	public HistoryCollection<decimal> TaxRateHistory => doc.TaxRateHistory;
	public string TeamChannelId { get => doc.TeamChannelId; set => doc.TeamChannelId = value; }
	public string TeamChannelName { get => doc.TeamChannelName; set => doc.TeamChannelName = value; }
	public string TeamId { get => doc.TeamId; set => doc.TeamId = value; }
	public Boolean tNm { get => doc.tNm; set => doc.tNm = value; }
	public decimal TotalAmountBilled { get => doc.TotalAmountBilled; set => doc.TotalAmountBilled = value; }
	public decimal UnbilledAmount => doc.UnbilledAmount;
	public decimal UnbilledPercent => doc.UnbilledPercent;
	public decimal UncompleteAmount => doc.UncompleteAmount;
	public Boolean Void { get => doc.Void; set => doc.Void = value; }
	public string WorkmensCompCode { get => doc.WorkmensCompCode; set => doc.WorkmensCompCode = value; }
	public address address { get => doc.address; set => doc.address = value; }
	public string jobId { get => doc.jobId; set => doc.jobId = value; }
	public TakeoffStatus? takeoffStatus { get => doc.takeoffStatus; set => doc.takeoffStatus = value; }
	public HistoryCollection<TakeoffStatus> takeoffStatusHistory => doc.takeoffStatusHistory;
	public string SortMark => doc.SortMark;
	public string[] SearchWords => doc.SearchWords;
	public string? SOVName => doc.SOVName;
	public string? bidItemId { get => doc.bidItemId; set => doc.bidItemId = value; }
	public string? sovId { get => doc.sovId; set => doc.sovId = value; }
	public JobStatus? Status { get => doc.Status; set => doc.Status = value; }
    public SOVStatus SOVStatus { get => doc.SOVStatus; set => doc.SOVStatus = value; }
    public Boolean StatusChangable { get => doc.StatusChangable; set => doc.StatusChangable = value; }
    public HistoryCollection<SOVStatus> StatusHistory { get => doc.StatusHistory; set => doc.StatusHistory = value; }
    public decimal PercentComplete { get => doc.PercentComplete; set => doc.PercentComplete = value; }
    public Boolean resale { get => doc.resale; set => doc.resale = value; }
	public BidRates Rates { get => doc.Rates; set => doc.Rates = value; }
	public ObservableDocumentCollection<Glue> Glue { get => doc.Glue; set => doc.Glue = value; }
	public string GlueText => this.GetGlueText();


	/// <summary>
	/// Explicit ISOV implementation: callers that use the job as an ISOV get SOVStatus, while the
	/// public Status property carries the JobStatus.
	/// </summary>
	SOVStatus ISOV.Status { get=> SOVStatus; set=> SOVStatus = value; }
    /// <summary>
    /// Base cleanup runs first, then each lazily built collection and the DisplayPrice subscription
    /// are disposed. The null-conditional calls skip anything that was never created.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
		_extras?.Dispose();
		_billings?.Dispose();
		_sovChildren?.Dispose();
        (_drawings as IDisposable)?.Dispose();
		_displayprice?.Dispose();
    }

    /// <summary>
    /// These methods forward straight to the document with the given locator or note.
    /// </summary>
    public void PercentCompleteChanged(ILocator loc) => doc.PercentCompleteChanged(loc);
    public void RefreshLatestBillingNote(string note) => doc.RefreshLatestBillingNote(note);
    public void RefreshLatestStatusNote(string note) => doc.RefreshLatestStatusNote(note);
    /// <summary>
    /// Disposes the cached SOV set and nulls it so the next SOVs read rebuilds it. Raising SOVs
    /// tells bindings to read the property again.
    /// </summary>
    public void RefreshSOVs()
	{
		_sovChildren?.Dispose();
		_sovChildren = null;
		RaisePropertyChanged(nameof(SOVs));
	}
	/// <summary>
	/// Recalculates the document's totals on the document itself; this method raises no property
	/// notification of its own.
	/// </summary>
	public void RefreshTotals() => doc.RefreshTotals();
    public void SetContact(contactRecord link) => doc.SetContact(link);
    public void SetCustomer(businessLink link) => doc.SetCustomer(link);
    public void SetInitialPercentComplete(ILocator loc) => doc.SetInitialPercentComplete(loc);
    public void SetInitialStatus(ILocator loc) => doc.SetInitialStatus(loc);
    public void SetInitialTaxRate(ILocator loc) => doc.SetInitialTaxRate(loc);
    public void RecalculationComplete(ILocator loc) => doc.RecalculationComplete(loc);
}
