using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Components;
using Dorririo.UI.Shell;
using Calteto.Blazor;
using Calteto.Repository;
using Dorririo.ViewModels;
using MudBlazor;
using DateRange = Cards.Documents.DateRange;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Billings search window with receivables aging and shell close handling; only billings this
/// window loaded count toward its unsaved changes.
/// </summary>
public class JobBillingsManagerViewModel : IDisposable, IShellCloseable
{
    public const int DefaultMonths = 12;

    private readonly JobBillingService _billingService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    public JobBillingsManagerViewModel(JobBillingService billingService, BusyService busy,
        ISnackbar snackbar, ILocator locator)
    {
        _billingService = billingService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        Dates = new DateRange();
        // Defaults to the service; tests swap both delegates, so every load goes through these
        // rather than the service directly.
        Search = (job, paid, dates) => _billingService.LoadSearch(job, paid, dates);
        LoadOpenBalances = () => _billingService.LoadOpenBalances();
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;

    /// <summary>Seam for the search the unsearched default runs — the two slices merge client-side.</summary>
    internal Func<string, bool?, DateRange?, Task<IEnumerable<jobBilling>>> Search { get; set; }

    /// <summary>
    /// Seam for the ar-aging load. Defaults to the service; a test swaps in a stub so the
    /// ar-aging load stays away from the network.
    /// </summary>
    internal Func<Task<IEnumerable<jobBilling>>> LoadOpenBalances { get; set; }

    public ILocator Locator => _locator;

    public string Title => "Billings Manager";
    public bool IsBusy => _busy.IsBusy;

    private List<jobBilling> _billings = new();
    public IReadOnlyList<jobBilling> Billings => _billings;
    public jobBilling? SelectedBilling { get; set; }

    /// <summary>
    /// Ids of billings this manager loaded, used by Owns to scope change detection and discard;
    /// never cleared, so a billing stays owned after a new search.
    /// </summary>
    private readonly HashSet<string> _ownIds = new(StringComparer.Ordinal);

    /// <summary>
    /// Source of "today" for the unsearched default (a year back). A test swaps in a
    /// fixed date so the window assertion stays reproducible.
    /// </summary>
    internal Func<DateTime> Today { get; set; } = () => DateTime.Today;

    public string? JobNo { get; set; }
    public bool? Paid { get; set; }
    public DateRange Dates { get; set; }

    public decimal TotalAmount => _billings.Sum(b => b.Amount);

    /// <summary>
    /// True when none of the three fields is set — the underlying bulk handler stays unbounded
    /// with no filter, so an unset search must load a default window instead of everything.
    /// </summary>
    public bool UsesDefaultSearch =>
        string.IsNullOrWhiteSpace(JobNo) && Paid is null && Dates?.HasValue != true;

    /// <summary>Twelve months before today — the local "one year ago" the default window opens on.</summary>
    public DateTime DefaultSince
    {
        get
        {
            var today = Today().Date;
            // Calendar-month step, e.g. today 2024-03-31 gives 2023-03-31, and 2024-02-29 gives
            // 2023-02-28.
            return today.AddMonths(-DefaultMonths);
        }
    }

    /// <summary>Plain-language statement of what the current search resolves to, for the UI.</summary>
    public string SearchScopeText => UsesDefaultSearch
        ? $"Showing unpaid billings and billings dated {DefaultSince:d} or later (last {DefaultMonths} months)."
        : "Showing billings that match the search.";

    private List<QuickbooksArAgingRow> _aging = new();
    public IReadOnlyList<QuickbooksArAgingRow> ArAging => _aging;

    /// <summary>Loads the search and the open balances together — both render on the manager window.</summary>
    public async Task LoadAsync()
    {
        // Sequential, not parallel: both run inside the busy service one after the other.
        await SearchBillingsAsync();
        await LoadArAgingAsync();
    }

    public async Task LoadArAgingAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var open = await LoadOpenBalances();
                // Rebuilt from open balances only, independent of the current search fields.
                _aging = QuickbooksArAging.Build(open, null, null, QuickbooksArAging.UtcDate).ToList();
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading AR aging: {ex.Message}", Severity.Error);
            }
        });
    }

    public async Task SearchBillingsAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // With no field set, loads the unpaid and recent slices instead of an unfiltered
                // search.
                var merged = UsesDefaultSearch
                    ? await LoadDefaultAsync()
                    : (await Search(JobNo ?? string.Empty, Paid, Dates)).ToList();

                // Stores the results in the repository; the grid holds the stored instances so
                // edits are tracked for save and discard.
                var mine = _locator.Repository().StoreItems(merged)
                    .Where(b => b is not null)
                    .ToList();
                foreach (var billing in mine)
                    if (!string.IsNullOrEmpty(billing.Id)) _ownIds.Add(billing.Id);
                // Newest billing first.
                _billings = mine
                    .OrderByDescending(b => b.DateBilled)
                    .ToList();
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading billings: {ex.Message}", Severity.Error);
            }
        });
    }

    /// <summary>
    /// The default window is two slices: every unpaid billing (what is still owed has no age cap),
    /// plus billings on or after the one-year floor.
    /// </summary>
    private async Task<List<jobBilling>> LoadDefaultAsync()
    {
        var unpaid = await Search(string.Empty, false, null);
        var recent = await Search(string.Empty, null, new DateRange
        {
            Start = DefaultSince,
            Type = DateRangeType.FROM,
        });
        return MergeDefault(unpaid, recent);
    }

    /// <summary>A billing matching both slices appears once. Ids are unique per bill.</summary>
    public static List<jobBilling> MergeDefault(IEnumerable<jobBilling> unpaid, IEnumerable<jobBilling> recent)
    {
        var merged = new List<jobBilling>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var billing in unpaid.Concat(recent))
        {
            // Unpaid slice is read first, so a billing in both slices keeps its unpaid instance. A
            // billing with no id is always added, since it cannot be matched.
            if (string.IsNullOrEmpty(billing.Id) || seen.Add(billing.Id)) merged.Add(billing);
        }
        return merged;
    }

    /// <summary>Records a billing edit without saving — the edit dialog's save commit.</summary>
    public void SetNote(jobBilling billing, string note)
    {
        ArgumentNullException.ThrowIfNull(billing);
        var normalized = note ?? string.Empty;
        // Null and empty compare equal, so clearing an already empty note neither marks a change
        // nor notifies.
        if (string.Equals(billing.Note ?? string.Empty, normalized, StringComparison.Ordinal)) return;
        billing.Note = normalized;
        Notify();
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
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

    private void Notify() => OnChange?.Invoke();

    /// <summary>
    /// The open edit's commit, wired by the manager page while the dialog is open. Shell close
    /// commits the edit before it saves, so close-with-Save does not strand unsaved in-dialog
    /// text. Null outside an edit — <see cref="CommitOpenEditAsync"/> then reports Committed.
    /// </summary>
    private Func<Task<FocusedCommitOutcome>>? _commitEdit;

    /// <summary>Wires the open edit's commit; clear it (null) when the edit closes.</summary>
    public void AttachEditCommit(Func<Task<FocusedCommitOutcome>>? commit) => _commitEdit = commit;

    /// <summary>
    /// Commits the open edit's focused text into its billing. Committed or not attached, the
    /// caller proceeds; Failed keeps the dialog open.
    /// </summary>
    public Task<FocusedCommitOutcome> CommitOpenEditAsync() =>
        _commitEdit?.Invoke() ?? Task.FromResult(FocusedCommitOutcome.Committed);

    /// <summary>
    /// Only repository records whose id this manager loaded count; edits from other windows do not
    /// block this close.
    /// </summary>
    public bool HasChanges => ShellDocumentClose.HasUnsavedChanges<jobBilling>(_locator.Repository(), Owns);

    private bool Owns(jobBilling b) => b?.Id is { Length: > 0 } id && _ownIds.Contains(id);

    /// <summary>
    /// Shell close for the manager window: the edit's focused text commits first (Failed
    /// withholds the prompt), then the shared prompt — Yes saves, the flushed save's first
    /// error keeps the window open, No discards. Cancel returns false. Saving routes through
    /// this page's own save so its busy/snackbar feedback stays intact.
    /// </summary>
    public async Task<bool> ConfirmCloseAsync(Func<Task<bool?>> prompt)
    {
        // Commit runs before the change check so text still in the dialog is counted as a change.
        if (await CommitOpenEditAsync() == FocusedCommitOutcome.Failed) return false;
        if (!HasChanges) return true;
        var answer = await prompt();
        if (answer == true)
            return await ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);
        if (answer == false)
        {
            DiscardChanges();
            return true;
        }
        // A null answer is Cancel: nothing is discarded and the window stays open.
        return false;
    }

    /// <summary>
    /// Drops this manager's unsaved edits — the repository's pending records (its own only),
    /// the loaded grid's billings copies, and the selection — so a guard-discarded close leaves
    /// no stray document to reach the next save.
    /// </summary>
    public void DiscardChanges()
    {
        ShellDocumentClose.DiscardPending<jobBilling>(_locator, _locator.Repository(), Owns);
        // Clears the grid as well, so discarded copies cannot be edited and saved later.
        _billings = new();
        SelectedBilling = null;
        Notify();
    }

    bool IShellCloseable.HasUnsavedChanges => HasChanges;
    string IShellCloseable.DisplayName => Title;
    async Task<bool> IShellCloseable.SaveAsync()
    {
        // Same commit-first order as ConfirmCloseAsync, so a shell-driven save includes the
        // dialog's text.
        if (await CommitOpenEditAsync() == FocusedCommitOutcome.Failed) return false;
        return await ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);
    }
    Task<FocusedCommitOutcome> IShellCloseable.CommitOpenEditAsync() => CommitOpenEditAsync();

    public void Dispose() => _busy.OnChange -= Notify;
}
