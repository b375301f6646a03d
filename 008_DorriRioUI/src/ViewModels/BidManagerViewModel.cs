using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using DateRange = Cards.Documents.DateRange;
using static System.String;

namespace Dorririo.UI.ViewModels;

public class BidManagerViewModel : IDisposable, IShellCloseable
{
    private readonly BidFunctionService _bidService;
    private readonly BusinessFunctionService _customerService;
    private readonly JobFunctionService _jobService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private Func<Task<FocusedCommitOutcome>>? _commitEdit;

    /// <summary>The single change signal. Raised after searches, filtering, saves, deletes and busy transitions.</summary>
    public event Action? OnChange;

    private List<bid> _allBids = new();

    private List<bid> _filteredBids = new();

    public BidManagerViewModel(
        BidFunctionService bidService,
        BusinessFunctionService customerService,
        JobFunctionService jobService,
        BusyService busy,
        ISnackbar snackbar, ILocator locator)
    {
        _bidService = bidService;
        _customerService = customerService;
        _jobService = jobService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // The subscription lets busy transitions refresh the view. Dispose removes it so the
        // shared BusyService does not keep this view model alive.
        _busy.OnChange += Notify;
    }

    /// <summary>The service/repository locator.</summary>
    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    /// <summary>May the current user save edits to bids, per the configured save policy.</summary>
    public bool CanSave => ManagerSaveLogic.CanEditBids(_locator);

    // Bids is a getter over _filteredBids (no setter).
    public List<bid> Bids => _filteredBids;

    public bid? SelectedBid { get; set; }

    public BidStatus? StatusFilter { get; set; }

    public DateTime? BidDateStart { get; set; }

    public DateTime? BidDateEnd { get; set; }

    /// <summary>Sum of the visible bids' displayed price, for report exports.</summary>
    public decimal BidsSumTotal => _filteredBids.Sum(b => b.DisplayPrice);

    /// <summary>Resets the filters and searches bids to populate the table.</summary>
    public virtual async Task LoadAsync()
    {
        ResetFiltersToDefault();
        await SearchAsync();
    }

    public string SearchText { get; set; } = string.Empty;

    public bool Active { get; set; } = true;

    public string BidNumberFilter { get; set; } = Empty;

    public string CustomerFilter { get; set; } = Empty;

    public string JobNameFilter { get; set; } = Empty;

    public string AddressFilter { get; set; } = Empty;

    public string EstimatorFilter { get; set; } = Empty;

    public string ActiveDaysFilter { get; set; } = Empty;

    public static IEnumerable<BidStatusItem> BidStatusItems { get; } = new BidStatusList();

    /// <summary>
    /// Opens the company-to-bid map.
    /// </summary>
    /// <param name="bid">Selected bid.</param>
    public void OpenMap(bid bid)
    {
        if (bid?.address is null) { return; }
        Maps()?.OpenMap(bid.address);
    }

    /// <summary>
    /// Opens the distance map, resolving the company's address on demand.
    /// </summary>
    /// <param name="bid">Selected bid.</param>
    public async Task OpenMapDistanceAsync(bid bid)
    {
        if (bid?.address is null) { return; }

        try
        {
            var company = await _locator.GetCompany();
            // The company's address is cloned, so the map service works with its own copy. A
            // company without an address opens no map and shows no message.
            var from = company?.CloneAddress();
            if (from is null)
            {
                return;
            }

            Maps()?.OpenMapDistance(from, bid.address);
        }
        catch (Exception)
        {
            // Only lookups that throw reach the snackbar. A missing map service is skipped
            // silently.
            _snackbar.Add("Could not open the map.", Severity.Warning);
        }
    }

    /// <summary>
    /// Opens the bid-to-city-hall map.
    /// </summary>
    /// <param name="bid">Selected bid.</param>
    public void OpenMapCityHall(bid bid)
    {
        if (bid?.address is null) { return; }
        Maps()?.OpenMapCityHall(bid.address);
    }

    /// <summary>
    /// This returns null when MapService is not registered, and the map calls then do nothing.
    /// </summary>
    private MapService? Maps() => _locator.Current.GetService(typeof(MapService)) as MapService;

    /// <summary>
    /// Searches for bids with the current filters.
    /// </summary>
    public async Task SearchAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var query = BuildQueryParameters();
                var items = await _bidService.FindBids(query);

                // StoreItems runs the results through the shared repository before sorting. Own
                // must follow, otherwise the loaded bids would not count toward HasChanges or
                // Discard.
                _allBids = _locator.Repository().StoreItems(items)
                    .OrderByDescending(b => b.date)
                    .ToList();
                // The ids are recorded before ApplyFilter raises OnChange, so listeners already
                // see the new bids as owned.
                Own(_allBids);
                ApplyFilter();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading bids: {ex.Message}", Severity.Error);
            }
        });
    }

    /// <summary>Builds the search criteria from the bound filter state.</summary>
    public BidQueryParameters BuildQueryParameters()
    {
        var query = new BidQueryParameters
        {
            Active = Active,
            Number = BidNumberFilter,
            Customer = CustomerFilter,
            Name = JobNameFilter,
            Address = AddressFilter,
            Estimator = EstimatorFilter,
            Status = StatusFilter
        };

        // Text that is not a whole number, or is empty, leaves ActiveDays unset rather than
        // failing the search.
        if (int.TryParse(ActiveDaysFilter, out var activeDays))
        {
            query.ActiveDays = activeDays;
        }

        // A lone end date gives a range with a null Start and the given End. A lone start date
        // gives a single-day range.
        if (BidDateStart is not null || BidDateEnd is not null)
        {
            // Without an end date the range ends on the start date.
            query.Date = new DateRange
            {
                Start = BidDateStart,
                End = BidDateEnd ?? BidDateStart
            };
        }

        return query;
    }

    /// <summary>
    /// Applies the search-box text to the loaded bids.
    /// </summary>
    public void ApplyFilter()
    {
        IEnumerable<bid> source = _allBids;

        if (!IsNullOrWhiteSpace(SearchText))
        {
            // The term is trimmed and matched case-insensitively as a substring against any of the
            // listed fields. Null fields never match. For example, " AB " matches the number
            // "ab-12".
            var term = SearchText.Trim().ToLowerInvariant();
            source = source.Where(b =>
                b.number?.ToLowerInvariant().Contains(term) == true ||
                b.jobNumber?.ToLowerInvariant().Contains(term) == true ||
                b.jobLinksCaption?.ToLowerInvariant().Contains(term) == true ||
                b.altnumber?.ToLowerInvariant().Contains(term) == true ||
                b.name?.ToLowerInvariant().Contains(term) == true ||
                b.customer?.Name?.ToLowerInvariant().Contains(term) == true ||
                b.estimator?.DisplayName?.ToLowerInvariant().Contains(term) == true ||
                b.address?.SingleLine?.ToLowerInvariant().Contains(term) == true);
        }

        _filteredBids = source.ToList();
        Notify();
    }

    /// <summary>Resets every filter back to its default.</summary>
    public virtual void ResetFiltersToDefault()
    {
        Active = true;
        BidNumberFilter = Empty;
        CustomerFilter = Empty;
        JobNameFilter = Empty;
        AddressFilter = Empty;
        EstimatorFilter = Empty;
        ActiveDaysFilter = Empty;
        StatusFilter = null;
        BidDateStart = null;
        BidDateEnd = null;
    }

    /// <summary>
    /// Creates a new bid, saves it, and returns it for the page to open for editing. The new bid is added to the
    /// loaded list directly rather than re-running a search.
    /// </summary>
    public async Task<bid?> CreateBidAsync()
    {
        var user = _locator.Current.CurrentUser();
        // Creating a bid needs create rights on Bids and save rights on bids. Either refusal
        // returns null before anything is saved.
        if (user is null || !CardsAuthorization.IsCreateAuthorized(user, "Bids") || !BidSaveAuthorization.MaySave(user))
        {
            _snackbar.Add("You are not authorized to save bids.", Severity.Warning);
            return null;
        }

        bid? created = null;
        await _busy.While(async () =>
        {
            try
            {
                var bid = await _bidService.GetNewBid();
                // The date and received stamps use local time.
                bid.date = DateTime.Now;
                bid.Received = DateTime.Now;
                await bid.SetDefaultRates(_locator);

                await _bidService.SaveDocument(bid);

                // The new bid goes to the front, which matches the newest-first order of a search,
                // and is registered as owned. ApplyFilter then decides whether the current search
                // text shows it.
                _allBids.Insert(0, bid);
                Own(new[] { bid });
                ApplyFilter();
                _snackbar.Add($"Created bid {bid.number}.", Severity.Success);
                created = bid;
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error creating bid: {ex.Message}", Severity.Error);
            }
        });

        return created;
    }

    /// <summary>Deletes each bid through the service and drops it from the loaded lists.</summary>
    public async Task DeleteSelectedBidsAsync(IEnumerable<bid> bidsToDelete)
    {
        // A null or empty list returns before the busy indicator is shown.
        if (bidsToDelete == null || !bidsToDelete.Any())
        {
            return;
        }

        await _busy.While(async () =>
        {
            // The list is copied first because Remove changes the lists while they are being
            // enumerated, and bidsToDelete may be one of them. One failed bid is reported in the
            // snackbar and the loop moves on to the rest.
            foreach (var bid in bidsToDelete.ToList())
            {
                try
                {
                    if (await _bidService.DeleteBid(bid))
                    {
                        // Deleted bids leave the loaded lists, but their ids stay in the owned
                        // set.
                        _allBids.Remove(bid);
                        _filteredBids.Remove(bid);
                    }
                    else
                    {
                        _snackbar.Add($"Could not delete {bid.number}.", Severity.Error);
                    }
                }
                catch (Exception ex)
                {
                    _snackbar.Add($"Failed to delete {bid.number}: {ex.Message}", Severity.Error);
                }
            }
        });

        // Notify runs after the busy wrapper so the table refreshes once after the whole batch,
        // whatever the outcome of each bid.
        Notify();
    }

    /// <summary>
    /// Creates the bid's job and links the two: a new job filled from the bid (<see cref="BidJobLink.FillNewJob"/>),
    /// its base job price created from the bid, the bid awarded to the job (<see cref="BidJobLink.AwardBidToJob"/>),
    /// then both saved. Returns the new job for the page to open, or null when not permitted.
    /// </summary>
    public async Task<job?> CreateJobFromBidAsync(bid bid)
    {
        var user = _locator.Current.CurrentUser();
        if (user is null || !CardsAuthorization.IsCreateAuthorized(user, "Jobs"))
        {
            _snackbar.Add("You are not authorized to create jobs.", Severity.Warning);
            return null;
        }

        // Awarding changes and saves the bid as well, so bid save rights are checked on top of job
        // creation rights.
        if (!BidSaveAuthorization.MaySave(user))
        {
            _snackbar.Add("You are not authorized to save bids.", Severity.Warning);
            return null;
        }

        job? created = null;
        await _busy.While(async () =>
        {
            try
            {
                var job = await _jobService.GetNewJob();
                if (job is null)
                {
                    // A null job ends the step silently with no message, and the method returns
                    // null.
                    return;
                }

                BidJobLink.FillNewJob(job, bid);
                // The job is saved before its base price is built, so the price is created against
                // a job that already exists. A throw anywhere after this point leaves the saved
                // job in place without the award, because nothing here rolls it back.
                await _jobService.SaveDocument(job);

                // The bid's price becomes the job's base job price. When the save succeeds but returns no
                // document with an id, the locally created price is used.
                var price = BidJobLink.CreateBaseJobPrice(job, bid);
                var (_, savedPrice, priceSaved) = await _jobService.SaveDocument(price);
                var createdPrice = priceSaved ? (!IsNullOrEmpty(savedPrice?.Id) ? savedPrice : price) : null;
                if (createdPrice is null)
                {
                    _snackbar.Add($"Created job {job.number}, but its job price was not saved.", Severity.Warning);
                }

                BidJobLink.AwardBidToJob(bid, job, createdPrice);
                await _bidService.SaveDocument(bid);

                _snackbar.Add($"Created job {job.number} from bid {bid.number}.", Severity.Success);
                created = job;
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error creating job: {ex.Message}", Severity.Error);
            }
        });

        Notify();
        return created;
    }

    /// <summary>
    /// The customer's contacts for showing on a bid.
    /// </summary>
    /// <param name="customer">Current bid's customer.</param>
    public async Task<IReadOnlyList<contact>> GetCustomerContactsAsync(businessRecord customer)
    {
        // A null customer or an empty id gives an empty list without calling the service.
        if (customer?.Id.IsEmpty() ?? true)
        {
            return Array.Empty<contact>();
        }

        try
        {
            var full = await _customerService.LoadCache(customer.Id);
            // A missing cache entry or a null contact list gives an empty list instead of null.
            return full?.Contacts?.ToList() ?? new List<contact>();
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Could not load customer contacts: {ex.Message}", Severity.Warning);
            return Array.Empty<contact>();
        }
    }

    /// <summary>Saves all pending document changes.</summary>
    public async Task SaveAsync()
    {
        // The permission is checked again here because callers can invoke SaveAsync directly,
        // without going through the shell close path.
        if (!ManagerSaveLogic.CanEditBids(_locator))
        {
            _snackbar.Add("You are not authorized to save bids.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // This saves the whole shared repository, not only the bids this view loaded.
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });
        Notify();
    }

    /// <summary>The page registers its open edit control's commit so <see cref="CommitOpenEditAsync"/> can drain the
    /// focused field into the bid before the repository is saved. Null when no control commits.</summary>
    public void AttachEditCommit(Func<Task<FocusedCommitOutcome>>? commit) => _commitEdit = commit;

    /// <summary>Commits the open edit control's pending value into the bid (no database write).</summary>
    public Task<FocusedCommitOutcome> CommitOpenEditAsync() =>
        _commitEdit?.Invoke() ?? Task.FromResult(FocusedCommitOutcome.Committed);

    public bool HasChanges => EditedBids().Any();

    /// <summary>Reverts this dialog's own edited bids: removes them from the repository and, where the type cache holds
    /// the same instance, from the type cache, then drops them from the loaded lists and clears a stale selection.</summary>
    public void DiscardChanges()
    {
        // Edited bids are removed from the repository first. The snapshot in edited keeps them
        // available for the cache and list cleanup that follows.
        var repository = _locator.Repository();
        var edited = EditedBids().ToList();

        foreach (var bid in edited)
        {
            repository.Remove(bid);
        }

        if (_locator.Current.GetService(typeof(ITypeCache<bid>)) is ITypeCache<bid> typeCache)
        {
            foreach (var bid in edited)
            {
                // Only the instance the type cache actually holds is deleted. If the cache holds a
                // different copy with the same id, that copy is left alone.
                if (ReferenceEquals(typeCache.Find(bid.Id), bid))
                {
                    typeCache.Delete(bid);
                }
            }
        }

        _allBids.RemoveAll(edited.Contains);
        _filteredBids.RemoveAll(edited.Contains);

        // The selection is cleared so the page does not keep showing a bid that has been
        // discarded.
        if (SelectedBid is not null && edited.Contains(SelectedBid))
        {
            SelectedBid = null;
        }

        Notify();
    }

    /// <summary>This dialog's own documents that have been modified since last saved - the loaded set, not the whole
    /// repository.</summary>
    private IEnumerable<bid> EditedBids() => _locator.Repository().Items<bid>().Where(b =>
        b is { Id.Length: > 0 } && _ownIds.Contains(b.Id) && b.HasChanges());

    /// <summary>This dialog's loaded documents - the repository is shared, so Discard only undoes what it loaded.</summary>
    private readonly HashSet<string> _ownIds = new(StringComparer.Ordinal);

    /// <summary>
    /// Own only ever adds ids and never clears the set. Ids from earlier searches stay owned, even
    /// after a new search or a delete drops those bids from the lists.
    /// </summary>
    private void Own(IEnumerable<bid> bids)
    {
        foreach (var bid in bids)
        {
            if (bid?.Id is { Length: > 0 } id) { _ownIds.Add(id); }
        }
    }

    bool IShellCloseable.HasUnsavedChanges => HasChanges;

    public virtual string Title => "Bid Manager";

    string IShellCloseable.DisplayName => Title;

    async Task<bool> IShellCloseable.SaveAsync()
    {
        // The focused field is drained into the bid before HasChanges is read, so a value still
        // being typed counts as a change. A Failed commit keeps the shell open.
        if (await CommitOpenEditAsync() == FocusedCommitOutcome.Failed)
        {
            return false;
        }

        if (!HasChanges)
        {
            return true;
        }

        if (!ManagerSaveLogic.CanEditBids(_locator))
        {
            _snackbar.Add("You are not authorized to save bids.", Severity.Warning);
            return false;
        }

        await SaveAsync();
        // SaveAsync reports its errors in the snackbar instead of throwing, so the close succeeds
        // only if nothing is left edited afterwards.
        return !HasChanges;
    }

    Task<FocusedCommitOutcome> IShellCloseable.CommitOpenEditAsync() => CommitOpenEditAsync();

    private void Notify() => OnChange?.Invoke();

    /// <summary>
    /// This unsubscribes the same handler that the constructor added.
    /// </summary>
    public void Dispose() => _busy.OnChange -= Notify;
}

/// <summary>
/// One row of the bid overview: an estimator's bid count, amount and average amount, and the number, amount and
/// average amount of the bids awarded.
/// </summary>
public sealed class BidOverviewRow
{
    public string Estimator { get; init; } = "";
    public int BidCount { get; init; }
    public decimal Amount { get; init; }
    public decimal AverageAmount { get; init; }
    public int BidsAwarded { get; init; }
    public decimal AmountAwarded { get; init; }
    public decimal AverageAwarded { get; init; }
}
