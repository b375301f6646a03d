/*
 * A bid document that keeps its estimating, pricing, customer, status and job-link fields behind
 * Set-based properties. Values derived from other fields (DisplayPrice, grandtotal, DateStatus,
 * jobLinksCaption, SearchWords) are computed on read. Their change notifications are raised by
 * hand from the setters or helpers of the fields they depend on. A calculation update flows into
 * price through CalculationChanged, and changing number recomputes sortNumber from the digits of
 * the number. Owned collections are built in the constructor with this bid and their property
 * name, and some getters rebuild them if they are null.
 */
using System.Text;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("Bids", true)]
[SyncGroup("Bids", "bidId", true)]
[CardsAuth("Bids")]
public partial class bid : BCalcDocument, IBid {

	private ObservableDocumentCollection<communication> _communications;
	private ObservableDocumentCollection<contact> _contacts;
	private ObservableDocumentCollection<BidJobGlue> _jobLinks;
	private HistoryCollection<BidStatus> _statusHistory;
	/// <summary>
	/// Both history collections are created in the constructor and replaced only through
	/// SetCollection.
	/// </summary>
	private HistoryCollection<string> _statusNotesHistory;	private string? _name;
	private string? _number;
	private string? _altnumber;
	private decimal _price;
	private bool _roundPrice;
	private decimal? _manualPrice;
	private decimal _profit;
	private string? _engineer;
	private string? _designDrawings;
	private string? _addendum;
	private string? _specs;
	private decimal _profitpercent;
	private decimal _shopRate;
	private prospect? _soldto;
	private string? _soldtoId;
	private decimal _tax;
	private decimal _taxRate;
	private bool _tNm;
	private bool _resale;
	private address? _address;
	private string? _architect;
	private string? _bidBy;
	private DateTime _date;
	private DateTime _received;
	private decimal _fieldRate;
	private string? _jobType;
	private businessRecord? _businessRecord;
	private contactRecord? _contactRecord;
	private bool _complete;
	private bool _void;
	private BidStatus _status;
	private string? _jobId;
	private DateTime _jobWalkDate;
	private bool _budget;
	private string? _extraforjobId;
	private string? _nickname;
	private decimal _fobPrice;
	private string? _revision;
	private string? _originalBidId;
	private bool _isRevision;
	private decimal _detailingpercent;
	private decimal _bondPercent;
	private decimal _fieldOTRate;
	private decimal _fieldDTRate;
	private decimal _fieldNightRate;
	private decimal _shopOTRate;
	private decimal _shopDTRate;
	private string? _bidById;
	private bool _taxInstallProfit;
	private string? _statusNote;
	private decimal _galvRate;
	private DocumentSet<IBidItem>? _children;
	private DocumentSet<bidPrice>? _prices;
	private string? _jobNumber;
	private string? _jobPriceId;
	private string? _jobPriceNumber;
	private string? _scopeName;
	private decimal _childFieldHours;
	private decimal _childShopHours;
	private bool? _isPinned;
	private bool _profitTax;
	private decimal _detailingRate;
	private string? _mainBidId;
	private bool _ismainBid;
	private string? _parentBidId;
	private string? _parentBidNumber;
	private string? _masterBidNumber;
	private string? _latestNote;
	private int _feeling;
	private UserLink? _estimator;
	private double _confidence;
	private bool _needsAttention;

	/// <summary>
	/// Rounding and tax on install profit default to on. Every owned collection and the address are
	/// created here with this bid and the property name they belong to, so a new bid has no null
	/// collections.
	/// </summary>
	public bid() {
		_roundPrice = true;
		_taxInstallProfit = true;

		_address = new(this, nameof(address));
		_businessRecord = new businessLink();

		_glue = new(this, nameof(Glue));
		_jobLinks = new(this, nameof(jobLinks));

		_communications = new(this, nameof(communications));
		_contacts = new(this, nameof(Contacts));

		_statusHistory = new(this, nameof(StatusHistory));
		_statusNotesHistory = new(this, nameof(StatusNoteHistory));
	}

	public int Feeling {
		get => _feeling;
		set => Set(ref _feeling, value);
	}

	public string? mainBidId {
		get => _mainBidId;
		set => Set(ref _mainBidId, value);
	}

	public string? mainBidNumber {
		get => _masterBidNumber;
		set => Set(ref _masterBidNumber, value);
	}

	public bool IsMainBid {
		get => _ismainBid;
		set => Set(ref _ismainBid, value);
	}

	/// <summary>
	/// Rates are not serialized with the bid; reads and writes go through the GetLinkedRates and
	/// UpdateRates extensions.
	/// </summary>
	[JsonIgnore]
	public override BidRates Rates {
		get => this.GetLinkedRates();
		set => this.UpdateRates(value);
	}

	public bool NeedsAttention {
		get => _needsAttention;
		set => Set(ref _needsAttention, value);
	}

	public decimal childFieldHours {
		get => _childFieldHours;
		set => Set(ref _childFieldHours, value);
	}

	public decimal childShopHours {
		get => _childShopHours;
		set => Set(ref _childShopHours, value);
	}

	/// <summary>
	/// The bid is its own bid, so bidId is the document Id and priceId is always null.
	/// </summary>
	public string bidId => Id!;
	public string priceId => null!;

	/// <summary>
	/// These two setters assign the fields directly rather than through Set.
	/// </summary>
	public string? parentBidId { get => _parentBidId; set => _parentBidId = value; }
	public string? parentBidNumber { get => _parentBidNumber; set => _parentBidNumber = value; }

	public string? originalBidId {
		get => _originalBidId; set => Set(ref _originalBidId, value);
	}

	/// <summary>
	/// Built fresh on each read from numbers, names, the customer and contact names, the
	/// single-line address and each linked job's job and price numbers. Null entries are allowed in
	/// the list and are passed on to GetSearchWords with the rest.
	/// </summary>
	public string[] SearchWords {
		get {
			var list = new List<string?>() {
				number,
				name,
				nickname,
				customer?.Name,
				Contact?.Name,
				address?.SingleLine,
				scopeName,
				altnumber,
				jobNumber };
			// Each job link adds two entries, so a bid with three links adds six words to the base
			// nine.
			if(_jobLinks != null)foreach(var link in _jobLinks) {
					list.Add(link?.jobNumber);
					list.Add(link?.jobPriceNumber);
				}
			return this.GetSearchWords(list.ToArray()!);
		}
	}

	public bool IsRevision {
		get => _isRevision;
		set => Set(ref _isRevision, value);
	}
	public double Confidence {
		get => _confidence;
		set => Set(ref _confidence, value);
	}

	public ObservableDocumentCollection<Glue> Glue {
		get => _glue;
		set => Set(ref _glue, value);
	}

	/// <summary>
	/// A bid always reports itself active, and any value assigned is ignored.
	/// </summary>
	[JsonIgnore]
	public override bool IsActive {
		get => true;
		set { }
	}

	/// <summary>
	/// A SearchWords value read from stored data is dropped as additional data, because the
	/// property is rebuilt from live fields on every read.
	/// </summary>
	protected override void InternalOnDeserialized() {
		base.InternalOnDeserialized();
		this.RemoveAdditionalData("SearchWords");
	}

	public bool TaxInstallProfit {
		get => _taxInstallProfit;
		set => Set(ref _taxInstallProfit, value);
	}

	public virtual bool ProfitOnTax {
		get => _profitTax;
		set => Set(ref _profitTax, value);
	}

	/// <summary>
	/// The getter creates an address if none is held, and the setter substitutes a fresh one for
	/// null, so readers never get a null address.
	/// </summary>
	public address address {
		get => _address ??= new(this, nameof(address));
		set => Set(ref _address, value ?? new(this, nameof(address)));
	}

	/// <summary>
	/// After mapping, notifications for customer and Contact are raised, because SetCustomer and
	/// SetContact assign those fields without going through Set.
	/// </summary>
	public override void EndMapping() {
		base.EndMapping();
		RaisePropertyChanged(nameof(customer));
		RaisePropertyChanged(nameof(Contact));
	}

	public string? LatestStatusNote {
		get => _latestNote;
		set {
			// The value of IsEditable is discarded, so the read is kept only for whatever its
			// getter does after a note change.
			if(Set(ref _latestNote, value))
				_ = IsEditable;
		}
	}

	/// <summary>
	/// Writes the same field as LatestStatusNote and raises a notification under that name, but
	/// skips the IsEditable read. The false argument is passed straight to Set.
	/// </summary>
	public void RefreshLatestStatusNote(string? note) => Set(ref _latestNote, note, false, nameof(LatestStatusNote));

	[JsonIgnore]
	public (DateTime date, BidStatus status) DateStatus => (date, Status);
	/// <summary>
	/// Both Status and date raise DateStatus when they change, because that tuple is read from the
	/// two of them.
	/// </summary>
	public BidStatus Status {
		get => _status;
		set => Set(ref _status, value).IsTrue(() => RaisePropertyChanged(nameof(DateStatus)));
	}

	[JsonIgnore]
	public override string DisplayDescription => "Bid - " + number;
	[JsonIgnore]
	public override string FullDisplayDescription => DisplayDescription + " (Base and Included in Base only)";

	/// <summary>
	/// Seeds the history with the current status only when it is empty, so repeated calls add at
	/// most one entry.
	/// </summary>
	public void SetInitialStatus(ILocator loc) {
		if(_statusHistory.Count == 0)
			_statusHistory.AddNew(_status, loc);
	}

	public HistoryCollection<BidStatus> StatusHistory {
		get => _statusHistory;
		set => SetCollection(ref _statusHistory, value);
	}

	public HistoryCollection<string> StatusNoteHistory {
		get => _statusNotesHistory;
		set => SetCollection(ref _statusNotesHistory, value);
	}

	public string? architect {
		get => _architect;
		set {

			Set(ref _architect, value);
		}
	}
	public string? engineer {
		get => _engineer;
		set => Set(ref _engineer, value);
	}
	public string? designDrawings {
		get => _designDrawings;
		set => Set(ref _designDrawings, value);
	}
	public string? addendum {
		get => _addendum;
		set => Set(ref _addendum, value);
	}
	public string? specifications {
		get => _specs;
		set => Set(ref _specs, value);
	}

	public businessRecord? customer {
		get => _businessRecord;
		set => Set(ref _businessRecord, value);
	}

	/// <summary>
	/// These assign the field directly and raise the notification by hand rather than through Set.
	/// </summary>
	public void SetCustomer(businessLink link) {
		_businessRecord = link;
		RaisePropertyChanged(nameof(customer));
	}

	public void SetContact(contactRecord link) {
		_contactRecord = link;
		RaisePropertyChanged(nameof(Contact));
	}
	/// <summary>
	/// When no estimator is held, one is built from the additional data keys bidById and bidBy and
	/// stored with Set. Later reads return that stored link.
	/// </summary>
	public UserLink? estimator {
		get {
			if(_estimator == null)
				Set(ref _estimator, new() {
					Id = AdditionalStringData("bidById"),
					DisplayName = AdditionalStringData("bidBy")
				});
			return _estimator;
		}
		set => Set(ref _estimator, value);
	}

	public bool budget {
		get => _budget;
		set => Set(ref _budget, value);
	}

	public ObservableDocumentCollection<communication> communications {
		get => _communications;
		set => SetCollection(ref _communications, value);
	}

	public contactRecord? Contact {
		get => _contactRecord;
		set => Set(ref _contactRecord, value);
	}

	public ObservableDocumentCollection<contact> Contacts {
		get => _contacts;
		set => SetCollection(ref _contacts, value);
	}

	public DateTime date {
		get => _date;
		set => Set(ref _date, value).IsTrue(() => RaisePropertyChanged(nameof(DateStatus)));

	}

	public DateTime JobWalkDate {
		get => _jobWalkDate;
		set => Set(ref _jobWalkDate, value);
	}

	public bool Complete {
		get => _complete;
		set => Set(ref _complete, value);
	}

	public bool Void {
		get => _void;
		set => Set(ref _void, value);
	}

	public decimal fieldRate {
		get => _fieldRate;
		set => Set(ref _fieldRate, value);
	}

	public string? extraforjobId {
		get => _extraforjobId;
		set => Set(ref _extraforjobId, value);
	}

	public string? jobType {
		get => _jobType;
		set => Set(ref _jobType, value);
	}

	[JsonIgnore]
	public bool OnHold => Status == BidStatus.HOLD;

	public string? name {
		get => _name;
		set => Set(ref _name, value);

	}

	public string? scopeName {
		get => _scopeName;
		set => Set(ref _scopeName, value);
	}

	public string? StatusNote {
		get => _statusNote;
		set => Set(ref _statusNote, value);
	}

	public string? nickname {
		get => _nickname;
		set => Set(ref _nickname, value);
	}

	public decimal AcceptedPrice { get; set; }

	/// <summary>
	/// Each change recomputes sortNumber with Number. For example, "B-12A3" gives 123.
	/// </summary>
	public string? number {
		get => _number;
		set => Set(ref _number, value, (arg1, arg2) => sortNumber=Number());
	}

	public string? altnumber {
		get => _altnumber;
		set => Set(ref _altnumber, value);
	}

	[JsonIgnore]
	public decimal grandtotal => price;

	/// <summary>
	/// A change runs PriceChanged, which raises DisplayPrice and grandtotal, since both are read
	/// from price.
	/// </summary>
	public decimal price {
		get => _price;
		set=> Set(ref _price, value, PriceChanged);
	}

	/// <summary>
	/// Only a BidCalculation updates the bid. Its Total is assigned through the price setter so
	/// that PriceChanged and the dependent notifications run.
	/// </summary>
	protected override void CalculationChanged(string prop, object calc) {
		base.CalculationChanged(prop, calc);
		if(calc is BidCalculation bidCalc)
			price = bidCalc.Total;
	}

	private void PriceChanged(string arg1,object arg2) {
		RaisePropertiesChanged(nameof(DisplayPrice), nameof(grandtotal));
	}

	/// <summary>
	/// A change raises DisplayPrice, although DisplayPrice is computed only from _price and
	/// _roundPrice.
	/// </summary>
	public decimal? manualPrice {
		get => _manualPrice;
		set => Set(ref _manualPrice, value).IsTrue(() => RaisePropertyChanged(nameof(DisplayPrice)));
	}

	/// <summary>
	/// When rounding is on, the displayed value is _price passed through RoundTo. Otherwise it is
	/// the raw price.
	/// </summary>
	[JsonIgnore]
	public decimal DisplayPrice => _roundPrice ? _price.RoundTo() : _price;

	public bool RoundPrice {
		get => _roundPrice;
		set => Set(ref _roundPrice, value, RoundPriceChanged);
	}

	private void RoundPriceChanged(string arg1,object arg2) {
		RaisePropertyChanged(nameof(DisplayPrice));
	}

	public decimal profit {
		get => _profit;
		set => Set(ref _profit, value);
	}

	public decimal profitPercent {
		get => _profitpercent;
		set => Set(ref _profitpercent, value);
	}

	public decimal galvRate {
		get => _galvRate;
		set => Set(ref _galvRate, value);
	}

	public decimal detailingPercent {
		get => _detailingpercent;
		set => Set(ref _detailingpercent, value);
	}

	public decimal bondPercent {
		get => _bondPercent;
		set => Set(ref _bondPercent, value);
	}

	public virtual decimal detailingRate {
		get => _detailingRate;
		set => Set(ref _detailingRate, value);
	}

	public decimal shopRate {
		get => _shopRate;
		set => Set(ref _shopRate, value);
	}
	[JsonIgnore]
	public prospect? soldto {
		get => _soldto;
		set => Set(ref _soldto, value);
	}

	public string? soldtoId {
		get => _soldtoId;
		set => Set(ref _soldtoId, value);
	}

	public decimal tax {
		get => _tax;
		set => Set(ref _tax, value);
	}

	public decimal taxRate {
		get => _taxRate;
		set => Set(ref _taxRate, value);
	}

	public bool tNm {
		get => _tNm;
		set => Set(ref _tNm, value);
	}

	public bool resale {
		get => _resale;
		set => Set(ref _resale, value);
	}

	public string? Revision {
		get => _revision;
		set => Set(ref _revision, value);
	}

	public DateTime Received {
		get => _received;
		set => Set(ref _received, value);
	}

	public string? jobId {
		get => _jobId;
		set => Set(ref _jobId, value);
	}
	public string? jobNumber {
		get => _jobNumber;
		set => Set(ref _jobNumber, value);
	}

	public string? jobPriceId {
		get => _jobPriceId;
		set => Set(ref _jobPriceId, value);
	}
	public string? jobPriceNumber {
		get => _jobPriceNumber;
		set => Set(ref _jobPriceNumber, value);
	}

	/// <summary>
	/// The getter recreates the collection if it is null, which lets SearchWords and other readers
	/// rely on a non-null set.
	/// </summary>
	public ObservableDocumentCollection<BidJobGlue> jobLinks {
		get => _jobLinks ??= new(this, nameof(jobLinks));
		set => Set(ref _jobLinks, value);
	}

	[JsonIgnore]
	public string? jobLinksCaption => BidJobLink.Caption(this);

	/// <summary>
	/// Raises every job-related property together, plus SearchWords, because SearchWords reads each
	/// link's job and price numbers.
	/// </summary>
	public void NotifyJobLinksChanged() {
		RaisePropertyChanged(nameof(jobLinks));
		RaisePropertyChanged(nameof(jobLinksCaption));
		RaisePropertyChanged(nameof(jobNumber));
		RaisePropertyChanged(nameof(jobId));
		RaisePropertyChanged(nameof(jobPriceId));
		RaisePropertyChanged(nameof(jobPriceNumber));
		RaisePropertyChanged(nameof(SearchWords));
	}

	/// <summary>
	/// Null parts become empty in the concatenation, so job "1234" with price "A" gives "1234A",
	/// and with no price number it gives "1234".
	/// </summary>
	[JsonIgnore]
	public string jobFullNumber => jobNumber + jobPriceNumber;

	public decimal FobPrice {
		get => _fobPrice;
		set => Set(ref _fobPrice, value);
	}

	public decimal fieldOTRate {
		get => _fieldOTRate;
		set => Set(ref _fieldOTRate, value);
	}
	public decimal fieldDTRate {
		get => _fieldDTRate;
		set => Set(ref _fieldDTRate, value);
	}
	public decimal fieldNightRate {
		get => _fieldNightRate;
		set => Set(ref _fieldNightRate, value);
	}
	public decimal shopOTRate {
		get => _shopOTRate;
		set => Set(ref _shopOTRate, value);
	}
	public decimal shopDTRate {
		get => _shopDTRate;
		set => Set(ref _shopDTRate, value);
	}

	public string? altParentId => null;
	/// <summary>
	/// Always true, and any value assigned is ignored.
	/// </summary>
	[JsonIgnore]
	public bool useDifferentRates {
		get => true;
		set { }
	}

	/// <summary>
	/// Keeps only the characters that char.IsNumber accepts and parses them as a double. A null
	/// number or one with no digits yields an empty string, so TryParse fails and the method
	/// returns 0.
	/// </summary>
	private double Number() {
		StringBuilder sb = new();
		foreach(var c in number ?? string.Empty)
			if(char.IsNumber(c))
				sb.Append(c);
		if(double.TryParse(sb.ToString(), out var result))
			return result;
		return 0;
	}
}
