/*
 * View-model wrappers that expose bid documents to bindings: bidVM wraps a whole bid,
 * bidItemLinkVM wraps a link entry and bidPartVM wraps a part. Nearly every property reads and
 * writes straight through to the wrapped doc, so the view-models keep almost no copy of document
 * values. bidVM adds its own behaviour on top: it raises extra change notifications when price
 * changes, builds its child view-models lazily, keeps pin state through bidPinEX, and looks up
 * contact details through bidEX. Each class has one constructor that takes an existing document
 * and one marked for dependency-injection creation.
 */
using Microsoft.Extensions.DependencyInjection;

using Cards.Services;

using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
	public class bidVM : CalculationVM<bid>, IBidVM
	{
		/// <summary>
		/// Supplies the user link set exposed as UserLinks; it is the only state bidVM keeps
		/// besides the cached children.
		/// </summary>
		private readonly IUserLinkService _users;

		/// <summary>
		/// Wraps an existing bid together with the locator that the extension helpers below need.
		/// </summary>
		public bidVM(
			bid b,
			ILocator loc,
			IUserLinkService users)
			: base(b, loc)
		{
			_users = users;
		}

		/// <summary>
		/// ActivatorUtilities picks this constructor when it creates a bidVM through the container,
		/// so that path needs no bid argument.
		/// </summary>
		[ActivatorUtilitiesConstructor]
		public bidVM(ILocator loc, IUserLinkService users) : base(loc)
		{
			_users = users;
		}

		/// <summary>
		/// Returns the service's Links set on each read rather than a copy held by this view-model.
		/// </summary>
		public DocumentSet<UserLink> UserLinks => _users.Links;

		/// <summary>
		/// Both the getter and the setter go to doc.Calculation, so assigning here replaces the
		/// calculation on the bid itself.
		/// </summary>
		public override BidCalculation Calculation
		{
			get => doc.Calculation; set => doc.Calculation = value;
		}
		/// <summary>
		/// DisplayPrice and grandtotal are read-only values taken from doc and never raise on their
		/// own, so a change to price raises them too; without this, bindings would keep showing
		/// stale totals. The base action is still returned so the base handling also runs.
		/// </summary>
		protected override Action<ILocator>? PropertyChangedAction(string property)
		{
			if (property == nameof(price))
			{
				RaisePropertyChanged(nameof(DisplayPrice));
				RaisePropertyChanged(nameof(grandtotal));
			}
			return base.PropertyChangedAction(property);
		}

		#region IBidRates
		public address? address
		{
			get => doc.address; set => doc.address = value;
		}
		public decimal fieldRate
		{
			get => doc.fieldRate; set => doc.fieldRate = value;
		}
		public decimal fieldOTRate
		{
			get => doc.fieldOTRate; set => doc.fieldOTRate = value;
		}
		public decimal fieldDTRate
		{
			get => doc.fieldDTRate; set => doc.fieldDTRate = value;
		}
		public decimal fieldNightRate
		{
			get => doc.fieldNightRate; set => doc.fieldNightRate = value;
		}
		public decimal shopRate
		{
			get => doc.shopRate; set => doc.shopRate = value;
		}
		public decimal shopOTRate
		{
			get => doc.shopOTRate; set => doc.shopOTRate = value;
		}
		public decimal shopDTRate
		{
			get => doc.shopDTRate; set => doc.shopDTRate = value;
		}
		public decimal taxRate
		{
			get => doc.taxRate; set => doc.taxRate = value;
		}
		public decimal profitPercent
		{
			get => doc.profitPercent; set => doc.profitPercent = value;
		}
		public decimal detailingPercent
		{
			get => doc.detailingPercent; set => doc.detailingPercent = value;
		}
		public decimal bondPercent
		{
			get => doc.bondPercent; set => doc.bondPercent = value;
		}
		public decimal detailingRate
		{
			get => doc.detailingRate; set => doc.detailingRate = value;
		}
		public decimal galvRate
		{
			get => doc.galvRate; set => doc.galvRate = value;
		}
		public bool useDifferentRates
		{
			get => doc.useDifferentRates; set => doc.useDifferentRates = value;
		}
		/// <summary>
		/// Read-only and computed by the doc; it refreshes in bindings only because
		/// PropertyChangedAction raises it when price changes.
		/// </summary>
		public decimal DisplayPrice => doc.DisplayPrice;
		public bool RoundPrice
		{
			get => doc.RoundPrice; set => doc.RoundPrice = value;
		}
		public bool TaxInstallProfit
		{
			get => doc.TaxInstallProfit; set => doc.TaxInstallProfit = value;
		}
		public bool ProfitOnTax
		{
			get => doc.ProfitOnTax; set => doc.ProfitOnTax = value;
		}
		public string bidId => doc.bidId;
		public string priceId => doc.priceId;
		#endregion

		/// <summary>
		/// Null until children is first read.
		/// </summary>
		private DocumentSet<IBidItemVM> _children = null;
		/// <summary>
		/// The ??= builds the child view-models on the first read and hands back that same set on
		/// every later read.
		/// </summary>
		public DocumentSet<IBidItemVM> children =>
			_children ??= bidPartEX.VMChildren(this, Locator);

		/// <summary>
		/// Pin state is not one of the doc's own properties; it is read and written through
		/// bidPinEX using the locator.
		/// </summary>
		public bool IsPinned
		{
			// The getter casts doc to IBid for the pin lookup.
			get => bidPinEX.IsPinned((IBid)doc, Locator);
			set
			{
				// SetPin runs before the notification, so any handler that reads IsPinned already
				// sees the new state.
				bidPinEX.SetPin(doc, value, Locator);
				RaisePropertyChanged(nameof(IsPinned));
			}
		}
		/// <summary>
		/// Contact can return null, and ?. then makes the result null instead of throwing.
		/// </summary>
		public string? ContactEmail =>
			bidEX.Contact(doc, Locator)?.GetEmail();
		/// <summary>
		/// Repeats the Contact lookup on every read, separately from ContactEmail.
		/// </summary>
		public string? ContactPhone =>
			bidEX.Contact(doc, Locator)?.GetPhone();

		/// <summary>
		/// Lets code in the same assembly refresh bindings after the pin changes by another route,
		/// without writing the pin again.
		/// </summary>
		internal void RaiseIsPinnedChanged() =>
			RaisePropertyChanged(nameof(IsPinned));
		/// <summary>
		/// Goes through the IsPinned setter, so SetPin and the notification both run.
		/// </summary>
		internal void SetIsPinned(bool pinned) => IsPinned = pinned;

		public void RefreshLatestStatusNote(string note) => doc.RefreshLatestStatusNote(note);

		public void SetContact(contactRecord link) => doc.SetContact(link);
		public void SetCustomer(businessLink link) => doc.SetCustomer(link);
		public void SetInitialStatus(ILocator loc) => doc.SetInitialStatus(loc);

		#region IBidDates
		public decimal childFieldHours
		{
			get => doc.childFieldHours; set => doc.childFieldHours = value;
		}
		public decimal childShopHours
		{
			get => doc.childShopHours; set => doc.childShopHours = value;
		}
		#endregion
		/// <summary>
		/// Raised together with DisplayPrice whenever price changes.
		/// </summary>
		public decimal grandtotal => doc.grandtotal;
		public bool NeedsAttention { get => doc.NeedsAttention; set => doc.NeedsAttention = value; }
		#region ISearchWords
		public string[] SearchWords => doc.SearchWords;
		#endregion

		#region IResale
		public bool resale { get => doc.resale; set => doc.resale = value; }
		#endregion

		#region IGlueable / IGlueTarget
		public ObservableDocumentCollection<Glue> Glue { get => doc.Glue; set => doc.Glue = value; }
		#endregion

		#region IBid
		public string number { get => doc.number; set => doc.number = value; }
		public string mainBidNumber { get => doc.mainBidNumber; set => doc.mainBidNumber = value; }
		public string mainBidId { get => doc.mainBidId; set => doc.mainBidId = value; }
		public bool OnHold => doc.OnHold;
		public BidStatus Status { get => doc.Status; set => doc.Status = value; }
		public string name { get => doc.name; set => doc.name = value; }
		public decimal AcceptedPrice { get => doc.AcceptedPrice; set => doc.AcceptedPrice = value; }
		public string addendum { get => doc.addendum; set => doc.addendum = value; }
		public string altnumber { get => doc.altnumber; set => doc.altnumber = value; }
		public string altParentId => doc.altParentId;
		public string architect { get => doc.architect; set => doc.architect = value; }
		public bool budget { get => doc.budget; set => doc.budget = value; }
		/// <summary>
		/// Evaluated again on every read by scanning the active prices; it is true when at least
		/// one is marked IsBase and false when there are none.
		/// </summary>
		public bool HasBase => bidEX.ActivePrices(this, Locator).Any(p => p.IsBase);
		public ObservableDocumentCollection<communication> communications { get => doc.communications; set => doc.communications = value; }
		public bool Complete { get => doc.Complete; set => doc.Complete = value; }
		public double Confidence { get => doc.Confidence; set => doc.Confidence = value; }
		public contactRecord Contact { get => doc.Contact; set => doc.Contact = value; }
		public ObservableDocumentCollection<contact> Contacts { get => doc.Contacts; set => doc.Contacts = value; }
		public businessRecord customer { get => doc.customer; set => doc.customer = value; }
		public DateTime date { get => doc.date; set => doc.date = value; }
		public (DateTime, BidStatus) DateStatus => doc.DateStatus;
		public string designDrawings { get => doc.designDrawings; set => doc.designDrawings = value; }
		public string engineer { get => doc.engineer; set => doc.engineer = value; }
		public UserLink estimator { get => doc.estimator; set => doc.estimator = value; }
		public string extraforjobId { get => doc.extraforjobId; set => doc.extraforjobId = value; }
		public int Feeling { get => doc.Feeling; set => doc.Feeling = value; }
		public decimal FobPrice { get => doc.FobPrice; set => doc.FobPrice = value; }
		public string FullDisplayDescription => doc.FullDisplayDescription;
		public bool IsMainBid { get => doc.IsMainBid; set => doc.IsMainBid = value; }
		public bool IsRevision { get => doc.IsRevision; set => doc.IsRevision = value; }
		public string jobFullNumber => doc.jobFullNumber;
		public string jobId { get => doc.jobId; set => doc.jobId = value; }
		public ObservableDocumentCollection<BidJobGlue> jobLinks
		{
			get => doc.jobLinks;
			set => doc.jobLinks = value;
		}
		public string jobLinksCaption => doc.jobLinksCaption;
		public string jobNumber { get => doc.jobNumber; set => doc.jobNumber = value; }
		public string jobPriceId { get => doc.jobPriceId; set => doc.jobPriceId = value; }
		public string jobPriceNumber { get => doc.jobPriceNumber; set => doc.jobPriceNumber = value; }
		/// <summary>
		/// Raises six job-related names in one call, so bindings to the links, the caption and the
		/// job ids and numbers refresh together; it is meant to be called after the job links
		/// change.
		/// </summary>
		public void NotifyJobLinksChanged()
		{
			RaisePropertyChanged(nameof(jobLinks));
			RaisePropertyChanged(nameof(jobLinksCaption));
			RaisePropertyChanged(nameof(jobNumber));
			RaisePropertyChanged(nameof(jobId));
			RaisePropertyChanged(nameof(jobPriceId));
			RaisePropertyChanged(nameof(jobPriceNumber));
		}
		public string jobType { get => doc.jobType; set => doc.jobType = value; }
		public DateTime JobWalkDate { get => doc.JobWalkDate; set => doc.JobWalkDate = value; }
		public string LatestStatusNote { get => doc.LatestStatusNote; set => doc.LatestStatusNote = value; }
		/// <summary>
		/// Null when no manual price is set.
		/// </summary>
		public decimal? manualPrice { get => doc.manualPrice; set => doc.manualPrice = value; }
		public string nickname { get => doc.nickname; set => doc.nickname = value; }
		public string originalBidId { get => doc.originalBidId; set => doc.originalBidId = value; }
		public string parentBidId { get => doc.parentBidId; set => doc.parentBidId = value; }
		public string parentBidNumber { get => doc.parentBidNumber; set => doc.parentBidNumber = value; }
		/// <summary>
		/// Setting price triggers the extra DisplayPrice and grandtotal notifications in
		/// PropertyChangedAction.
		/// </summary>
		public decimal price { get => doc.price; set => doc.price = value; }
		public decimal profit { get => doc.profit; set => doc.profit = value; }
		public DateTime Received { get => doc.Received; set => doc.Received = value; }
		public string Revision { get => doc.Revision; set => doc.Revision = value; }
		public string scopeName { get => doc.scopeName; set => doc.scopeName = value; }
		public prospect soldto { get => doc.soldto; set => doc.soldto = value; }
		public string soldtoId { get => doc.soldtoId; set => doc.soldtoId = value; }
		public string specifications { get => doc.specifications; set => doc.specifications = value; }
		public HistoryCollection<BidStatus> StatusHistory { get => doc.StatusHistory; set => doc.StatusHistory = value; }
		public string StatusNote { get => doc.StatusNote; set => doc.StatusNote = value; }
		public HistoryCollection<string> StatusNoteHistory { get => doc.StatusNoteHistory; set => doc.StatusNoteHistory = value; }
		public decimal tax { get => doc.tax; set => doc.tax = value; }
		public bool tNm { get => doc.tNm; set => doc.tNm = value; }
		public bool Void { get => doc.Void; set => doc.Void = value; }
		#endregion
	}
	/// <summary>
	/// Wraps a <see cref="bidItemLink"/> as an <see cref="IBidItemLinkVM"/>.
	/// It has no children of its own.
	/// </summary>
	public class bidItemLinkVM
		: baseLinkVM<bidItemLink>,
		IBidItemLinkVM
	{
		/// <summary>
		/// Wraps an existing link document.
		/// </summary>
		public bidItemLinkVM(
			bidItemLink doc,
			ILocator loc)
			: base(
				doc, loc
			)
		{ }

		/// <summary>
		/// The constructor ActivatorUtilities chooses when it creates the link view-model without a
		/// document.
		/// </summary>
		[ActivatorUtilitiesConstructor]
		public bidItemLinkVM(ILocator loc) : base(loc) { }

		/// <summary>
		/// Each read calls DocumentSet&lt;IBidItemVM&gt;.Empty(), so code that walks children of
		/// any IBidItemVM stops at a link.
		/// </summary>
		public DocumentSet<IBidItemVM> children =>
			DocumentSet<IBidItemVM>.Empty();

		#region IBidItemLink (denormalized passthroughs to the wrapped doc)
		/// <summary>
		/// bidId and priceId are read-only here, so they cannot be changed through the link
		/// view-model.
		/// </summary>
		public string bidId => doc.bidId;
		public string priceId => doc.priceId;
		#endregion
		#region IBidItem
		/// <summary>
		/// The hour totals are read and written on the wrapped link document, not worked out here.
		/// </summary>
		public decimal childFieldHours
		{
			get => doc.childFieldHours; set => doc.childFieldHours = value;
		}
		public decimal childShopHours
		{
			get => doc.childShopHours; set => doc.childShopHours = value;
		}
		public bool NeedsAttention
		{
			get => doc.NeedsAttention;
			set => doc.NeedsAttention = value;
		}
		#endregion
		/// <summary>
		/// DisplayPrice mirrors the wrapped document's grandtotal.
		/// </summary>
		public decimal DisplayPrice => doc.grandtotal;
	}
	/// <summary>
	/// Wraps a <see cref="bidPart"/> as an <see cref="IBidPartVM"/>.
	/// Children are materialized lazily.
	/// </summary>
	public class bidPartVM
		: basePartVM<bidPart>, IBidPartVM
	{
		/// <summary>
		/// Wraps an existing part document.
		/// </summary>
		public bidPartVM(
			bidPart _doc,
			ILocator locator)
			: base(
				_doc, locator
			)
		{ }

		/// <summary>
		/// Chosen by ActivatorUtilities when the part view-model is created through the container.
		/// </summary>
		[ActivatorUtilitiesConstructor]
		public bidPartVM(ILocator loc) : base(loc) { }

		/// <summary>
		/// Null until children is first read.
		/// </summary>
		private DocumentSet<IBidItemVM> _children = null;
		/// <summary>
		/// Unlike bidVM, this calls the one-argument VMChildren overload with this cast to
		/// IBidItemVM and passes no locator; the result is cached after the first read.
		/// </summary>
		public DocumentSet<IBidItemVM> children =>
			_children ??= bidPartEX.VMChildren((IBidItemVM)this);

		#region IBidPart (denormalized passthroughs to the wrapped doc)
		/// <summary>
		/// Read-only passthroughs, so the part's bid and price ids cannot be reassigned through the
		/// view-model.
		/// </summary>
		public string bidId => doc.bidId;
		public string priceId => doc.priceId;
		#endregion
		#region IBidItem
		public decimal childFieldHours
		{
			get => doc.childFieldHours; set => doc.childFieldHours = value;
		}
		public decimal childShopHours
		{
			get => doc.childShopHours; set => doc.childShopHours = value;
		}
		/// <summary>
		/// Reads and writes the wrapped part's own NeedsAttention flag.
		/// </summary>
		public bool NeedsAttention
		{
			get => doc.NeedsAttention;
			set => doc.NeedsAttention = value;
		}
		#endregion
	}
}
