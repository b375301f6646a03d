/*
 * Declares the contracts that the document and view-model types implement, plus the services they
 * call. Small capability interfaces for address, parent link, active flag, rates, totals and error
 * tracking are composed into larger ones for assemblies, parts, groups, links, prices, bids, clock
 * operations and employees. Recalculation methods such as UpdateCalculation and OnMarkChanged take
 * an ILocator that the caller supplies, rather than holding one. Interfaces whose names end in VM
 * extend the document contracts with display state, selection and child collections. The service
 * contracts cover loading bids and assignments, clipboard attachments, merging businesses and
 * listing folder children.
 */
using System.Collections;
using System.Security.Claims;
using Calteto.Repository;

namespace Cards.Documents;



/// <summary>
/// All five members are nullable and read-only here, so a consumer must handle any part of an
/// address being missing. Setting them goes through the implementing type.
/// </summary>
public interface IAddress
{
    string? address1 { get; }
    string? address2 { get; }
    string? city { get; }
    string? state { get; }
    string? zip { get; }
}

/// <summary>
/// Several bases repeat ones already inherited through others, such as IDocument through
/// IHaveParent. C# merges repeated bases, so no member is declared twice.
/// </summary>
public interface IAssembly : IJobId, ISortNumber, IJobItem, IDocumentBase, IHaveParent, IDocument, IFob, IJustFob
{
    string drawingId { get; set; }
    string mark { get; set; }
    string name { get; set; }
    string? phase { get; set; }
    int quan { get; set; }
    bool superseded { get; set; }
    string revisionMark { get; }
}

/// <summary>
/// Combines the material, size, length and quantity contracts with IDataErrorActions. This lets a
/// part flag an invalid field through SetError while its values are edited.
/// </summary>
public interface IAssemblyPart : IMaterial, ISize, ILength, IQuan, IJustFob, IDataErrorActions, IDocumentBase, ISortNumber, IJobItem, IHaveParent, IDocument, IJobId
{
    string assemblyId { get; set; }
    int cutQuan { get; set; }
    string defId { get; set; }
    string finish { get; set; }
    bool galvLoose { get; set; }
    string heatnumber { get; set; }
    string mark { get; set; }
    string? notes { get; set; }
    bool superseded { get; set; }
    string revisionMark { get; }
    int quanPer { get; set; }
    bool shipLoose { get; set; }
    decimal shipweight { get; }
    int TotalLength { get; }

    partdef def { get; set; }

    /// <summary>
    /// Handlers receive the concrete part type, not this interface.
    /// </summary>
    event Action<part>? MarkHasChanged;

    /// <summary>
    /// Each of these three methods takes the locator as an argument, so every call site must supply
    /// one.
    /// </summary>
    void OnMarkChanged(ILocator loc);
    void QuanPerChanged(ILocator loc);
    void UpdateWeightSFCost(ILocator loc);
}

public interface IAssignmentSource
{
    /// <summary>
    /// The token lets a caller abandon the load before the snapshot arrives.
    /// </summary>
    Task<AssignmentSnapshot> LoadAsync(CancellationToken cancellationToken);
}

public interface IAttachment : IDocument
{
    AttachmentType AttachmentType { get; set; }
    string? blobId { get; set; }
    byte[] Data { get; set; }
    byte[] Thumbnail { get; set; }
    string Description { get; set; }
    bool Superceded { get; set; }
}

/// <summary>
/// Extends IDisposable, so whoever obtains one through this contract is responsible for disposing
/// it. Item exposes an Attachment alongside the IAttachment members.
/// </summary>
public interface IAttachmentVM : IDocumentVM, Cards.Documents.IAttachment, IDisposable
{
    Attachment Item { get; }
}

/// <summary>
/// ICalculation already brings in IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveBidRates
/// and IIsActive, so listing them again changes nothing. Shop and field hours each come as a
/// per-unit value, a type, an OT setting and a formula. Their totals are read-only, both as
/// decimals and as formatted strings.
/// </summary>
public interface IBaseGroup : ICalculation, IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveBidRates, IIsActive, IHaveAttachments, IGlueable, IGlueTarget, IGrandTotal, IChildHours, INeedsAttention
{
    decimal weight { get; set; }
    decimal DisplayPrice { get; }
    /// <summary>
    /// When a caller uses the interface type and omits the flag, the compiler inserts this
    /// declaration's default of true, whatever default the implementing class declares.
    /// </summary>
    void SetAsNew(user u, bool setQuanTo1 = true);
    string DisplayDescription { get; }
    string notes { get; set; }
    string? reference { get; set; }
    bool hold { get; set; }
    decimal FieldHoursPer { get; set; }
    HoursType FieldHoursType { get; set; }
    HoursOT FieldHoursOT { get; set; }
    HoursOT ShopHoursOT { get; set; }
    HoursFormula FieldHoursFormula { get; set; }
    HoursFormula ShopHoursFormula { get; set; }
    bool SeparatePrice { get; set; }
    string mark { get; set; }
    string name { get; set; }
    int quan { get; set; }
    int totalquan { get; set; }
    decimal ShopHoursPer { get; set; }
    HoursType ShopHoursType { get; set; }
    string TotalShopHoursStr { get; }
    string TotalFieldHoursStr { get; }
    decimal TotalShopHours { get; }
    decimal TotalFieldHours { get; }
    decimal GrandTotalFieldHours { get; }
    decimal GrandTotalShopHours { get; }
    decimal TotalPrice { get; set; }

    /// <summary>
    /// Returns a Task. A caller that does not await it continues before the update has finished.
    /// </summary>
    Task UpdateTotalQuan(ILocator loc);
}

/// <summary>
/// IsCircular has a setter, so the flag is held on the link rather than derived by this contract.
/// </summary>
public interface IBaseLink : ICalculation, IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveBidRates, IIsActive
{
    bool IsCircular { get; set; }
    string linkId { get; set; }
    decimal multiplier { get; set; }
}

public interface IBasePart : ICalculation, IGalvanized, ISortNumber, IJobScope, ITextScope, IMaterial, ISize, ILength, IQuan, IHaveBidRates, IIsActive, IDataErrorActions, IGrandTotal
{
    string? Classification { get; set; }
    string DisplayDescription { get; }
    string DisplayMark { get; }
    HoursType fieldhoursType { get; set; }
    bool FieldLaborReadOnly { get; }
    decimal fieldMinPer { get; set; }
    MinutesOT FieldMinutesOT { get; set; }
    string finish { get; set; }
    decimal galvanize { get; set; }
    decimal galvanizeTotal { get; set; }
    bool galvLoose { get; set; }
    HoursType hoursType { get; set; }
    string mark { get; set; }
    decimal minPer { get; set; }
    string notes { get; set; }
    int quanPer { get; set; }
    string reference { get; set; }
    bool shipLoose { get; set; }
    bool ShopLaborReadOnly { get; }
    MinutesOT ShopMinutesOT { get; set; }

    /// <summary>
    /// RecalculateQuan is asynchronous and takes no locator, while UpdateCalculation is synchronous
    /// and needs one. Callers must therefore treat them as separate steps.
    /// </summary>
    Task RecalculateQuan();
    void UpdateCalculation(ILocator loc);
}

public interface IBasePartVM : IBasePart, ICalculation, IDocumentVM
{
    decimal DisplayPrice { get; }
}

public interface IBasePrice : ICalculation, IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveBidRates, IIsActive, IBidRates, IRoundPrice, IDisplayPrice, IMaybeCredit, IResale, IGlueable, IGlueTarget
{
    string DisplayDescription { get; }
    decimal price { get; set; }
    decimal fobPrice { get; set; }
    double difficulty { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    decimal grandtotal { get; }
    decimal? manualPrice { get; set; }
    void ResetDisplayPrice();
    decimal RoundedAmount { get; }
    decimal PercentCompelete { get; set; }
    string JobType { get; set; }
    void UpdateJobType(ILocator loc);
    string number { get; set; }
    string? Name { get; set; }
    string? NickName { get; set; }
    void SetTaxRate(decimal value);
    void SetProfitPercent(decimal value);
    bidPriceType? PriceType { get; set; }
    bool ActiveNow { get; set; }
    bool PriceAccepted { get; set; }
    string? JobExtraIdAccepted { get; set; }
    bool HasTax { get; }
    string Description { get; }

    /// <summary>
    /// Follows the ShouldSerialize-plus-property-name pattern that some serializers, such as
    /// Json.NET, look for to decide whether to write the Rates property.
    /// </summary>
    bool ShouldSerializeRates();

}

/// <summary>
/// The non-generic IComparable makes CompareTo take an object. A list of bids can then be sorted
/// with List.Sort without a comparer, and an implementation must cope with arguments of any type.
/// </summary>
public interface IBid : ICalculation, IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveAddress, IBidRates, IRoundPrice, IDisplayPrice, IBidItem, IGrandTotal, IChildHours, INeedsAttention, IComparable, ISearchWords, ITopLevel, IResale, IGlueable, IGlueTarget
{
    ObservableDocumentCollection<BidJobGlue> jobLinks { get; set; }
    decimal AcceptedPrice { get; set; }
    string addendum { get; set; }
    string? altnumber { get; set; }
    string? altParentId { get; }
    string? architect { get; set; }
    bool budget { get; set; }
    bool Complete { get; set; }
    double Confidence { get; set; }
    contactRecord? Contact { get; set; }
    businessRecord customer { get; set; }
    DateTime date { get; set; }
    (DateTime date, BidStatus status) DateStatus { get; }
    string? designDrawings { get; set; }
    string DisplayDescription { get; }
    string? engineer { get; set; }
    UserLink? estimator { get; set; }
    string extraforjobId { get; set; }
    int Feeling { get; set; }
    decimal FobPrice { get; set; }
    string FullDisplayDescription { get; }
    bool IsMainBid { get; set; }
    bool IsRevision { get; set; }
    string jobFullNumber { get; }
    string? jobId { get; set; }
    string jobLinksCaption { get; }
    string? jobNumber { get; set; }
    string jobPriceId { get; set; }
    string jobPriceNumber { get; set; }
    string? jobType { get; set; }
    DateTime JobWalkDate { get; set; }
    string LatestStatusNote { get; set; }
    string? mainBidId { get; set; }
    string? mainBidNumber { get; set; }
    decimal? manualPrice { get; set; }
    string? name { get; set; }
    string nickname { get; set; }
    string number { get; set; }
    bool OnHold { get; }
    string? originalBidId { get; set; }
    string? parentBidId { get; set; }
    string? parentBidNumber { get; set; }
    decimal price { get; set; }
    decimal profit { get; set; }
    DateTime Received { get; set; }
    string? Revision { get; set; }
    string? scopeName { get; set; }
    prospect soldto { get; set; }
    string? soldtoId { get; set; }
    string? specifications { get; set; }
    BidStatus Status { get; set; }
    string? StatusNote { get; set; }
    decimal tax { get; set; }
    bool tNm { get; set; }
    bool Void { get; set; }

    void RefreshLatestStatusNote(string note);
    HistoryCollection<string> StatusNoteHistory { get; }
    /// <summary>
    /// SetContact takes a contactRecord and SetCustomer a businessLink, while the customer property
    /// is typed businessRecord. Assigning the property and calling the method therefore accept
    /// different types.
    /// </summary>
    void SetContact(contactRecord link);
    void SetCustomer(businessLink link);
    void SetInitialStatus(ILocator loc);
}

public interface IBidFunctionService
{
    /// <summary>
    /// T is unconstrained, so T? adds no nullable wrapper for value types. Only for reference types
    /// can a missing document come back as null. The stamp defaults to null when omitted.
    /// </summary>
    Task<T?> LoadAsync<T>(string id, DateTime? stamp = null);
    Task<IEnumerable<object>> LoadBidPrice(string priceId);
}

public interface IBidItemLinkVM : IBaseLinkVM, ICalculation, IBidItemLink, IBidItem, IGrandTotal, IChildHours, INeedsAttention, IComparable, IBidItemVM, IDisplayPrice
{
    /// <summary>
    /// The new modifier hides the children inherited through IBidItemVM. A caller holding this
    /// interface type sees this declaration, and an implementation may supply both members
    /// separately.
    /// </summary>
    new DocumentSet<IBidItemVM> children { get; }
}

public interface IBidItemVM : ICalculationVM, IBidItem, IGrandTotal, IChildHours, INeedsAttention, IComparable, IDisplayPrice
{
    DocumentSet<IBidItemVM> children { get; }
}

public interface IBidPrice : IBidItem, ICalculation, IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveBidRates, IIsActive, IGrandTotal, IChildHours, INeedsAttention, IComparable, IBasePrice, IBidRates, IRoundPrice, IDisplayPrice, IMaybeCredit, IGlueable, IGlueTarget, IResale, IGroupBidItem
{
    bool IncludeInBase { get; set; }
    bool IsBase { get; set; }
}

public interface IBidRates : IRoundPrice, ITextScope, IDisplayPrice
{
    decimal fieldRate { get; set; }
    decimal fieldOTRate { get; set; }
    decimal fieldDTRate { get; set; }
    decimal fieldNightRate { get; set; }
    decimal shopRate { get; set; }
    decimal shopOTRate { get; set; }
    decimal shopDTRate { get; set; }
    decimal taxRate { get; set; }
    decimal profitPercent { get; set; }
    decimal detailingPercent { get; set; }
    decimal bondPercent { get; set; }
    decimal detailingRate { get; set; }
    decimal galvRate { get; set; }
    bool useDifferentRates { get; set; }
    bool TaxInstallProfit { get; set; }
    bool ProfitOnTax { get; set; }
}

public interface IBusiness : IProspect
{
    /// <summary>
    /// The explicit public modifier is allowed in interfaces and means the same as leaving it out.
    /// </summary>
    public bool IsCustomer { get; set; }
    bool IsVendor { get; set; }
}

/// <summary>
/// Gathers the reads and writes a business merge needs. These are: a load and a stored-type lookup
/// by id, the documents and order ids that reference a business, glue documents found by name, a
/// save that returns a success flag with the resulting document, and a recycle that receives an
/// expected etag.
/// </summary>
public interface IBusinessMergeStore
{
    Task<business?> LoadBusiness(string id);
    Task<string?> StoredType(string id);
    Task<IReadOnlyList<TDocument>> FindReferencing(string businessId);
    Task<IReadOnlyList<string>> FindOrderIds(string businessId);
    Task<IReadOnlyList<TDocument>> FindGlueNamed(string name);
    Task<(bool saved, TDocument doc)> Save(TDocument doc);
    Task<bool> Recycle(business doc, string? expectedEtag);
}

public interface ICalcNest : INest, IIsActive, ICalculation
{
    /// <summary>
    /// Redeclares grandtotal with a setter. It stays a separate member from the read-only
    /// grandtotal of IGrandTotal unless a type implements both.
    /// </summary>
    decimal grandtotal { get; set; }
}

public interface ICalculation : IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveBidRates, IIsActive, IFob, IJustFob
{
    bool IsOwnScope { get; set; }
    BidCalculation Calculation { get; set; }
}

public interface IChildHours
{
    decimal childFieldHours { get; set; }
    decimal childShopHours { get; set; }
}

/// <summary>
/// GetAttachment returns a tuple whose two parts are both nullable, so a caller should test data
/// before using it. SeparatePages returns an IEnumerable that may be deferred, so materialize it
/// before iterating more than once.
/// </summary>
public interface IClipboardService
{
    Attachment AsAttachment(byte[] pdfData);
    IEnumerable<Attachment> SeparatePages(Attachment a);
    (AttachmentType? attachmentType, byte[]? data) GetAttachment();
}

/// <summary>
/// Dates appear in two forms: WeekEndingDate and DateStamp are ints, while TimeStamp is a DateTime
/// paired with an offset and a time zone name. Code comparing operations must pick one form
/// consistently. Lunch and NoLunch are nullable, which gives each three states. Realtime is
/// read-only while Manual is settable.
/// </summary>
public interface IClockOperation : IMainDocumentBase
{
    int WeekEndingDate { get; set; }
    ClockAction Action { get; set; }
    BreakType? BreakType { get; set; }
    string Code { get; set; }
    bool TnM { get; set; }
    string Job { get; set; }
    DateTime LastModifiedOn { get; set; }
    bool Saved { get; set; }
    string Name { get; set; }
    int DateStamp { get; }
    DateTime TimeStamp { get; set; }
    double TimeStampOffset { get; set; }
    string TimeZone { get; set; }
    bool? Lunch { get; set; }
    bool? NoLunch { get; set; }
    string? Note { get; set; }
    string UserId { get; set; }
    string DeletedBy { get; set; }
    string CreatedBy { get; set; }
    string EditedBy { get; set; }
    bool Void { get; set; }
    bool Realtime { get; }
    bool Manual { get; set; }
}

public interface ICommunication
{
    string description { get; set; }
    string value { get; set; }
    communicationType type { get; set; }
}

/// <summary>
/// Errors are set and cleared per property name, and ClearErrors handles the whole set at once.
/// </summary>
public interface IDataErrorActions
{
    void SetError(string property, string error);
    void ClearError(string property);
    void ClearErrors();
    bool HasErrors { get; }
}

public interface IDisplayPrice
{
    decimal DisplayPrice { get; }
}

public interface IDrawing : ISortNumber, IHaveParent, IDocument, IJobItem, IJobId, IHaveAttachments
{
    DateTime date { get; set; }
    string drawnBy { get; set; }
    string extraId { get; set; }
    bool hold { get; }
    string number { get; set; }
    string revision { get; set; }
    string revision_name { get; set; }
    string title { get; set; }
    bool superseded { get; set; }
    string? previousRevisionId { get; set; }
    string revisionMark { get; }
}

/// <summary>
/// The collections are read-only properties, so callers change rates, codes, salaries and vacation
/// entries through the collections themselves rather than replacing them.
/// </summary>
public interface IEmployee : IMainDocumentBase
{
    ObservableDocumentCollection<rate> DefaultRates { get; }
    ObservableDocumentCollection<jobcode> Jobcodes { get; }
    ObservableDocumentCollection<salary> Salaries { get; }
    ObservableDocumentCollection<vacrate> VacRates { get; }
    ObservableDocumentCollection<vacation> VacationToAccrue { get; }
    string CellPhone { get; set; }
    string? Classification { get; set; }
    decimal? decimaltimeStarts { get; set; }
    string? DefaultJobCodeId { get; set; }
    string Department { get; set; }
    string Email { get; set; }
    int? empNo { get; set; }
    string FirstName { get; set; }
    bool IsActive { get; set; }
    string LastName { get; set; }
    TimeSpan? LunchLength { get; set; }
    TimeSpan? LunchTime { get; set; }
    string? Name { get; }
    TimeSpan OvertimeAfter { get; set; }
    TimeSpan OvertimeBefore { get; set; }
    decimal? OvertimeStarts { get; set; }
    bool? RoundFirst { get; set; }
    bool? RoundLast { get; set; }
    decimal? RoundMinutes { get; set; }
    bool? RoundTotal { get; set; }
    bool Salaried { get; }
    PayType SaturdayPayType { get; set; }
    string ssn { get; set; }
    PayType SundayPayType { get; set; }
    bool? TakeOutLunch { get; set; }
    string TemplateId { get; set; }
    string TimeZoneInfoId { get; set; }
    decimal? VacationAvailable { get; set; }
    DateTime VacationStart { get; set; }
    decimal VacationStartHours { get; set; }
    decimal? VacationUsed { get; set; }

    /// <summary>
    /// Any class already satisfies these two methods through the public members it inherits from
    /// object, so listing them adds no obligation.
    /// </summary>
    bool Equals(object? obj);
    int GetHashCode();
    IEnumerable<salary> GetSalaries(DateTime date);
    void RemoveCode(jobcode code);
    /// <summary>
    /// Salary returns a non-nullable salary, while SalaryRate returns a nullable decimal. Only the
    /// rate lookup signals a missing entry with null in its signature.
    /// </summary>
    salary Salary(DateTime date, string code);
    decimal? SalaryRate(string code, DateTime date);
    /// <summary>
    /// Exposed as a method, so code that edits the job codes can raise the change notification on
    /// the employee's behalf.
    /// </summary>
    void RaiseCodesChanged();
}

public interface IFolderListing
{
    /// <summary>
    /// Children are listed one parent at a time. Walking a deeper tree means calling this method
    /// again with each child's item id.
    /// </summary>
    Task<IReadOnlyList<DriveChild>> ListChildrenAsync(string parentItemId, CancellationToken cancellationToken);
}

public interface IGalv : IGalvanized
{
    decimal galvanize { get; set; }
    decimal galvanizeTotal { get; set; }
}

public interface IGalvanized : IHaveParent, IDocument
{
    AUTO Galvanized { get; set; }
}

public interface IGlueableVM : IGlueable, IGlueTarget, IDocumentVM
{
    string GlueText { get; }
}

public interface IGrandTotal
{
    decimal grandtotal { get; }
}

public interface IHaveAddress
{
    address? address { get; set; }
}

public interface IHaveAttachmentsVM : IDocumentVM, IHaveAttachments
{
    void AttachmentsRefreshView();
    IAttachmentVM? SelectedAttachment { get; set; }

    /// <summary>
    /// These methods cover adding an attachment from the clipboard, creating a blank one and
    /// removing one. GetAttachmentDoc returns the document that actually holds the attachments.
    /// </summary>
    void AddAttachmentFromClipboard();
    IHaveAttachments GetAttachmentDoc();
    void NewAttachment();
    void RemoveAttachment(IAttachmentVM avm);
}



public interface IHaveBidRates
{
    BidRates? Rates { get; set; }
}

public interface IHaveChildren
{
    /// <summary>
    /// The collection is untyped and nullable, so readers must cast each element and handle a
    /// missing collection.
    /// </summary>
    IEnumerable? Children { get; set; }
}

public interface IHaveParent : IDocument
{
    string parentId { get; set; }
    string PathName { get; }
    string? HierarchyId { get; set; }
}

public interface IHeatNumber
{
    string heatnumber { get; set; }
}

public interface IIsActive
{
    bool IsActive { get; set; }
}

/// <summary>
/// TItem is covariant, so a view model over a class that implements IOrderItem can be used where
/// one typed with a base or interface item is expected. Covariance applies only to reference types,
/// and it compiles only because IItemOrderBase and IDocumentSet also allow TItem in output
/// positions.
/// </summary>
public interface IItemOrderBaseVM<out TItem> : IItemOrderBase<TItem>, IOrderBaseVM where TItem : IOrderItem
{
    IDocumentSet<contactLink> Contacts { get; }
    IDocumentSet<TItem> Items { get; }
}
