/*
 * Backs a job detail screen. It loads one job by number into a repository for that job, exposes
 * live document sets for the job's extras, billings, notes, requirements, change orders,
 * submittals and bids, and turns user actions into repository edits followed by recalculation of
 * the job totals. Many async operations run inside the busy service's While wrapper, report
 * failures to the snackbar and end with Notify, which raises OnChange so the view re-renders.
 * LoadJobByNumberAsync has to run first, because many other members return early while Repository
 * or Job is null. Edits stay in the repository until SaveAsync commits them, and Dispose unhooks
 * from the busy service and disposes the sets and the extras filter subject.
 */
using Cards.Documents;
using Cards.Graph;
using Cards.Graph.Models;
using Cards.Reports.Core;
using Cards.Services;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using DynamicData;
using MudBlazor;
using Dorririo.ViewModels.Jobs;
using Dorririo.UI.Jobs;
using Dorririo.UI.Shell;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using Job = Cards.Documents.job;
using JobNote = Cards.Documents.jobNote;
using JobRequirement = Cards.Documents.jobRequirement;
using ServicesJob = Cards.Documents.jobEX;
using ClipboardService = Calteto.Blazor.ClipboardService;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Implements IShellCloseable so the shell can ask about unsaved changes and save before closing
/// the page. Implements IJobSubmittalsScreen so the submittals tab can work against this instance.
/// </summary>
public class JobInfoViewModel : IDisposable, IShellCloseable, IJobSubmittalsScreen
{
    private readonly JobFunctionService _jobService;
    private readonly BidFunctionService _bidService;
    private readonly JobTypesService _typesService;
    private readonly SearchService _searchService;
    private readonly LaborService _laborService;
    private readonly JobHoursService _hoursService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ClipboardService _clipboard;
    private readonly IMTypeMSizeCache _sizeCache;
    private readonly ILocator _locator;
    private readonly SOVTakeoffViewModel _sovTakeoff;
    /// <summary>
    /// Each predicate pushed with OnNext replaces the one the Prices pipeline filters with, so the
    /// visible extras change without rebuilding the set. BindCollections pushes the job predicate
    /// and ToggleNoCostExtras pushes the others.
    /// </summary>
    private readonly Subject<Func<jobExtra, bool>> _extrasFilter = new Subject<Func<jobExtra, bool>>();

    // Data
    private MaterialPartCalculator? _calculator;
    private Cards.Documents.JobTypes? _jobTypes;

    // Lazy load flags
    private bool _workOrdersLoaded;
    private bool _purchasesLoaded;
    private bool _shippersLoaded;
    private bool _laborLoaded;
    private bool _sovLoaded;

    /// <summary>
    /// Raised by Notify after state changes. It also fires on every busy-state change, because the
    /// constructor subscribes Notify to the busy service.
    /// </summary>
    public event Action? OnChange;

    // Loaded document collections
    public IRepository? Repository { get; private set; }
    /// <summary>
    /// Holds the document that Repository.StoreItem returned for the loaded job, so edits to it are
    /// tracked by that repository.
    /// </summary>
    public Cards.Documents.job? Job { get; private set; }
    /// <summary>
    /// Unlike the other sets, this one is built from the repository's cache stream through
    /// _extrasFilter, so its predicate can be swapped at run time.
    /// </summary>
    public DocumentSet<jobExtra>? Prices { get; private set; }
    public DocumentSet<jobBilling>? Billings { get; private set; }
    public DocumentSet<jobNote>? Notes { get; private set; }
    public DocumentSet<JobRequirement>? Requirements { get; private set; }
    public DocumentSet<jobChangeOrder>? ChangeOrders { get; private set; }
    public DocumentSet<jobSubmittal>? Submittals { get; private set; }
    /// <summary>
    /// Holds the bids that BidJobLink.IsListedOnJob matches against the job's number, Id and bidId,
    /// using the comparison passed to SetJobBids.
    /// </summary>
    public DocumentSet<Cards.Documents.bid>? JobBids { get; private set; }
    public jobExtra? SelectedExtra { get; set; }
    public jobBilling? SelectedBilling { get; set; }
    public jobChangeOrder? SelectedContract { get; set; }
    public jobNote? CurrentNote { get; set; }
    public JobRequirement? SelectedRequirement { get; set; }
    public Cards.Documents.bid? SelectedBid { get; set; }
    public contactLink? SelectedContact { get; set; }
    public bool HideNoCostExtras { get; private set; }
    public ILocator Locator => _locator;

    // Lists
    public List<workorder> WorkOrders { get; private set; } = [];
    public List<purchaseorder> Purchases { get; private set; } = [];
    public List<shipper> Shippers { get; private set; } = [];
    public List<JobLabor> Labor { get; private set; } = [];
    public JobPageTabState TabState { get; } = new();
    private WebJobExtrasScreen? _extrasScreen;
    /// <summary>
    /// Each screen wrapper is created on first access and then reused for the lifetime of this view
    /// model; each one wraps this instance.
    /// </summary>
    public IJobExtrasScreen ExtrasScreen => _extrasScreen ??= new WebJobExtrasScreen(this);
    private WebJobContractsScreen? _contractsScreen;
    public IJobContractsScreen ContractsScreen => _contractsScreen ??= new WebJobContractsScreen(this);
    private WebJobBillingsScreen? _billingsScreen;
    public IJobBillingsScreen BillingsScreen => _billingsScreen ??= new WebJobBillingsScreen(this);
    /// <summary>
    /// ImportContractPdfAsync clears this at the start of each import and then fills it with the
    /// workflow's message or a fallback text.
    /// </summary>
    public string? ContractImportMessage { get; private set; }

    // Status
    public bool IsBusy => _busy.IsBusy;
    public string? LoadError { get; private set; }
    /// <summary>
    /// Re-evaluated on every read, so it follows both the current user and the busy state. It needs
    /// a signed-in user with edit rights on "Jobs" and no busy operation in progress. CanCreate
    /// does not look at the busy state.
    /// </summary>
    public bool CanSave => Cards.Services.IContainerExtensions.CurrentUser(_locator.Current) is { } currentUser && CardsAuthorization.IsEditAuthorized(currentUser, "Jobs") && !_busy.IsBusy;
    public bool CanCreate => Cards.Services.IContainerExtensions.CurrentUser(_locator.Current) is { } currentUser && CardsAuthorization.IsCreateAuthorized(currentUser, "Jobs");
    /// <summary>
    /// Only administrators may change the standard requirement list;
    /// AddSelectedRequirementToStandardAsync repeats this check on its own.
    /// </summary>
    public bool CanEditStandardRequirements => Cards.Services.IContainerExtensions.CurrentUser(_locator.Current) is { } currentUser && userEX.IsAdministrator(currentUser);


    /// <summary>
    /// All three bid flags pass the current user, which may be null, straight to
    /// BidSaveAuthorization and keep no state of their own.
    /// </summary>
    public bool CanViewBids => BidSaveAuthorization.MayView(Cards.Services.IContainerExtensions.CurrentUser(_locator.Current));
    public bool CanEditBids => BidSaveAuthorization.MaySave(Cards.Services.IContainerExtensions.CurrentUser(_locator.Current));
    public bool BidsReadOnly => BidSaveAuthorization.IsReadOnly(Cards.Services.IContainerExtensions.CurrentUser(_locator.Current));


    private int _activeTabIndex;
    public int ActiveTabIndex
    {
        get => _activeTabIndex;
        // Notify runs only when the index really changes, so selecting the tab that is already
        // active does not trigger a re-render.
        set
        {
            if (_activeTabIndex == value) return;
            _activeTabIndex = value;
            Notify();
        }
    }

    /// <summary>
    /// Rebuilds the SOV of every extra of the job, one extra after another. The first exception
    /// stops the loop and shows an error; extras already processed keep their changes.
    /// </summary>
    public async Task RefreshSOV()
    {
        if (Repository is null || Job is not { } j) return;
        await _busy.While(async () =>
        {
            try
            {
                // The extras set is disposed when the busy block ends, and only after every
                // awaited refresh has finished.
                using var priceSet = ServicesJob.Extras(j, _locator);
                foreach (var price in priceSet)
                    await RefreshSOV(price);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error refreshing SOV: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    /// <summary>
    /// sovEX.SOV is called for the extra before its prices are walked, and its return value is
    /// ignored. Each price then goes through RefreshSOVAsync, which rebuilds, deletes or updates
    /// that price's part of the SOV.
    /// </summary>
    private async Task RefreshSOV(jobExtra jobExtra)
    {
        sovEX.SOV(jobExtra, _locator);

        // Iterates a ToList snapshot so that a change to the Prices collection during an awaited
        // refresh cannot break the enumeration.
        foreach (var bp in jobExtra.Prices.ToList())
            await RefreshSOVAsync(jobExtra, bp);
    }

    // Computed financial values
    public decimal JobExtrasSum => Prices?.Sum(e => e.Price) ?? 0;
    public decimal JobBillingsSum => Billings?.Sum(b => b.Amount) ?? 0;
    public int JobExtrasCount => Prices?.Count ?? 0;
    public int JobBillingsCount => Billings?.Count ?? 0;
    public decimal BidsSumTotal => JobBids?.Sum(b => b.DisplayPrice) ?? 0m;
    public int BidsCount => JobBids?.Count ?? 0;
    /// <summary>
    /// Looked up again through ServicesJob.Customer on every read, so Contacts and ContactLinks
    /// always follow the job's current customer.
    /// </summary>
    public business? CurrentCustomer => Job is { } job ? ServicesJob.Customer(job, _locator) : null;
    public IEnumerable<contact> Contacts => CurrentCustomer?.Contacts ?? Enumerable.Empty<contact>();
    /// <summary>
    /// Wraps each contact in a new contactLink on every enumeration, so the objects are not the
    /// same between two reads.
    /// </summary>
    public IEnumerable<contactLink> ContactLinks => Contacts.Select(c => new contactLink(c));
    public ObservableDocumentCollection<Cards.Documents.JobType>? JobTypeOptions => _jobTypes?.Items;

    // Child processor view models
    private readonly JobTasksViewModel _tasks;
    private readonly JobScopeViewModel _scope;

    public JobTasksViewModel Tasks => _tasks;
    public JobScopeViewModel Scope => _scope;
    public SOVTakeoffViewModel SovTakeoff => _sovTakeoff;

    /// <summary>
    /// teamsGraph is optional. When it is null, the Teams methods below either return early or warn
    /// that the integration is not available.
    /// </summary>
    public JobInfoViewModel(
        JobFunctionService jobService,
        BidFunctionService bidService,
        BusinessFunctionService customerService,
        JobTypesService typesService,
        SearchService searchService,
        LaborService laborService,
        JobHoursService hoursService,
        BusyService busy,
        ISnackbar snackbar,
        ClipboardService clipboard,
        IMTypeMSizeCache sizeCache,
        ILocator locator,
        SOVTakeoffViewModel sovTakeoff,
        JobTasksViewModel tasks,
        JobScopeViewModel scope,
        Cards.Graph.TeamsGraphService? teamsGraph = null)
    {
        _jobService = jobService;
        _bidService = bidService;
        _typesService = typesService;
        _searchService = searchService;
        _laborService = laborService;
        _hoursService = hoursService;
        _busy = busy;
        _snackbar = snackbar;
        _clipboard = clipboard;
        _sizeCache = sizeCache;
        _locator = locator;
        _sovTakeoff = sovTakeoff;
        _tasks = tasks;
        _scope = scope;
        _teamsGraph = teamsGraph;
        // Forwards busy-state changes to the view. Dispose removes this handler again.
        _busy.OnChange += Notify;
    }

    private void Notify() => OnChange?.Invoke();

    /// <summary>
    /// Recomputes the stored job totals in a fixed order. It refreshes the latest notes, runs
    /// CalculationLogic.Recalculate, rebuilds the summaries from materialized extras and billings,
    /// then updates the percent complete and the change order amount. The lists are snapshots, so
    /// every step sees the same documents. A null job is ignored.
    /// </summary>
    private void RecalcJobPrice(Job? j)
    {
        if (j is null) return;

        using var extras = jobEX.Extras(j, _locator);
        using var billings = jobEX.Billings(j, _locator);
        using var sov = sovEX.ScheduleOfValues(j, _locator);
        // All four sets are disposed when the method returns, after every recalculation step has
        // used them.
        using var cos = jobEX.ChangeOrders(j, _locator);

        var allExtras = extras.ToList();
        var allBillings = billings.ToList();
        var allChangeOrders = cos.ToList();

        UpdateLatestNotesFor(j);
        CalculationLogic.Recalculate(j, _locator);
        ServicesJob.RecalcJobSummaries(j, allExtras, allBillings, sov, _locator);
        ServicesJob.RefreshPercentComplete(j, _locator);
        ServicesJob.RefreshChangeOrderAmount(j, allChangeOrders, allExtras);
    }


   /// <summary>
   /// A job with no status note gets an empty string as its latest status note. The billing note is
   /// passed on exactly as JobNoteEX returns it.
   /// </summary>
   private void UpdateLatestNotesFor(Job? j)
    {
        if (j is null) return;

        j.RefreshLatestBillingNote(JobNoteEX.LatestBillingNote(j, _locator));
        j.RefreshLatestStatusNote(JobNoteEX.LatestStatusNote(j, _locator) ?? string.Empty);
    }

    /// <summary>
    /// Loads only the job-type reference data behind JobTypeOptions, separately from any job. A
    /// failure leaves _jobTypes as it was and shows a snackbar.
    /// </summary>
    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try { _jobTypes = await _typesService.Load(); }
            catch (Exception ex) { _snackbar.Add("Error loading reference data: " + ex.Message, Severity.Error); }
            return;
        });
        Notify();
    }

    /// <summary>
    /// Replaces the whole working state with the job matching jobNumber. An empty number does
    /// nothing, and a number that finds no job only sets LoadError, leaving the previous Repository
    /// and Job in place. On success the job, its billing payload and its SOV go into a new
    /// repository. Then the tab state and lazy flags are reset, the document sets and bids are
    /// bound, and the scope child view model is bound last.
    /// </summary>
    public async Task LoadJobByNumberAsync(string? jobNumber)
    {
        if (jobNumber.IsEmpty()) return;
        LoadError = null;
        await _busy.While(async () =>
        {
            try
            {
                var loaded = await _jobService.LoadJobByNumber(jobNumber!);
                if (loaded is null) { LoadError = $"Job '{jobNumber}' was not found."; return; }
                // The repository comes from the locator and is keyed by the job number, and the
                // calculator is built over that repository.
                Repository = _locator.Repository(jobNumber!);
                _calculator = new SOVCalculator(Repository, _sizeCache);
                Job = Repository.StoreItem(loaded);
                // The billing payload can contain job documents. They are skipped so that the Job
                // just stored is not overwritten.
                foreach (var item in await _jobService.LoadJobBilling(loaded.Id!))
                    if (item is not job) Repository.StoreDocument(item);
                foreach (var sovItem in await _jobService.LoadJobSOV(loaded.Id!))
                    Repository.StoreDocument(sovItem);
                TabState.Reset();
                ResetLazyLoadFlags();
                // The SOV was just loaded above, so it is marked loaded right after the reset, and
                // LoadJobSovAsync will not fetch it again.
                _sovLoaded = true;
                // BindCollections and SetJobBids need Repository, so they must run after it is
                // assigned and the documents are stored.
                BindCollections(loaded.Id!);
                SetJobBids(loaded);
                await _scope.BindAsync(Job, Repository);
            }
            catch (Exception ex)
            {
                // The same display text goes both to LoadError, for the page, and to the snackbar.
                var userMessage = HttpUserMessage.ForDisplay(ex);
                LoadError = "Couldn't load this job. " + userMessage;
                _snackbar.Add("Error loading job: " + userMessage, Severity.Error);
            }
        });
        Notify();
    }

    private void ResetLazyLoadFlags()
    {
        _workOrdersLoaded = false;
        _purchasesLoaded = false;
        _shippersLoaded = false;
        _laborLoaded = false;
        _sovLoaded = false;
    }

    /// <summary>
    /// Every set is filtered on jobId, so documents of other jobs in the repository stay hidden.
    /// Prices is connected to the cache stream first and receives its job predicate last.
    /// </summary>
    private void BindCollections(string jobId)
    {
        if (Repository is null) return;
        Billings = Repository.DocumentSet<jobBilling>(b => b.jobId == jobId);
        ChangeOrders = Repository.DocumentSet<jobChangeOrder>(c => c.jobId == jobId);
        Submittals = Repository.DocumentSet<jobSubmittal>(s => s.jobId == jobId);
        Notes = Repository.DocumentSet<jobNote>(n => n.jobId == jobId);
        Requirements = Repository.DocumentSet<JobRequirement>(r => r.jobId == jobId);
        Prices = Repository.CacheConnect<jobExtra>().Filter(_extrasFilter).DocumentSet();
        // Pushing the predicate after the pipeline is built gives the Prices pipeline its first
        // filter. This resets any no-cost filter to the job-only predicate.
        _extrasFilter.OnNext(e => e.jobId == jobId);
    }

    /// <summary>
    /// The comparison defaults to CurrentCultureIgnoreCase and is passed to IsListedOnJob when bids
    /// are matched to the job.
    /// </summary>
    private void SetJobBids(Job j, StringComparison comparison = StringComparison.CurrentCultureIgnoreCase)
    {
        if (Repository is null) return;
        JobBids = Repository.CacheDocumentSet<Cards.Documents.bid>(b =>
            BidJobLink.IsListedOnJob(b, j.number, j.Id, j.bidId, comparison));
    }

    /// <summary>
    /// Commits all pending repository changes. Notify runs only after a successful save, and a
    /// failure only shows a snackbar.
    /// </summary>
    public async Task SaveAsync()
    {
        if (Repository is null || Job is null) return;
        await _busy.While(async () =>
        {
            try
            {
                await Repository.SaveChanges();
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error saving: " + ex.Message, Severity.Error);
            }
        });
    }

    // General
    public void ToggleNoCostExtras()
    {
        if (Job is null) return;
        HideNoCostExtras = !HideNoCostExtras;
        // The lambdas read Job when they run, not when they are created, so they follow the
        // current job's Id.
        _extrasFilter.OnNext(HideNoCostExtras
            ? e => e.jobId == Job.Id && e.Price != 0
            : e => e.jobId == Job.Id);
        Notify();
    }

    // Job Extras
    public string GetNextExtraNumber()
    {
        if (Job is null) return "BASE";
        using var allExtras = Repository?.DocumentSet<jobExtra>(e => e.jobId == Job.Id);
        return JobManagerLogic.NextExtraNumber(allExtras);
    }

    /// <summary>
    /// Adds a stored extra and fills it from the form values without any busy wrapper. Scope is
    /// trimmed, the time is dropped from the date, and BidNo is set only when it is not blank. It
    /// returns null when no job is open or AddExtra refuses because the user may not create. The
    /// job price is recalculated before the view is notified.
    /// </summary>
    public jobExtra? CreateJobExtra(
        string scope,
        decimal price,
        decimal fobPrice,
        DateTime dateCreated,
        string jobType,
        string? bidNo,
        bool accepted)
    {
        if (Job is null || Repository is null)
            return null;

        var ex = AddExtra(Job);
        if (ex is null) return null;

        ex.Scope = scope?.Trim() ?? string.Empty;
        ex.Price = price;
        ex.FobPrice = fobPrice;
        ex.DateCreated = dateCreated.Date;
        ex.JobType = jobType ?? string.Empty;
        ex.Accepted = accepted;
        if (!string.IsNullOrWhiteSpace(bidNo))
            ex.BidNo = bidNo.Trim();
        RecalcJobPrice(Job);
        Notify();
        return ex;
    }

    /// <summary>
    /// Checks CanCreate first so that the user gets a warning, and CreateJobExtra would otherwise
    /// return null silently. When the extra has a bid number, it looks up the BidId through the bid
    /// service. A bid that is not found only warns and leaves BidId empty. Any exception makes the
    /// method return null.
    /// </summary>
    public async Task<jobExtra?> CreateJobExtraAsync(
        string scope,
        decimal price,
        decimal fobPrice,
        DateTime dateCreated,
        string jobType,
        string? bidNo,
        bool accepted)
    {
        if (!CanCreate)
        {
            _snackbar.Add("You are not authorized to create job prices.", Severity.Warning);
            return null;
        }

        jobExtra? created = null;
        await _busy.While(async () =>
        {
            try
            {
                created = CreateJobExtra(scope, price, fobPrice, dateCreated, jobType, bidNo, accepted);
                if (created is null)
                    return;

                if (!string.IsNullOrWhiteSpace(created.BidNo))
                {
                    created.BidId = await _bidService.BidId(created.BidNo);
                    if (created.BidId.IsEmpty())
                        _snackbar.Add(
                            $"Bid '{created.BidNo}' was not found; bid link was not set.",
                            Severity.Warning);
                }

                _snackbar.Add($"Created job price {created.Number}.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error creating job price: " + ex.Message, Severity.Error);
                created = null;
            }
        });
        return created;
    }

    /// <summary>
    /// Adds a blank extra without recalculating the job price. It returns null when no job is open
    /// or the user may not create.
    /// </summary>
    public jobExtra? NewJobExtra()
    {
        if (Job is null || Repository is null) return null;
        var ex = AddExtra(Job);
        Notify();
        return ex;
    }

    public jobExtra? NewJobExtra(Cards.Documents.bid b)
    {
        var ex = PrepareJobExtraFromBid(b);
        if (ex is null) return null;
        Notify();
        return ex;
    }

    /// <summary>Appends a JobExtra preloaded from a bid, without committing.</summary>
    public jobExtra? PrepareJobExtraFromBid(Cards.Documents.bid b)
    {
        if (!CanCreate || Job is null || Repository is null) return null;

        var ex = AddExtra(Job);
        if (ex is null) return null;

        ex.BidId = b.Id;
        ex.BidNo = b.number;
        // Prefers the accepted price whenever it is above zero. For example, an AcceptedPrice of 0
        // with a DisplayPrice of 1200 gives 1200.
        ex.Price = b.AcceptedPrice > 0 ? b.AcceptedPrice : b.DisplayPrice;
        ex.Accepted = true;
        if (BidJobLink.EstimatorCopy(b) is { } estimator)
            ex.estimator = estimator;
        ex.JobType = b.jobType;
        // FobPrice is copied only when JobType contains both "FOB" and "Install". The match is
        // case-sensitive.
        if (ex.JobType.NotEmpty() && ex.JobType.Contains("FOB") && ex.JobType.Contains("Install"))
            ex.FobPrice = b.FobPrice;

        // Information Link
        b.jobPriceId = ex.Id;
        b.jobPriceNumber = ex.Number;

        return ex;
    }

    /// <summary>
    /// Starts a staged creation. The extra is already stored in the repository when the staging
    /// view model is returned, so the caller has to finish with ConfirmJobExtraFromBidAsync or
    /// CancelJobExtraFromBid.
    /// </summary>
    public CreateJobFromBidViewModel? BeginJobExtraFromBid(Cards.Documents.bid b)
    {
        if (!CanCreate)
        {
            _snackbar.Add("You are not authorized to create job prices.", Severity.Warning);
            return null;
        }

        var ex = PrepareJobExtraFromBid(b);
        if (ex is null || Repository is null) return null;

        return new CreateJobFromBidViewModel(b, ex, Repository, _locator, _bidService);
    }

    /// <summary>
    /// Sets the scope and recalculates the extra's price. The bid is marked AWARDED and tied to the
    /// extra only when the user may edit bids; otherwise the extra is saved without touching the
    /// bid's status. SaveAsync then commits every pending repository change.
    /// </summary>
    public async Task<jobExtra?> ConfirmJobExtraFromBidAsync(
        Cards.Documents.bid b,
        jobExtra ex,
        string scopeName)
    {
        if (Job is null || Repository is null) return null;

        ex.Scope = scopeName;
        jobEX.RecalcPrice(ex);

        if (CanEditBids)
        {
            b.Status = BidStatus.AWARDED;
            BidJobLink.TieBidToJobPrice(b, Job.Id, Job.number, ex.Id, ex.Number);
        }

        RecalcJobPrice(Job);
        await SaveAsync();
        Notify();
        return ex;
    }

    /// <summary>
    /// Reverts the staged prices first, and does so even when Repository is null. It then deletes
    /// the staged extra, recalculates the job and clears the selection if that extra was selected.
    /// </summary>
    public void CancelJobExtraFromBid(jobExtra ex, CreateJobFromBidViewModel staging)
    {
        staging.RevertStagedPrices();
        if (Repository is null) return; // nothing to delete if we never even appended to it

        Repository.Delete(ex);
        RecalcJobPrice(Job);
        if (SelectedExtra?.Id == ex.Id) SelectedExtra = null;
        Notify();
    }

    /// <summary>
    /// Creates an extra with status Priced, linked to the job by Id and number and dated today,
    /// then stores it. Returns null when there is no repository or the user may not create. The
    /// job's totals are refreshed after numbering.
    /// </summary>
    private jobExtra? AddExtra(Job j)
    {
        if (Repository is null || !CanCreate) return null;
        var ex = new jobExtra();
        ex.SetNewId();
        ex.DateCreated = DateTime.Now.Date;
        ex.jobId = j.Id;
        ex.jobno = j.number;
        ex.Status = JobStatus.Priced;
        Repository.StoreNew(ex);
        // The number is taken from all of the job's extras after the extra is stored.
        using var allExtras = Repository.DocumentSet<jobExtra>(e => e.jobId == j.Id);
        ex.Number = JobManagerLogic.NextExtraNumber(allExtras);
        j.RefreshTotals();
        return ex;
    }

    /// <summary>
    /// Deletes the extra's SOV tree before the extra itself. The lookups by sovId and by jobPriceId
    /// still find their targets while the extra exists.
    /// </summary>
    public void DeleteJobExtra()
    {
        if (Repository is null || SelectedExtra is not { } ex) return;

        DeleteJobExtraSov(ex);

        Repository.Delete(ex);

        RecalcJobPrice(Job);
        SelectedExtra = null;
        Notify();
    }

    /// <summary>
    /// Collects the SOV roots in two ways: the item named by sovId from the locator cache, and
    /// every repository SOV whose jobPriceId is the extra's Id. DistinctBy keeps a root that both
    /// lookups find from being deleted twice.
    /// </summary>
    private void DeleteJobExtraSov(IJobExtra ex)
    {
        if (Repository is null) return;

        var sovs = new List<jobSOV>();

        if (ex.sovId.NotEmpty())
        {
            var direct = _locator.CacheItem<jobSOV>(ex.sovId);
            if (direct is not null)
                sovs.Add(direct);
        }

        sovs.AddRange(Repository.Query<jobSOV>(s => s.jobPriceId == ex.Id));

        foreach (var sov in sovs.DistinctBy(s => s.Id))
            sovEX.DeleteSOVTree(sov, _locator);
    }

    // Job Billings
    public void NewJobBilling()
    {
        if (Repository is null || Job is null) return;
        var b = new jobBilling();
        b.SetNewId();
        b.jobId = Job.Id;
        b.IsManualEntry = true;
        Repository.StoreNew(b);
        Notify();
    }

    /// <summary>
    /// Deletes the selected billing and treats it as failed if Billings still lists it afterwards.
    /// With no selection nothing happens. With a selection but no repository, an error is shown.
    /// </summary>
    public void RemoveJobBilling()
    {
        if (Repository is null || SelectedBilling is null)
        {
            if (SelectedBilling is not null)
                _snackbar.Add($"Could not delete billing {SelectedBilling.InvoiceNumber}.", Severity.Error);
            return;
        }

        var selected = SelectedBilling;
        try
        {
            Repository.Delete(selected);
            // The set is checked after Delete because the delete counts as done only once the
            // billing has left the job's set; only then are the totals recalculated and the
            // selection cleared.
            if (Billings?.Contains(selected) ?? false)
            {
                _snackbar.Add($"Could not delete billing {selected.InvoiceNumber}.", Severity.Error);
                return;
            }

            RecalcJobPrice(Job);
            SelectedBilling = null;
            Notify();
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Could not delete billing {selected.InvoiceNumber}: {ex.Message}", Severity.Error);
        }
    }

    // Job Contracts
    public void NewJobContract()
    {
        // Adds an empty change order for the current job without recalculating the job price.
        if (Repository is null || Job is null) return;
        var cr = new jobChangeOrder();
        cr.SetNewId();
        cr.jobId = Job.Id;
        Repository.StoreNew(cr);
        Notify();
    }

    /// <summary>
    /// Imports a contract PDF through ContractPdfImportWorkflow. Job and Repository are captured
    /// first, so writes during the awaits go to the job that started the import. The Job ==
    /// importJob checks decide whether messages, selection and recalculation still apply to the
    /// page. Exceptions are rethrown to the caller after a fallback message is set.
    /// </summary>
    public async Task ImportContractPdfAsync(byte[] pdf, string fileName)
    {
        var importJob = Job;
        var repository = Repository;
        // Clears the previous message and re-renders before any await, so a stale message does not
        // stay visible during the import.
        ContractImportMessage = null;
        Notify();

        try
        {
            // The throw sits inside the try so that the catch sets the fallback message. With no
            // job open, Job and importJob are both null, so the comparison in the catch holds.
            if (importJob is null || repository is null)
                throw new InvalidOperationException("Open a job before importing a contract PDF.");

            await _busy.While(async () =>
            {
                // The change order Ids loaded here are passed to the workflow as the contracts
                // that already existed before this import.
                var variation = await _jobService.LoadJobBillingStrict(importJob.Id!);
                var existingIds = variation.OfType<jobChangeOrder>().Where(c => c.jobId == importJob.Id)
                    .Select(c => c.Id!).ToArray();
                var importer = _locator.Resolve<ImportChangeOrderService>()
                    ?? throw new InvalidOperationException("The contract import service is not available.");
                var result = await ContractPdfImportWorkflow.ImportAsync(
                    importJob.Id!,
                    importJob.number ?? string.Empty,
                    pdf,
                    fileName,
                    () => importer.ExtractFromContractPdf(importJob.Id!, pdf, fileName),
                    (contract, isNew) =>
                    {
                        // New contracts are stored as new. For an existing contract, every other
                        // contract in the same job with the same CONumber is deleted before it is
                        // stored. For example, two rows numbered 5 collapse into the one being
                        // saved.
                        if (isNew) return repository.StoreNew(contract);
                        if (contract.CONumber.NotEmpty())
                            foreach (var duplicate in repository.Query<jobChangeOrder>(c =>
                                         c.jobId == importJob.Id && c.CONumber == contract.CONumber && c.Id != contract.Id).ToList())
                                repository.Delete(duplicate);
                        // AcceptChanges is called on the stored contract before it is returned to
                        // the workflow.
                        var saved = repository.StoreItem(contract); saved.AcceptChanges(); return saved;
                    },
                    async attachment =>
                    {
                        // A false result from SaveAttachment is turned into an exception, so a
                        // failed upload counts as a failed import.
                        if (!await (_locator.Resolve<IAttachmentService>()
                                ?? throw new InvalidOperationException("The attachment service is not available."))
                            .SaveAttachment(attachment))
                            throw new InvalidOperationException("The contract PDF attachment upload failed.");
                    },
                    existingIds,
                    async () => (await _jobService.LoadJobBillingStrict(importJob.Id!))
                        .OfType<jobChangeOrder>().ToArray());

                // Each workflow error is sent through the locator's error channel before the
                // result is shown.
                foreach (var error in result.Errors)
                    await _locator.SendErrorAsync(error);
                if (Job == importJob)
                {
                    ContractImportMessage = result.Message;
                    // Prefers the instance in ChangeOrders so the grid selection matches a row. It
                    // falls back to the workflow's contract when the set does not hold it yet.
                    SelectedContract = ChangeOrders?.FirstOrDefault(c => c.Id == result.Contract.Id) ?? result.Contract;
                }
            });
            if (Job == importJob)
                await RecalcJobAsync();
        }
        catch
        {
            // The fallback text is used only when the workflow has not already set a message, and
            // throw rethrows the original exception unchanged.
            if (Job == importJob && ContractImportMessage is null)
                ContractImportMessage =
                    "Contract PDF import could not finish. Keep the original PDF, check the error details, and review the Contracts grid before retrying.";
            throw;
        }
        finally
        {
            Notify();
        }
    }

    /// <summary>
    /// Same delete-and-verify rule as RemoveJobBilling. The contract counts as deleted only once
    /// ChangeOrders no longer lists it.
    /// </summary>
    public void RemoveJobContract()
    {
        if (Repository is null || SelectedContract is null)
        {
            if (SelectedContract is not null)
                _snackbar.Add($"Could not delete contract {SelectedContract.CONumber}.", Severity.Error);
            return;
        }

        var selected = SelectedContract;
        try
        {
            Repository.Delete(selected);
            if (ChangeOrders?.Contains(selected) ?? false)
            {
                _snackbar.Add($"Could not delete contract {selected.CONumber}.", Severity.Error);
                return;
            }

            RecalcJobPrice(Job);
            SelectedContract = null;
            Notify();
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Could not delete contract {selected.CONumber}: {ex.Message}", Severity.Error);
        }
    }

    // Job Notes
    public void NewNote()
    {
        // Adds an empty note for the current job. No latest-note refresh runs until the job is
        // recalculated or UpdateLatestNotes is called.
        if (Repository is null || Job is null) return;
        var n = new jobNote();
        n.SetAsNew();
        n.jobId = Job.Id;
        Repository.StoreNew(n);
        Notify();
    }

    // Requirements
     public jobRequirement? NewJobRequirement(JobRequirementType type = default)
    {
        // Job and repository are checked before the create right, so no warning appears while no
        // job is open.
        if (Repository is null || Job is null) return null;

        if (!CanCreate)
        {
            _snackbar.Add("You are not authorized to create job requirements.", Severity.Warning);
            return null;
        }

        // The catalog builds the requirement for the chosen type; the job link is set again and
        // the sort number is one above the current highest.
        var requirement = JobRequirementCatalog.Create(Job.Id!, Job.number!, type);
        requirement.SetAsNew();
        requirement.jobId = Job.Id;
        requirement.jobNumber = Job.number;
        requirement.sortNumber = NextRequirementSort();

        Repository.StoreNew(requirement);
        SelectedRequirement = requirement;
        Notify();
        return requirement;
    }

    /// <summary>
    /// Adds every common requirement type the job does not have yet, using an empty set when
    /// Requirements is unbound. It shows an info message when none are missing.
    /// </summary>
    public void SeedCommonRequirements()
    {
        if (Repository is null || Job is null) return;
        if (!CanCreate)
        {
            _snackbar.Add("You are not authorized to create job requirements.", Severity.Warning);
            return;
        }

        var missing = JobRequirementCatalog.MissingCommon(
            Job.Id!,
            Job.number!,
            Requirements ?? DocumentSet<jobRequirement>.Empty());
        if (missing.Count == 0)
        {
            _snackbar.Add("This job already has the common requirement types.", Severity.Info);
            return;
        }

        // Sort numbers go up by one per added requirement. With a highest sort of 3 and two
        // missing types, they get 4 and 5.
        var sort = NextRequirementSort();
        jobRequirement? firstAdded = null;
        foreach (var requirement in missing)
        {
            requirement.SetAsNew();
            requirement.jobId = Job.Id;
            requirement.jobNumber = Job.number;
            requirement.sortNumber = sort++;
            Repository.StoreNew(requirement);
            firstAdded = requirement;
        }

        // The loop leaves the last stored requirement in firstAdded, so that one becomes selected.
        SelectedRequirement = firstAdded;
        Notify();
    }

    /// <summary>
    /// Adds a requirement, by default the selected one, to the company's standard list. The
    /// selection is updated before the administrator check, so it changes even when the user is
    /// refused.
    /// </summary>
    public async Task AddSelectedRequirementToStandardAsync(JobRequirement? requirement = null)
    {
        var selected = requirement ?? SelectedRequirement;
        if (selected is null)
        {
            _snackbar.Add("Select a requirement first.", Severity.Info);
            return;
        }

        SelectedRequirement = selected;
        if (Cards.Services.IContainerExtensions.CurrentUser(_locator.Current) is not { } currentUser ||
            !userEX.IsAdministrator(currentUser))
        {
            _snackbar.Add("You are not authorized to change standard job requirements.", Severity.Warning);
            return;
        }

        if (Repository is null) return;

        await _busy.While(async () =>
        {
            try
            {
                var standardList = _locator.Resolve<StandardJobRequirementsService>();
                if (standardList is null)
                {
                    _snackbar.Add("Standard Job Requirements is not available.", Severity.Warning);
                    return;
                }

                // The standard list is loaded, bound to the current company and given an item
                // collection, then stored in this job's repository so it can be saved with
                // SaveChanges.
                var standard = await standardList.Load();
                standard.UseCompanyId(_locator.GetCompanyId());
                standard.EnsureItems();

                standard = Repository.StoreItem(standard);
                // A list that already holds duplicates is refused before the add, so the message
                // points at existing entries rather than the new one.
                if (StandardJobRequirementList.HasDuplicates(standard.Items))
                {
                    _snackbar.Add("This list has duplicate requirements. Remove the duplicate type and description before saving.", Severity.Warning);
                    return;
                }

                var result = StandardJobRequirementList.TryAdd(standard.Items, selected);
                // If the add itself produced a duplicate, the last item is removed again and
                // nothing is saved.
                if (result.Added && StandardJobRequirementList.HasDuplicates(standard.Items))
                {
                    standard.Items.RemoveAt(standard.Items.Count - 1);
                    _snackbar.Add("This list has duplicate requirements. Remove the duplicate type and description before saving.", Severity.Warning);
                    return;
                }

                // Only the standard list document is saved here; other pending job edits stay
                // unsaved.
                if (result.Added)
                    await Repository.SaveChanges(new IDocument[] { standard });

                _snackbar.Add(result.Message, result.Added ? Severity.Success : Severity.Info);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Could not save the standard list. " + ex.Message, Severity.Error);
            }
        });
    }

    /// <summary>
    /// Removes a requirement only when it belongs to the current job. The selection is cleared only
    /// if it pointed at the removed requirement.
    /// </summary>
    public void RemoveJobRequirement(JobRequirement? requirement = null)
    {
        var selected = requirement ?? SelectedRequirement;
        if (Repository is null || Job is null || selected is null) return;
        if (selected.jobId != Job.Id) return;

        Repository.Delete(selected);
        if (SelectedRequirement == selected)
            SelectedRequirement = null;
        Notify();
    }

    /// <summary>
    /// Returns one above the highest sort number. Sorts 1, 2 and 5 give 6; no requirements, or no
    /// bound set, give 1.
    /// </summary>
    private double NextRequirementSort() =>
        (Requirements?.Select(r => r.sortNumber).DefaultIfEmpty(0).Max() ?? 0) + 1;

    /// <summary>
    /// Deletes the current note only when it belongs to the open job, then clears CurrentNote.
    /// </summary>
    public void DeleteNote()
    {
        if (Repository is null || Job is null || CurrentNote is null) return;
        if (CurrentNote.jobId != Job.Id) return;
        Repository.Delete(CurrentNote);
        CurrentNote = null;
        Notify();
    }

    // Job Bids
    public async Task<Cards.Documents.bid?> CreateBidAsync()
    {
        if (Repository is null || Job is null)
            return null;

        if (!BidSaveAuthorization.MaySave(Cards.Services.IContainerExtensions.CurrentUser(_locator.Current)))
        {
            _snackbar.Add("You are not authorized to save bids.", Severity.Warning);
            return null;
        }

        _busy.SetBusy();
        try
        {
            var blankBid = await _bidService.GetNewBid();
            if (blankBid is null)
                return null;

            blankBid.name = Job.name;
            blankBid.customer = Job.customer;
            blankBid.Contact = Job.Contact;
            blankBid.extraforjobId = Job.Id;
            Job.address?.CopyTo(blankBid);
            blankBid.Status = BidStatus.NEW;
            blankBid.date = DateTime.Now;

            // The new bid is linked to the job, not as its primary bid.
            BidJobLink.LinkBidToJob(blankBid, Job.Id, Job.number);

            // SaveDocument returns a pair whose second item is the saved bid. Default rates are
            // set on that bid before it is stored in the repository.
            var saved = (await _bidService.SaveDocument(blankBid)).Item2;
            await bidEX.SetDefaultRates(saved, _locator);
            var created = Repository.StoreItem(saved);
            Notify();
            return created;
        }
        catch (Exception ex)
        {
            _snackbar.Add("Error creating bid: " + ex.Message, Severity.Error);
            return null;
        }
        finally
        {
            _busy.SetIdle();
        }
    }

    /// <summary>
    /// Runs only for a selected extra with neither BidId nor BidNo, so an extra never gets a second
    /// bid this way. The tie to the extra is made after the bid service save, on the bid stored in
    /// the repository.
    /// </summary>
    public async Task CreateBidFromExtraAsync()
    {
        if (Job is null || SelectedExtra is not { } ex)
            return;
        if (ex.BidId.NotEmpty() || ex.BidNo.NotEmpty())
            return;

        var created = await CreateBidAsync();
        if (created is null)
            return;

        ex.BidId = created.Id;
        ex.BidNo = created.number;
        BidJobLink.TieBidToJobPrice(created, Job.Id, Job.number, ex.Id, ex.Number);
        Notify();
    }

    // Loads bids for the selected job and its extras
    public async Task LoadJobBidsAsync()
    {
        if (Repository is null || Job is null || !CanViewBids)
            return;

        await _busy.While(async () =>
        {
            try
            {
                var bidNos = Prices
                    ?.Select(e => e.BidNo) ?? Enumerable.Empty<string>();

                var jobBids = await _bidService.JobBids(Job.Id!, Job.number!, bidNos);
                Repository.StoreItems<Cards.Documents.bid>(jobBids);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error loading job bids: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    /// <summary>
    /// Resolves BidId before loading, so an extra holding only a bid number still finds its bid. No
    /// busy wrapper or error handling is used.
    /// </summary>
    public async Task<Cards.Documents.bid?> LoadBidAsync(IJobExtra ex)
    {
        if (Repository is null)
            return null;
        await VerifyBidId(ex);
        var bid = await _jobService.LoadBid(ex);
        return bid is null ? null : Repository.StoreItem(bid);
    }

    /// <summary>
    /// Replaces the extra's prices with the repository's stored copies of its bid's prices. Any
    /// failure shows a snackbar and the extra stays unchanged.
    /// </summary>
    public async Task LoadBidPricesAsync(IJobExtra ex)
    {
        if (Repository is null)
            return;

        await _busy.While(async () =>
        {
            try
            {
                await VerifyBidId(ex);
                var bidPrices = await _jobService.LoadBidPrices(ex);
                var repositoryPrices = Repository.StoreItems(bidPrices)!;
                jobEX.UpdatePrices(ex, repositoryPrices);
            }
            catch (Exception ex1)
            {
                _snackbar.Add("Error loading bid prices: " + ex1.Message, Severity.Error);
            }
        });
        Notify();
    }

    /// <summary>Loads a bid's prices into the store with calculated job types resolved,
    /// without replacing any existing job extra rows.</summary>
    public async Task<IReadOnlyList<bidPrice>> PreviewBidPricesAsync(string bidNo)
    {
        if (Repository is null || string.IsNullOrWhiteSpace(bidNo))
            return Array.Empty<bidPrice>();

        // The probe extra carries only BidNo, so VerifyBidId can fill its BidId. It is never
        // stored, and no real extra is touched.
        var probe = new jobExtra { BidNo = bidNo };
        await VerifyBidId(probe);
        var raw = (await _jobService.LoadBidPrices(probe)).ToList();
        foreach (var price in raw)
            JobExtraPriceEX.EnsureCalculatedJobType(price, _locator);

        return Repository.StoreItems(raw).ToList();
    }

    public async Task UpdateEstimatorAsync(IJobExtra ex)
    {
        // Copies the bid's estimator with a with expression, so the extra does not share the bid's
        // record instance.
        if (await LoadBidAsync(ex) is { } bid && bid.estimator is { } userLink)
        {
            ex.estimator = userLink with { };
            Notify();
        }
    }

    public void RecalcJobExtra(jobExtra jex, jobExtraPrice bp)
    {
        // Starts RecalcJobExtraAsync without awaiting it, so this returns before the recalculation
        // has finished.
        RecalcJobExtraAsync(jex, bp);
    }

    /// <summary>
    /// Refreshes one extra from its bid and then recalculates it, its SOV and the whole job. A
    /// failure while loading bid prices is only a warning, so the recalculation still runs on the
    /// existing prices. Notify runs at the end of the busy block even after an error.
    /// </summary>
    public Task RecalcJobExtraAsync(jobExtra jex, jobExtraPrice bp)
    {
        return _busy.While(async () =>
        {
            try
            {
                try
                {
                    await VerifyBidId(jex);
                    if (Repository is not null)
                    {
                        var rawBidPrices = (await _jobService.LoadBidPrices(jex)).ToList();
                        // When the bid returns no prices, the extra's current prices are left as
                        // they are.
                        if (rawBidPrices.Count > 0)
                        {
                            // EnsureCalculatedJobType runs on the loaded prices and again on the
                            // instances StoreItems returns, so both the loaded and the stored
                            // copies have their job type resolved.
                            foreach (var bidPrice in rawBidPrices)
                                JobExtraPriceEX.EnsureCalculatedJobType(bidPrice, _locator);

                            var resolvedPrices = Repository
                                .StoreItems(rawBidPrices)
                                .Cast<bidPrice>()
                                .ToList();
                            foreach (var bidPrice in resolvedPrices)
                                JobExtraPriceEX.EnsureCalculatedJobType(bidPrice, _locator);

                            jobEX.UpdatePrices(jex, resolvedPrices);
                        }
                    }
                }
                catch (Exception loadEx)
                {
                    _snackbar.Add("Error loading bid prices: " + loadEx.Message, Severity.Warning);
                }

                // The extra's price, job type, accepted flag and percent complete are updated
                // before its SOV is refreshed. The job-level reload, calculator and price
                // recalculation come afterwards.
                jobEX.RecalcPrice(jex);
                jobEX.RefreshJobType(jex);
                jobEX.SyncAcceptedFromPrices(jex, _locator);
                jobEX.RecalcPercentComplete(jex, _locator);
                await RefreshSOVAsync(jex, bp);

                var j = Job;
                if (j is not null)
                {
                    jobEX.ReloadAndRecalc(j, _locator);

                    if (_calculator is { } calc)
                        await calc.Process(j);
                }

                RecalcJobPrice(Job);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error updating SOV: " + ex.Message, Severity.Error);
            }
            Notify();
        });
    }

    /// <summary>
    /// Brings the SOV in line with a single price. If the hierarchy for an ACCEPTED or CREDIT price
    /// cannot be loaded, the existing SOV is left alone. Every other price type has its SOV price
    /// tree deleted, and the takeoff is told about the parent.
    /// </summary>
    private async Task RefreshSOVAsync(IJobExtra jex, jobExtraPrice bp)
    {
        if (Repository is null) return;

        // ACCEPTED and CREDIT prices rebuild their SOV from the loaded bid price hierarchy. The last
        // argument of UpdateSOV is true only for CREDIT.
        if (bp.PriceType == ExtraPriceType.ACCEPTED)
        {
            if (await LoadBidPriceHierarchyAsync(bp) is { } bidHierarchy)
                jobEX.UpdateSOV(jex, bidHierarchy, Repository, false);
        }
        else if (bp.PriceType == ExtraPriceType.CREDIT)
        {
            if (await LoadBidPriceHierarchyAsync(bp) is { } customHierarchy)
                jobEX.UpdateSOV(jex, customHierarchy, Repository, true);
        }
        else
        {
            if (sovEX.GetSOVPrice(bp, Repository) is { } priceToRemove)
            {
                // Takes the SOV parent of the price when it has one, and otherwise the extra's own
                // SOV, so the takeoff refreshes the right node.
                var parentSov = SOV_EX.Parent(priceToRemove, _locator) as ISOV ?? sovEX.SOV(jex, _locator);
                sovEX.DeleteSOVTree(priceToRemove, _locator);
                _sovTakeoff.NotifyStructureChanged(parentSov);
            }
        }

        // Whatever SOV price remains for the price takes its RoundPrice, and the takeoff is
        // notified about that node.
        if (sovEX.GetSOVPrice(bp, Repository) is { } sovPrice)
        {
            sovPrice.RoundPrice = bp.RoundPrice;
            _sovTakeoff.NotifyStructureChanged(sovPrice);
        }
    }

    /// <summary>
    /// Stores every document the bid service returns and keeps the last bidPrice among them. If
    /// documents came back but none of them was a bidPrice, it loads the price by id. An empty
    /// result returns null without that second call.
    /// </summary>
    private async Task<bidPrice?> LoadBidPriceHierarchyAsync(jobExtraPrice bp)
    {
        if (Repository is null) return null;

        var returned = (await _bidService.LoadBidPrice(bp.bidPriceId)).ToList();
        bidPrice? loaded = null;
        foreach (var item in returned)
        {
            Repository.StoreDocument(item);
            if (item is bidPrice price) loaded = price;
        }

        if (returned.Any() && loaded is null)
        {
            loaded = await _bidService.LoadAsync<bidPrice>(bp.bidPriceId);
            if (loaded is not null) Repository.StoreDocument(loaded);
        }

        return loaded;
    }

    /// <summary>
    /// Prefers a bid already in the repository whose number equals BidNo and copies its Id. Only
    /// when none is found, or BidNo is empty, does it ask the job service.
    /// </summary>
    private async Task VerifyBidId(IJobExtra ex)
    {
        if (Repository is null)
            return;

        if (ex.BidNo.NotEmpty())
        {
            var local = Repository.Query<Cards.Documents.bid>(b => b.number == ex.BidNo).FirstOrDefault();
            if (local is not null)
            {
                ex.BidId = local.Id;
                return;
            }
        }

        await _jobService.VerifyBidId(ex);
    }

    // Work Orders
    public void ReloadJobWorkOrders()
    {
        _workOrdersLoaded = false;
        _ = LoadJobWorkOrdersAsync();
    }

    /// <summary>
    /// Work orders are found by a search on the job number. The flag is set only after success, so
    /// a failed load runs again on the next call. The purchase and shipper loads below work the
    /// same way.
    /// </summary>
    public async Task LoadJobWorkOrdersAsync()
    {
        if (Job is null || _workOrdersLoaded) return;
        await _busy.While(async () =>
        {
            try
            {
                var results = await _searchService.Search(Job.number!, new SearchTypes { WOs = true });
                WorkOrders = results.SafeConvert<workorder>().Items.ToList<workorder>();
                _workOrdersLoaded = true;
            }
            catch (Exception ex) { _snackbar.Add("Error loading work orders: " + ex.Message, Severity.Error); }
        });
        Notify();
    }

    // Purchase Orders
    public void ReloadJobPurchases()
    {
        _purchasesLoaded = false;
        _ = LoadJobPurchasesAsync();
    }

    public async Task LoadJobPurchasesAsync()
    {
        if (Job is null || _purchasesLoaded) return;
        await _busy.While(async () =>
        {
            try
            {
                var results = await _searchService.Search(Job.number!, new SearchTypes { POs = true });
                Purchases = results.SafeConvert<purchaseorder>().Items.ToList<purchaseorder>();
                _purchasesLoaded = true;
            }
            catch (Exception ex) { _snackbar.Add("Error loading purchases: " + ex.Message, Severity.Error); }
        });
        Notify();
    }

    // Shippers
    public void ReloadJobShippers()
    {
        _shippersLoaded = false;
        _ = LoadJobShippersAsync();
    }

    public async Task LoadJobShippersAsync()
    {
        if (Job is null || _shippersLoaded) return;
        await _busy.While(async () =>
        {
            try
            {
                var results = await _searchService.Search(Job.number!, new SearchTypes { Shippers = true });
                Shippers = results.SafeConvert<shipper>().Items.ToList<shipper>();
                _shippersLoaded = true;
            }
            catch (Exception ex) { _snackbar.Add("Error loading shippers: " + ex.Message, Severity.Error); }
        });
        Notify();
    }

    // SOV
    public void ReloadJobSov()
    {
        _sovLoaded = false;
        _ = LoadJobSovAsync();
    }

    /// <summary>
    /// Needs the repository, because the SOV documents are stored there rather than kept in a list.
    /// A failure leaves the flag false, and Notify still runs.
    /// </summary>
    public async Task LoadJobSovAsync()
    {
        if (Repository is null || Job is null || _sovLoaded) return;
        await _busy.While(async () =>
        {
            try
            {
                foreach (var item in await _jobService.LoadJobSOV(Job.Id!))
                    Repository.StoreDocument(item);
                _sovLoaded = true;
            }
            catch (Exception ex) { _snackbar.Add("Error loading SOV: " + ex.Message, Severity.Error); return; }
        });
        Notify();
    }

    // Labor
    public void ReloadJobLabor()
    {
        _laborLoaded = false;
        _ = LoadJobLaborAsync();
    }

    /// <summary>
    /// Loads the labor rows for the job number into Labor; the first argument to LoadJobLabor is
    /// null.
    /// </summary>
    public async Task LoadJobLaborAsync()
    {
        if (Repository is null || Job is null || _laborLoaded) return;
        await _busy.While(async () =>
        {
            try
            {
                Labor = (await _laborService.LoadJobLabor(null, job: Job.number!)).ToList();
                _laborLoaded = true;
            }
            catch (Exception ex) { _snackbar.Add("Error loading labor: " + ex.Message, Severity.Error); return; }
        });
        Notify();
    }

    // Hours
    public async Task UpdateJobHoursAsync()
    {
        if (Job is null) return;
        var jobHours = await _hoursService.GetHoursByPrice(Job.number!, DateTime.Now);
        var hoursByJob = TranslateJobKey(jobHours.HoursByJob);

        using var prices = ServicesJob.Extras(Job, _locator);
        foreach (var price in prices)
        {
            if (price.sovId.NotEmpty())
            {
                var sovItem = _locator.CacheItem<jobSOV>(price.sovId);
                if (sovItem is not null)
                    sovItem.ActiveHours = hoursByJob.SafeGet(price.Number);
            }
        }
        Notify();
    }

    /// <summary>
    /// Stores the job's total active hours as of now on the job document, without any busy wrapper.
    /// </summary>
    public async Task UpdateTotalJobHoursAsync()
    {
        if (Job is null) return;
        Job.ActiveHours = await _hoursService.GetHours(Job.number!, DateTime.Now);
        Notify();
    }

    /// <summary>
    /// Maps an hours key to an extra number. A key without "x", in any case, maps to "BASE"; any
    /// other key is parsed with JobNo.parse, and its dbExtra is upper-cased.
    /// </summary>
    private static string TranslateJobNumber(string num) =>
        num.Contains("x", StringComparison.OrdinalIgnoreCase)
            ? JobNo.parse(num).dbExtra.ToUpper()
            : "BASE";

    /// <summary>
    /// If two keys translate to the same extra number, the later entry overwrites the earlier one.
    /// </summary>
    private static Dictionary<string, JobHoursSummary> TranslateJobKey(
        Dictionary<string, JobHoursSummary> hours)
    {
        var result = new Dictionary<string, JobHoursSummary>();
        foreach (var kvp in hours)
            result[TranslateJobNumber(kvp.Key)] = kvp.Value;
        return result;
    }

    // Copy
    public Task CopyJobIdAsync() =>
        Job is not null ? _clipboard.CopyToClipboardAsync(Job.Id!) : Task.CompletedTask;

    public Task CopyJobInfoAsync() =>
        Job is not null && ServicesJob.GetJobInfo(Job) is { } info && info.NotEmpty()
            ? _clipboard.CopyToClipboardAsync(info)
            : Task.CompletedTask;

    // Customer
    public void UpdateCustomer()
    {
        if (Job is not null)
            ServicesJob.UpdateCustomer(Job, _locator);
        Notify();
    }

    // Contacts
    public void NewJobContact()
    {
        if (Job is null) return;
        Job.Contacts.Add(new contactLink());
        Notify();
    }

    /// <summary>
    /// Reports failure when Remove does not find the selected link in the job's list. With nothing
    /// selected it returns quietly.
    /// </summary>
    public void RemoveJobContact()
    {
        if (Job is null || SelectedContact is null)
        {
            if (SelectedContact is not null)
                _snackbar.Add($"Could not delete contact {SelectedContact.Name}.", Severity.Error);
            return;
        }

        var selected = SelectedContact;
        if (!Job.Contacts.Remove(selected))
        {
            _snackbar.Add($"Could not delete contact {selected.Name}.", Severity.Error);
            return;
        }

        SelectedContact = null;
        Notify();
    }

    // Totals
    public void RecalcJobTotals()
    {
        RecalcJobPrice(Job);
        Notify();
    }

    /// <summary>
    /// Makes sure the SOV is loaded, which uses its own busy block, before running the calculator
    /// and the job price recalculation.
    /// </summary>
    public async Task RecalcJobAsync()
    {
        if (Job is null) return;
        await LoadJobSovAsync();
        await _busy.While(async () =>
        {
            if (_calculator is { } calc && Job is not null)
                await calc.Process(Job);
            RecalcJobPrice(Job);
        });
        Notify();
    }

    /// <summary>
    /// Loads the SOV if needed and recalculates the job price without the calculator and without a
    /// busy wrapper. With no job open, both calls do nothing.
    /// </summary>
    public async Task HardRecalcJobPriceAsync()
    {        
        await LoadJobSovAsync();
        RecalcJobPrice(Job);
        Notify();
    }

    public void UpdateLatestNotes()
    {
        UpdateLatestNotesFor(Job);
        Notify();
    }

    // --- Teams folders ---

    private readonly TeamsGraphService? _teamsGraph;

    public bool HasTeamsChannel => Job?.TeamChannelId.NotEmpty() == true;
    public string? TeamsChannelName => Job?.TeamChannelName;

    /// <summary>
    /// Needs both the team Id and the channel Id on the job. It reports how many folders were
    /// created, or that all of them already existed. A failed result or an exception shows a
    /// warning rather than an error.
    /// </summary>
    public async Task EnsureStandardJobFoldersAsync()
    {
        if (_teamsGraph is null || Job is null)
            return;

        if (Job.TeamId.IsEmpty() || Job.TeamChannelId.IsEmpty())
        {
            _snackbar.Add("This job has no Teams channel yet.", Severity.Info);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                var savedFolders = await JobTeamsChannelService.LoadSavedFoldersAsync(_locator);
                var result = await _teamsGraph.EnsureStandardJobFolders(
                    Job.TeamId!,
                    Job.TeamChannelId!,
                    savedFolders);

                if (result.Success)
                {
                    var created = result.CreatedFolders?.Length ?? 0;
                    _snackbar.Add(
                        created > 0
                            ? $"Created {created} folders in the job channel"
                            : "Job channel folders are already in place",
                        Severity.Success);
                }
                else
                {
                    _snackbar.Add(result.Message ?? "Could not create the job channel folders.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error ensuring Teams folders: " + ex.Message, Severity.Warning);
            }
        });
    }

    /// <summary>
    /// Opens the stored channel when both Ids are set. Otherwise it looks the channel up by job
    /// number and writes its Id, name and team onto the job document before opening it. If GetTeam
    /// returns null, TeamId keeps its previous value.
    /// </summary>
    public async Task OpenTeamsChannelAsync()
    {
        if (_teamsGraph is null || Job is null) return;

        if (Job.TeamChannelId.NotEmpty() && Job.TeamId.NotEmpty())
        {
            await _teamsGraph.OpenChannel(Job.TeamId!, Job.TeamChannelId!);
        }
        else
        {
            var channel = await _teamsGraph.LookupChannel(Job.number!);
            if (channel is not null && channel.Id.NotEmpty())
            {
                Job.TeamChannelId = channel.Id;
                Job.TeamChannelName = channel.DisplayName;
                var team = await _teamsGraph.GetTeam(channel);
                if (team is not null)
                    Job.TeamId = team.Id;
                await _teamsGraph.OpenChannel(Job.TeamId!, Job.TeamChannelId!);
            }
            else
                _snackbar.Add("No Teams channel found for this job yet.", Severity.Info);
        }

        Notify();
    }

    /// <summary>
    /// Success is judged by whether the job has a channel Id after the call, not by
    /// result.Succeeded. A result that carries a warning is shown at warning severity.
    /// </summary>
    public async Task<bool> CreateTeamsChannelForCurrentJobAsync(string? proposedChannelName = null)
    {
        if (_teamsGraph is null || Job is null)
        {
            _snackbar.Add("Teams integration is not available in this environment.", Severity.Warning);
            return false;
        }

        await _busy.While(async () =>
        {
            try
            {
                var jobService = new JobTeamsChannelService(_teamsGraph);
                var result = await jobService.CreateForJobAsync(Job, new TeamsChannelCreateRequest
                {
                    ChannelName = proposedChannelName,
                    CustomerDisplayName = TeamsChannelLogic.CustomerDisplayName(Job)
                });

                if (result.Succeeded)
                {
                    var message = result.Warning ?? $"Teams channel created: {result.Channel?.DisplayName}";
                    _snackbar.Add(message, result.Warning is null ? Severity.Success : Severity.Warning);
                }
                else
                {
                    _snackbar.Add(result.Error ?? "Failed to create Teams channel.", Severity.Error);
                }
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error creating Teams channel: " + ex.Message, Severity.Error);
            }
        });

        Notify();
        return Job.TeamChannelId.NotEmpty();
    }

    /// <summary>
    /// Starts the fill without awaiting it. The async part has no busy wrapper and no error
    /// handling.
    /// </summary>
    public void FillInfoFromBasePrice()
    {
        if (Job is null) return;
        _ = FillInfoFromBasePriceAsync();
    }

    /// <summary>
    /// Uses the job's base price extra to load its bid, then fills the job information from that
    /// bid. When there is no base price or no bid, nothing changes.
    /// </summary>
    private async Task FillInfoFromBasePriceAsync()
    {
        if (Job is null) return;
        if (ServicesJob.GetBasePrice(Job, _locator) is { } base_
            && await _jobService.LoadBid(base_) is { } bid)
        {
            ServicesJob.FillJobInfo(Job, bid);
            Notify();
        }
    }

    // SUBMITTALS

    public string? PendingSubmittalId { get; set; }

    /// <summary>
    /// The same rule as CanSave but without the busy check.
    /// </summary>
    public bool CanEditSubmittals =>
        Cards.Services.IContainerExtensions.CurrentUser(_locator.Current) is { } currentUser && CardsAuthorization.IsEditAuthorized(currentUser, "Jobs");

    /// <summary>
    /// A new submittal uses the create right and an existing one the edit right. The siblings
    /// delegate reads Submittals when called, so the dialog always sees the current set.
    /// </summary>
    public JobSubmittalDialogViewModel? CreateSubmittalDialog(jobSubmittal? existing)
    {
        if (Repository is null || Job is null)
            return null;

        return new JobSubmittalDialogViewModel(
            Repository,
            _locator,
            Job,
            existing,
            canEdit: existing is null ? CanCreate : CanEditSubmittals,
            siblings: () => Submittals ?? Enumerable.Empty<jobSubmittal>());
    }

    /// <summary>
    /// Reuses the billing payload but stores only the submittals of this job; every other document
    /// in the payload is ignored.
    /// </summary>
    public async Task ReloadSubmittalsAsync()
    {
        if (Job is null || Repository is null)
            return;

        await _busy.While(async () =>
        {
            try
            {
                var payload = await _jobService.LoadJobBilling(Job.Id!);
                Repository.StoreItems(payload.OfType<jobSubmittal>().Where(s => s.jobId == Job.Id).ToList());
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error loading submittals: " + ex.Message, Severity.Error);
            }
        });

        Notify();
    }

    /// <summary>
    /// Iterates a snapshot of the selection, because deleting can change the passed sequence when
    /// it is the Submittals set itself. Each failure is reported on its own, and the loop goes on
    /// with the rest.
    /// </summary>
    public void DeleteSubmittals(IEnumerable<jobSubmittal> sel)
    {
        if (Repository is null)
        {
            _snackbar.Add("Could not delete submittals.", Severity.Error);
            return;
        }

        foreach (var sm in sel.ToList())
        {
            try
            {
                Repository.Delete(sm);
                if (Submittals?.Contains(sm) ?? false)
                    _snackbar.Add($"Could not delete submittal {sm.number}.", Severity.Error);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Could not delete submittal {sm.number}: {ex.Message}", Severity.Error);
            }
        }
        
        Notify();
    }

    // IShellCloseable
    bool IShellCloseable.HasUnsavedChanges => ShellDocumentClose.HasUnsavedChanges(Repository);
    /// <summary>
    /// Shows, for example, "Job Info: 1234" for a job numbered 1234, and "Job" when no job is open
    /// or its number is blank.
    /// </summary>
    string IShellCloseable.DisplayName =>
        Job is not null && !string.IsNullOrWhiteSpace(Job.number) ? $"Job Info: {Job.number}" : "Job";
    Task<bool> IShellCloseable.SaveAsync() =>
        ShellDocumentClose.SaveAsync(Repository, SaveAsync);
    void IShellCloseable.DiscardChanges() { }

    /// <summary>
    /// Unhooks from the busy service first, so a busy change during disposal cannot raise OnChange.
    /// The sets and the filter subject are disposed afterwards.
    /// </summary>
    public void Dispose()
    {
        _busy.OnChange -= Notify;
        Prices?.Dispose();
        Billings?.Dispose();
        Notes?.Dispose();
        Requirements?.Dispose();
        ChangeOrders?.Dispose();
        Submittals?.Dispose();
        JobBids?.Dispose();
        _extrasFilter.Dispose();
    }

}
