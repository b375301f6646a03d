/*
 * Declares the document contracts of Cards.Documents as interfaces only, with no implementation
 * here. Most follow one pattern. A document interface such as IJob or INest adds its own members
 * to shared bases such as IDocument, ISOV and IGlueable. A matching VM interface then joins that
 * document contract with IDocumentVM, or with the VM of its base (ICalculationVM, IBaseGroupVM,
 * ISOVVM). As a result, one view model object can be passed wherever either the plain document or
 * its view-model contract is asked for. Small one-member interfaces such as IQuan, IResale,
 * IJustFob and IRoundPrice give several unrelated document types one shared field name to expose.
 */
using Calteto.Repository;
using Cards.Services;

namespace Cards.Documents;

// The document interfaces the classes of this folder implement, with the members their callers use.

public interface IAssemblyVM : IAssembly, IDocumentVM
{
}

public interface IAssemblyPartVM : IAssemblyPart, IDocumentVM
{
}

public interface IBaseGroupVM : IBaseGroup, ICalculationVM, IGlueableVM
{
}

public interface IBaseLinkVM : IBaseLink, ICalculationVM
{
}

public interface IBasePriceVM : IBasePrice, ICalculationVM
{
}

public interface IBidGroup : IBaseGroup, IBidItem
{
}

public interface IBidGroupVM : IBidGroup, IBaseGroupVM, IBidItemVM
{
}

public interface IBidItemLink : IBaseLink, IBidItem
{
}

public interface IBidNest : ICalcNest, IBidItem
{
}

public interface IBidNestVM : IBidNest, IBidItemVM
{
}

public interface IBidPart : IBasePart, IBidItem
{
    /// <summary>
    /// Declared with new, so this get-only grandtotal hides any grandtotal inherited through
    /// IBasePart or IBidItem when the part is reached as an IBidPart. An implementing class may
    /// need explicit members to serve both.
    /// </summary>
    new decimal grandtotal { get; }
}

public interface IBidPartVM : IBidPart, IBasePartVM, IBidItemVM
{
}

public interface IBidPriceVM : IBidPrice, IBasePriceVM, IBidItemVM
{
}

public interface IBidVM : IBid, ICalculationVM
{
}

public interface IBusinessVM : IBusiness, IDocumentVM
{
}

public interface ICalculationVM : ICalculation, IDocumentVM
{
}

public interface IClockOperationVM : IClockOperation, IDocumentVM
{
}

public interface IDrawingVM : IDrawing, IDocumentVM
{
}

public interface IEmployeeVM : IEmployee, IDocumentVM
{
}

/// <summary>
/// Joins the single fob flag of IJustFob with IHaveParent.
/// </summary>
public interface IFob : IJustFob, IHaveParent
{
}

public interface IGlueable : IHaveId
{
    /// <summary>
    /// The setter allows the whole Glue collection to be replaced, not only its items changed.
    /// </summary>
    ObservableDocumentCollection<Glue> Glue { get; set; }
}

/// <summary>
/// Adds no members beyond its IHaveId base; IJob is one type that implements it.
/// </summary>
public interface IGlueTarget : IHaveId
{
}

public interface IGroupBidItem
{
}

/// <summary>
/// The out modifier makes TItem covariant. If poitem is a reference type, an
/// IItemOrderBase&lt;poitem&gt; such as IPurchaseOrder can be used as an
/// IItemOrderBase&lt;IOrderItem&gt;. The constraint limits TItem to IOrderItem types.
/// </summary>
public interface IItemOrderBase<out TItem> : IOrderBase, IGlueable, ISearchWords where TItem : IOrderItem
{
}

/// <summary>
/// A job carries the ISOV, IJobItem, address, search-word and glue contracts, and is also an
/// IGlueTarget.
/// </summary>
public interface IJob : ISOV, IJobItem, IHaveAddress, ISearchWords, IGlueable, IGlueTarget
{
    string? name { get; set; }
    /// <summary>
    /// Declared with new as a nullable JobStatus, so it hides any Status of the base interfaces
    /// when the job is reached as an IJob.
    /// </summary>
    new JobStatus? Status { get; set; }
    string? number { get; set; }
    businessRecord? customer { get; set; }
    decimal ContractAmount { get; set; }
    decimal ChangeOrderAmount { get; set; }
    decimal SOVAmount { get; set; }
    decimal SOVDifference { get; set; }
    decimal TotalAmountBilled { get; set; }
    bool FlagForRetention { get; set; }
    /// <summary>
    /// BillableAmount has no setter, so callers going through IJob can only read it.
    /// </summary>
    decimal BillableAmount { get; }
    DateTime? LastBilled { get; set; }
    DateTime? DateBilledComlete { get; set; }
    /// <summary>
    /// Get-only, so callers reach the history object itself but cannot replace it through IJob.
    /// </summary>
    HistoryCollection<decimal> PercentCompleteHistory { get; }
    string? ExtraNames { get; set; }
    string? CustomerSpecialNumber { get; set; }
    contactRecord? Contact { get; set; }
    /// <summary>
    /// Contact can be set through its property or through SetContact, whose argument is not
    /// declared nullable.
    /// </summary>
    void SetContact(contactRecord link);
    UserLink? estimator { get; set; }
    string? jobType { get; set; }
    DateTime? date { get; set; }
    string? bidId { get; set; }
    string? TeamId { get; set; }
    string? TeamChannelId { get; set; }
    string? TeamChannelName { get; set; }
    bool resale { get; set; }
    string? County { get; set; }
    string? LicenseCity { get; set; }
    decimal taxRate { get; set; }
    DateTime? taxRateDate { get; set; }
    /// <summary>
    /// Both Refresh methods accept a null note.
    /// </summary>
    void RefreshLatestBillingNote(string? note);
    void RefreshLatestStatusNote(string? note);
}

public interface IJobBilling : IDocument
{
    /// <summary>
    /// Declared here directly rather than inherited through IJobId, so code that takes an IJobId
    /// does not accept an IJobBilling. IJobChangeOrder, by contrast, does inherit IJobId.
    /// </summary>
    string jobId { get; set; }
}

public interface IJobBillingVM : IJobBilling, IDocumentVM
{
}

public interface IJobChangeOrder : IJobId, IHaveAttachments, IDocument
{
    bool IsUnassigned { get; set; }
    string JobPrices { get; set; }
    string CONumber { get; set; }
    string Description { get; set; }
    decimal Price { get; set; }
    DateTime Date { get; set; }
    decimal JobPricesDifference { get; set; }
}

public interface IJobChangeOrderVM : IJobChangeOrder, IDocumentVM
{
}

public interface IJobExtra : IJobItem, IDocument
{
    /// <summary>
    /// Prices has only a getter: items can be added or removed, but the collection itself cannot be
    /// swapped through this interface.
    /// </summary>
    ObservableDocumentCollection<jobExtraPrice> Prices { get; }
    bool Accepted { get; set; }
    string BidId { get; set; }
    string BidNo { get; set; }
    decimal FobPrice { get; set; }
    string JobType { get; set; }
    bool NewStatus { get; set; }
    bool NewPercentageComplete { get; set; }
    string Number { get; set; }
    void OnAcceptedChanged(ILocator loc);
    decimal PercentComplete { get; set; }
    decimal Price { get; set; }
    decimal SOVAmount { get; set; }
    decimal SOVDifference { get; set; }
    JobStatus? Status { get; set; }
    UserLink estimator { get; set; }
    string jobId { get; set; }
    string sovId { get; set; }
}

/// <summary>
/// An ISubDocument rather than an IDocument, unlike the job interfaces around it.
/// </summary>
public interface IJobExtraPrice : ISubDocument
{
    string BidNo { get; set; }
    BidCalculation Calculation { get; set; }
    bool IncludeInBase { get; set; }
    bool IsActive { get; set; }
    bool IsBase { get; set; }
    string JobType { get; set; }
    string Name { get; set; }
    ExtraPriceType? PriceType { get; set; }
    bool RoundPrice { get; set; }
    string bidId { get; set; }
    string bidPriceId { get; set; }
    bool fob { get; set; }
    decimal price { get; set; }
}

public interface IJobExtraVM : IJobExtra, IDocumentVM
{
}

public interface IJobFunctionService
{
    /// <summary>
    /// The bid may come back null, so callers must check the result before using it.
    /// </summary>
    Task<bid?> LoadBid(IJobExtra extra);
}

public interface IJobGroup : IDocument
{
    List<string> JobIds { get; set; }
}

public interface IJobId
{
    string jobId { get; set; }
}

public interface IJobNumbers
{
    List<string> JobNumbers { get; set; }
}

public interface IManualSubtotal
{
    bool manualSubtotal { get; set; }
}

public interface IManualWeightBasis
{
    string weightBasis { get; set; }
}

public interface IJobPin : IDocument
{
    /// <summary>
    /// Both ids are nullable here, unlike the non-nullable jobId of IJobId.
    /// </summary>
    string? jobId { get; set; }
    string? userId { get; set; }
}

public interface IJobSOV : ISOV
{
    string jobPriceId { get; set; }
    decimal price { get; set; }
    decimal grandtotal { get; set; }
    string JobType { get; set; }
    decimal SOVDifference { get; set; }
    decimal ShopActualHours { get; set; }
    decimal FieldActualHours { get; set; }
}

/// <summary>
/// A job SOV view model is at once a calculation view model and an ISOVVM.
/// </summary>
public interface IJobSOVVM : IJobSOV, ICalculationVM, ISOVVM
{
}

public interface IJobString
{
    string job { get; set; }
}

public interface IJobScope : ITextScope
{
    string PreScope { get; set; }
    string PostScope { get; set; }
    string PreExclusions { get; set; }
    string PostExclusions { get; set; }
    bool AutoCombineScope { get; set; }
    bool NewLine { get; set; }
    bool NewParagraph { get; set; }
    bool NewLineExclusions { get; set; }
    bool NewParagraphExclusions { get; set; }
    bool IsScopeEmpty { get; set; }
    bool IsExclusionsEmpty { get; set; }
}

public interface IJobVM : IJob, ICalculationVM, IGlueableVM
{
    /// <summary>
    /// RefreshSOVs is the only member IJobVM adds on top of the job, calculation and glue
    /// view-model contracts.
    /// </summary>
    void RefreshSOVs();
}

public interface IJustFob
{
    bool fob { get; set; }
}

public interface ILength
{
    int length { get; set; }
}

public interface IMaterialVM : IMaterial, IDocumentVM
{
}

public interface IMaybeCredit
{
    /// <summary>
    /// Read-only through this interface.
    /// </summary>
    bool IsCredit { get; }
}

public interface IMsize : IDocument
{
}

public interface IMsizeVM : IMsize, IDocumentVM
{
}

public interface INeedsAttention
{
    bool NeedsAttention { get; set; }
}

public interface INest : IDocument, IIsActive
{
    string job { get; set; }
    string description { get; set; }
    double kerf { get; set; }
    bool complete { get; set; }
    bool? generated { get; set; }
    bool AutoAddPurchasable { get; set; }
    /// <summary>
    /// Parts, Results and NewUnNestedPartsCollection have getters only, while Stock, Prices and
    /// UnNestedParts can be replaced as whole collections.
    /// </summary>
    ObservableDocumentCollection< NestingItem > Parts { get; }
    ObservableDocumentCollection< NestingItem > Stock { get; set; }
    IEnumerable<NestingItem> KeyedStock( string key );
    ObservableDocumentCollection< NestingPrice > Prices { get; set; }
    ObservableDocumentCollection<NestedStock> Results { get; }
    List<NestingResultGroup> GroupedResults { get; }
    List<NestingStockGroup> GroupedStock { get; }
    ObservableDocumentCollection<NestingItem> UnNestedParts { get; set; }
    IEnumerable<NestingItem> NestedParts(IDocumentBase part);
    int NestedCount(IDocumentBase part);
    bool FullyNested(IMaterial part);
    bool PartiallyNested(IMaterial part);
    bool OverNested(IMaterial part);
    string? SummaryText { get; set; }
    void AddPart(NestingItem c);
    void AddStock(NestingItem c);
    bool IsNested(IMaterial part);
    /// <summary>
    /// Reprice has two overloads: this one takes a single NestingResultGroup, and the other takes
    /// none. Both are awaited and both need an IMTypeMSizeCache.
    /// </summary>
    Task Reprice(NestingResultGroup g, IMTypeMSizeCache sizeCache);
    void AddUpdatePart(NestingItem c);
    /// <summary>
    /// results defaults to null, so CreateResults can also be called with no argument.
    /// </summary>
    void CreateResults(IEnumerable<NestedStock>? results = null);
    /// <summary>
    /// Populate and PopulateResults take a concrete Nest, not an INest.
    /// </summary>
    Task Populate(Nest nest, IMTypeMSizeCache sizeCache);
    Task PopulateResults(Nest nest, IMTypeMSizeCache sizeCache);
    Task Reprice(IMTypeMSizeCache sizeCache);
    NestingPrice GetPrice(string key, int length);
    ObservableDocumentCollection< NestingItem > NewUnNestedPartsCollection { get; }
    void RaiseGroupedStockChanged();
}

public interface INestingItem : IMaterial, IDocument
{
    string? partId { get; set; }
    string? mark { get; set; }
    object? Tag { get; set; }
    string type { get; set; }
    string size { get; set; }
    string grade { get; set; }
    int length { get; set; }
    int quan { get; set; }
    int cutQuan { get; set; }
    /// <summary>
    /// uncutQuan is get-only, next to the settable quan and cutQuan.
    /// </summary>
    int uncutQuan { get; }
    string? msizeId { get; set; }
    string mtypeId { get; set; }
    string phase { get; set; }
    decimal weight { get; set; }
}

public interface INextNumber
{
    int year { get; set; }
    int number { get; set; }
}

public interface INotes
{
    string notes { get; set; }
}

public interface IOrderBase : IMainDocument
{
    /// <summary>
    /// number is a long here, while INextNumber and IQuan use int.
    /// </summary>
    long number { get; set; }
    DateTime? date { get; set; }
    DateTime? dueDate { get; set; }
    contactLink contact { get; set; }
    businessLink? prospect { get; set; }
    string? ShipTo { get; set; }
    address ShipToAddress { get; set; }
    bool willCall { get; set; }
    string? paymentType { get; set; }
    decimal Tax { get; set; }
    /// <summary>
    /// Tax is always a value, while TaxRate may be null.
    /// </summary>
    decimal? TaxRate { get; set; }
    decimal Freight { get; set; }
    decimal Total { get; set; }
    List<string> JobNumbers { get; set; }
    /// <summary>
    /// SetBusiness takes a business, not the businessLink type of prospect.
    /// </summary>
    void SetBusiness(business p);
    /// <summary>
    /// BusinessType is a method, not a property, so it is called rather than bound.
    /// </summary>
    BusinessType BusinessType();
}

public interface IOrderBaseVM : IOrderBase, IDocumentVM
{
}

public interface IOrderItem : IDocument
{
    long number { get; set; }
    DateTime orderedOn { get; set; }
    string job { get; set; }
    bool taxable { get; set; }
    decimal totalcost { get; set; }
    void SetTotalCost(decimal value);
}

public interface IOrderItemVM : IOrderItem, IDocumentVM
{
}

public interface IPartDef : IDocument
{
    string jobId { get; set; }
    int totalquan { get; set; }
}

public interface IPartDefVM : IPartDef, IDocumentVM
{
}

public interface IPoItem : IOrderItem
{
}

public interface IProspect : IDocument
{
}

/// <summary>
/// A purchase order is the item order base typed with poitem, with no members of its own.
/// </summary>
public interface IPurchaseOrder : IItemOrderBase<poitem>
{
}

public interface IQuan
{
    int quan { get; set; }
}

public interface IResale
{
    bool resale { get; set; }
}

public interface IRoundPrice
{
    bool RoundPrice { get; set; }
}

public interface IShipperItemVM : IShipperItem, IDocumentVM
{
}

public interface IShipperVM : IShipper, IDocumentVM
{
}

public interface ISOVGroup : ISOV, IBaseGroup
{
}

public interface ISOVGroupVM : ISOVGroup, IBaseGroupVM, ISOVVM
{
}

public interface ISOVLink : ISOV, IBaseLink
{
}

public interface ISOVLinkVM : ISOVLink, IBaseLinkVM
{
}

public interface ISOVNestVM : ISOVNest, ICalculationVM
{
}

public interface ISOVPrice : ISOV, IBasePrice
{
}

public interface ISOVPriceVM : ISOVPrice, IBasePriceVM, ISOVVM
{
}

public interface ITemplate : IEmployee
{
}

public interface ITemplateVM : ITemplate, IEmployeeVM
{
}

/// <summary>
/// Adds no member to IResale.
/// </summary>
public interface ITopLevel : IResale
{
}

public interface IWorkOrderItemVM : IWorkOrderItem, IDocumentVM
{
}

// Markers of drawing.2.cs.
public interface IAutoUpdate
{
}

public interface IPlanNumber
{
}

public interface IReadonlyCheck
{
}

public interface IRepositoryDocument
{
    /// <summary>
    /// Get-only, so implementations decide the kind and callers only read it.
    /// </summary>
    string DocumentKind { get; }
}

public partial interface IHaveAttachments
{
    /// <summary>
    /// IHaveAttachments is declared partial, so other declarations of it can add members; this one
    /// adds a settable Attachments collection.
    /// </summary>
    ObservableDocumentCollection<Attachment> Attachments { get; set; }
}
