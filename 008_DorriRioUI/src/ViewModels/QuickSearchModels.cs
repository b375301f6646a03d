using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Cards.Services.Files;
using DynamicData;
using Microsoft.JSInterop;
using Dorririo.UI.Hosting;
using Dorririo.UI.Services;
using Dorririo.UI.Shell;
using Dorririo.ViewModels.Abstractions;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.ViewModels;

public sealed class QuickSearchGroup
{
    public required string DocType { get; init; }
    public required IReadOnlyList<SearchWrapper> Rows { get; init; }
}

public sealed class QuickSearchViewModel(
    SearchService search,
    UserDataService users,
    IQuickSearchSettingsStore settingsStore,
    ActiveData active,
    INavigationService navigation,
    IJSRuntime js,
    IQuickSearchDesktop? desktop = null,
    IFileOpenService? files = null) : IDisposable
{
    public const string ProfileUnavailable = "Quick Search is off until your profile loads.";

    private readonly SearchService _search = search;
    private readonly UserDataService _users = users;
    private readonly IQuickSearchSettingsStore _settingsStore = settingsStore;
    private readonly ActiveData _active = active;
    private readonly INavigationService _navigation = navigation;
    private readonly IJSRuntime _js = js;
    private readonly IQuickSearchDesktop _desktop = desktop ?? new UnavailableQuickSearchDesktop();
    private readonly IFileOpenService _files = files ?? new BrowserFileOpenService(js);
    private readonly BusyService _opening = new();
    private readonly Dictionary<string, bool> _expanded = new(StringComparer.Ordinal);
    private readonly List<SearchWrapper> _results = [];

    private CancellationTokenSource? _work;
    private CancellationTokenSource? _historyRetry;
    private int _disposed;
    private string _searchText = "";

    public bool CanOpenTakeoff => _desktop.IsAvailable;

    public string TakeoffTitle => !_desktop.IsAvailable
        ? "Job takeoff opens in the desktop app."
        : "Open takeoff";

    public bool CanOpenFolder(SearchWrapper row) =>
        row is not null &&
        row.ShowFolder &&
        FolderBlockedReason(row) is null;

    public string FolderTitle(SearchWrapper row) =>
        FolderBlockedReason(row) ??
        (_desktop.IsAvailable ? "Open folder" : "Open SharePoint folder");

    public string? FolderBlockedReason(SearchWrapper row)
    {
        if (row is null || !row.ShowFolder)
            return "This item has no SharePoint folder.";

        // The desktop host opens folders itself and needs no SharePoint link. This is why only the
        // browser path can be blocked.
        if (_desktop.IsAvailable)
            return null;

        if (SharePointFolderLink.TryCreate(row) is not null)
            return null;

        return SharePointFolderLink.BlockedReason(row);
    }

    internal INavigationService Navigation => _navigation;

    internal ActiveData ActiveData => _active;

    public event Action? OnChange;

    public QuickSearchSettings Settings { get; private set; } = new();

    public bool IsLoaded { get; private set; }
    public bool IsBusy { get; private set; }
    public bool IsOpening => _opening.IsBusy;
    public string? OpeningLabel { get; private set; }
    public string? Status { get; private set; }
    public string? SelectedId { get; private set; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            var next = value ?? "";
            if (_searchText == next) return;

            _searchText = next;
            Notify();
        }
    }

    /// <summary>
    /// Groups are recomputed on every read, so filter changes apply without a new query. Within a
    /// group, rows sort by SortField descending, using ordinal comparison.
    /// </summary>
    public IReadOnlyList<QuickSearchGroup> Groups =>
        _results
            .Where(row => IsTypeShown(row.DocType))
            .GroupBy(row => row.DocType ?? "")
            .OrderByDescending(group => GroupSortRank(group.Key))
            .ThenBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
            .Select(group => new QuickSearchGroup
            {
                DocType = group.Key,
                Rows = group.OrderByDescending(row => row.SortField, StringComparer.Ordinal).ToList()
            })
            .ToList();

    // Single source of truth for whether a document type is shown — used by both the rendering
    // rule and the selection-stickiness rule so the two can never disagree.
    public bool IsTypeShown(string? docType) => docType switch
    {
        "Job" => Settings.Jobs,
        "Bid" => Settings.Bids,
        "Scope" => Settings.Scopes,
        "Purchase Order" => Settings.PurchaseOrders,
        "Shipper" => Settings.Shippers,
        "Work Order" => Settings.WorkOrders,
        _ => true
    };

    // Drop the preview the moment its target type is filtered out, so a hidden item is never
    // still acted on.
    private void ClearSelectionIfHidden()
    {
        if (SelectedId is null) return;

        var row = _results.FirstOrDefault(r => string.Equals(r.Id, SelectedId, StringComparison.Ordinal));
        if (row is null || !IsTypeShown(row.DocType))
            SelectedId = null;
    }

    // Groups order by this rank (descending), with the type name as the tiebreak.
    // Jobs/Bids lead; Scopes ride with Jobs. "Department" sits lowest among known buckets,
    // and any type missing here falls to an even lower tier.
    internal static int GroupSortRank(string? docType) => docType switch
    {
        "Job" => 9,
        "Bid" => 8,
        "Scope" => 7,
        "Shipper" => 6,
        "Purchase Order" => 5,
        "Work Order" => 4,
        "Department" => 3,
        _ => 0
    };

    public bool CanSearchJobs =>
        _active.CurrentUser is { } searchUser &&
        searchUser.CanViewJobs();

    public bool CanSearchBids =>
        _active.CurrentUser is { } searchUser &&
        searchUser.CanViewBids();

    public bool CanSearchScopes =>
        _active.CurrentUser is { } searchUser &&
        searchUser.CanViewJobs();

    public bool CanSearchPurchaseOrders =>
        _active.CurrentUser is { } searchUser &&
        searchUser.CanViewPOs();

    public bool CanSearchShippers =>
        _active.CurrentUser is { } searchUser &&
        searchUser.CanViewShippers();

    public bool CanSearchWorkOrders =>
        _active.CurrentUser is { } searchUser &&
        searchUser.CanViewWOs();

    /// <summary>
    /// A type with no entry counts as expanded, so every group starts open until the user collapses
    /// it.
    /// </summary>
    public bool IsExpanded(string docType) => !_expanded.TryGetValue(docType, out var shown) || shown;

    public void ToggleGroup(string docType)
    {
        _expanded[docType] = !IsExpanded(docType);
        Notify();
    }

    public bool IsSelected(SearchWrapper row) =>
        row is not null && SelectedId is not null &&
        string.Equals(SelectedId, row.Id, StringComparison.Ordinal);

    public void Select(SearchWrapper row)
    {
        if (row is null)
            return;

        var id = row.Id;

        if (string.Equals(SelectedId, id, StringComparison.Ordinal))
            return;

        SelectedId = id;
        Notify();
    }

    public async Task EnsureSettingsAsync()
    {
        // Settings are reloaded on each call until a search or history load has set IsLoaded.
        if (IsLoaded)
            return;

        // A store that returns null falls back to default preferences rather than leaving Settings
        // null.
        Settings = await _settingsStore.LoadAsync() ?? new QuickSearchSettings();
        Notify();
    }

    public async Task LoadRecentAsync()
    {
        // Signed-out desktops still host the component. Do not preserve work from an earlier
        // account, spend a spinner, or mark an unavailable history as loaded.
        if (_active.CurrentUser is null)
        {
            CancelHistoryRetry();
            ClearResults();
            return;
        }

        // While history is blocked, results are cleared and a retry is armed. IsLoaded is left
        // false, so a later load tries again.
        if (_users.IsRecentHistoryBlocked)
        {
            ClearResults();
            ScheduleHistoryRefresh();
            return;
        }

        await EnsureSettingsAsync();

        await RunAsync(async token =>
        {
            var history = await _users.RecentHistory();

            // A cancelled load leaves the list alone, because the newer request owns it now.
            if (token.IsCancellationRequested)
                return;

            if (history?.RecentItems is not { Count: > 0 })
            {
                _results.Clear();
                return;
            }

            var result = await _search.SearchIds(history.RecentItems);

            if (token.IsCancellationRequested)
                return;

            Replace(result, history);
        });

        // A blocked history must stay unavailable: never cache an empty result as the
        // signed-in user's actual recent-search state.
        if (_users.IsRecentHistoryBlocked)
            ScheduleHistoryRefresh();
        else
        {
            CancelHistoryRetry();
            IsLoaded = true;
        }
    }

    public async Task SearchAsync()
    {
        // The component can be used before the profile has loaded. Do not run a
        // credential-free search and save an empty preference set.
        if (_active.CurrentUser is null)
        {
            Status = ProfileUnavailable;
            Notify();
            return;
        }

        await EnsureSettingsAsync();

        if (SearchText.IsNullOrWhiteSpace())
        {
            await LoadRecentAsync();
            return;
        }

        await RunAsync(async token =>
        {
            var result = await _search.Search(SearchText, AllowedTypes());

            if (token.IsCancellationRequested)
                return;

            Replace(result);
        });

        // Set even when the search failed, because Status already reports the failure.
        IsLoaded = true;
    }

    public void Clear()
    {
        CancelWork();

        _searchText = "";
        _results.Clear();
        SelectedId = null;
        Status = null;
        // An explicit clear counts as loaded, so the empty state is shown as final and not as
        // pending.
        IsLoaded = true;
        IsBusy = false;

        Notify();
    }

    public async Task SaveSettingsAsync()
    {
        await _settingsStore.SaveAsync(Settings);
        // Recompute the list right away when no search query is active.
        Notify();
    }

    // Preference toggles are accessible-button callbacks. Keep their persistence awaited
    // so focus does not return from a synchronous native-button handler to an async Task.
    public async Task ToggleTargetAsync(Action toggle)
    {
        // This action can arrive before the first lazy settings load.
        // Load it first so the write below cannot race that restore.
        await EnsureSettingsAsync();

        // Selection is checked right after the toggle, before the save is awaited. A hidden item
        // can then never stay previewed while the write is in progress.
        toggle();
        ClearSelectionIfHidden();

        await SaveSettingsAsync();

        // Re-run an active query under the new filter set so the list reflects it immediately
        // instead of lazily the next time the user presses Search. A blank query is filtered
        // client-side when the list is recomputed.
        if (!SearchText.IsNullOrWhiteSpace())
            await SearchAsync();
    }

    public async Task RemoveAsync(SearchWrapper row)
    {
        // Only rows with an id are removed from the stored history. The history is saved only when
        // something was actually removed.
        if (!string.IsNullOrWhiteSpace(row.Id))
        {
            var history = await _users.RecentHistory();

            if (history?.RemoveItem(row.Id) == true)
                await _users.SaveRecentHistory(history);
        }

        // Rows are matched by reference as well as id, so a row without an id can still be removed
        // from the list.
        _results.RemoveAll(item => ReferenceEquals(item, row) || item.Id == row.Id);
        Notify();
    }

    public async Task OpenAsync(SearchWrapper row)
    {
        // IsOpening blocks a second open while the first is still running. Opening after Dispose
        // is ignored.
        if (row is null || IsOpening || Volatile.Read(ref _disposed) != 0)
            return;

        OpeningLabel = $"Opening {row.DocType.ToLowerInvariant()} {row.Number}…";
        Status = null;
        _opening.SetBusy();
        Notify();

        try
        {
            // In the desktop app, the host opens the item. The navigation below is the web fallback.
          if (_desktop.IsAvailable)
          {
              await _desktop.OpenAsync(row);
              // Returning here still runs the finally block, so the busy label clears on the
              // desktop path too.
              return;
          }
            var number = Uri.EscapeDataString(row.Number ?? "");

            // A scope has no shareable number — it opens by id.
            var path = row.DocType switch
            {
                "Job" => "/job/" + number,
                "Bid" => "/bid/" + number,
                "Purchase Order" => "/po/" + number,
                "Work Order" => "/wo/" + number,
                "Shipper" => "/shipper/" + number,
                "Scope" => "/scope/" + Uri.EscapeDataString(row.Id ?? ""),
                _ => ""
            };

            // An unknown document type builds an empty path and does not navigate.
            if (path.Length > 0)
                await _navigation.NavigateToAsync(path);
        }
        catch (OperationCanceledException)
        {
            // The page can dispose while navigation is settling. Unmounting is not an error.
        }
        catch (Exception ex)
        {
            Console.WriteLine("Quick Search open failed: " + ex.Message);
            Status = "Could not open the selected item. Please try again.";
        }
        finally
        {
            OpeningLabel = null;
            _opening.SetIdle();
            Notify();
        }
    }

    public async Task OpenFolderAsync(SearchWrapper row)
    {
        if (!CanOpenFolder(row))
            return;

        if (_desktop.IsAvailable)
        {
            await _desktop.OpenFolderAsync(row);
            return;
        }

        var link = SharePointFolderLink.TryCreate(row);
        if (link is null)
            return;

        var result = await _files.OpenAsync(FileOpenRequest.ForSharePoint(link));
        if (!result.Opened)
        {
            Status = result.Message;
            Notify();
        }
    }

    // Opens the takeoff through the desktop host (desktop only).
    public async Task OpenTakeoffAsync(SearchWrapper row)
    {
        if (!_desktop.IsAvailable || row is null || !row.ShowTakeoff)
            return;

        await _desktop.OpenTakeoffAsync(row);
    }

    public async Task CopyJobInfoAsync(SearchWrapper row)
    {
        // Only jobs and bids carry job info. Any other item reports "Nothing to copy."
        var info = row.Item switch
        {
            IJob job => job.GetJobInfo(),
            IBid bid => bid.GetJobInfo(),
            _ => ""
        };

        if (info.IsNullOrWhiteSpace())
        {
            Status = "Nothing to copy.";
            Notify();
            return;
        }

        try
        {
            await _js.InvokeVoidAsync("navigator.clipboard.writeText", info);
            Status = null;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Clipboard copy failed: " + ex.Message);
            Status = "Could not copy job info.";
        }

        Notify();
    }

    public void Dispose()
    {
        // The exchange makes Dispose idempotent and marks the model disposed before cancelling.
        // Pending callbacks then stop notifying.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
            return;

        CancelHistoryRetry();
        CancelWork();
    }


    private void ClearResults()
    {
        // Nothing is cleared and no event is raised when there is nothing to clear. This avoids
        // re-renders on every blocked retry.
        if (_results.Count == 0 && SelectedId is null)
            return;

        _results.Clear();
        SelectedId = null;
        Notify();
    }

    // Wake when the history retry window expires instead of re-requesting on every tick.
    private void ScheduleHistoryRefresh()
    {
        // A zero or negative wait arms no timer. The next explicit load is then the only retry.
        var wait = _users.RecentHistoryRetryAfter;
        if (wait <= TimeSpan.Zero)
            return;

        // Any earlier timer is cancelled first, so at most one wake-up is ever pending.
        CancelHistoryRetry();
        var cts = new CancellationTokenSource();
        _historyRetry = cts;
        // The 50 ms margin makes the wake land after the retry window has expired, not on its
        // edge. For a 2 s window, the delay is 2.05 s.
        _ = RefreshHistoryAfterAsync(wait + TimeSpan.FromMilliseconds(50), cts.Token);
    }

    private async Task RefreshHistoryAfterAsync(TimeSpan wait, CancellationToken token)
    {
        try
        {
            await Task.Delay(wait, token);
            // Dispose can win the race with the delay finishing without cancelling in time. This
            // check stops a load after teardown.
            if (token.IsCancellationRequested || Volatile.Read(ref _disposed) != 0)
                return;

            await LoadRecentAsync();
        }
        catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
        {
            // Disposed while the delay was pending; no retry belongs to the page.
        }
    }

    private void CancelHistoryRetry()
    {
        // The field is cleared before Cancel runs, so a reentrant call finds nothing left to
        // cancel.
        var cts = _historyRetry;
        _historyRetry = null;

        if (cts is null)
            return;

        try
        {
            cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        cts.Dispose();
    }

    private SearchTypes AllowedTypes()
    {
        var currentUser = _active.CurrentUser;

        // A type is searched only when the user both wants it and may view it. Scopes use the job
        // permission.
        return new SearchTypes
        {
            Jobs = Settings.Jobs && currentUser?.CanViewJobs() == true,
            Bids = Settings.Bids && currentUser?.CanViewBids() == true,
            Scopes = Settings.Scopes && currentUser?.CanViewJobs() == true,
            POs = Settings.PurchaseOrders && currentUser?.CanViewPOs() == true,
            Shippers = Settings.Shippers && currentUser?.CanViewShippers() == true,
            WOs = Settings.WorkOrders && currentUser?.CanViewWOs() == true
        };
    }

    private void Replace(Cards.Documents.QueryResults result, UserRecentHistory? history = null)
    {
        _results.Clear();

            foreach (var jsonDocument in result?.Items ?? [])
            {
                var document = jsonDocument.AsDocument();

                if (document != null)
                {
                    var wrapper = new SearchWrapper(document);

                    // SortNumber is the item's position in the recent list. For recent items [a,
                    // b, c], document b gets 1. An id missing from the list gets -1.
                    if (history is not null && document is IDocument stored)
                        wrapper.SortNumber = history.RecentItems.IndexOf(stored.Id);

                    _results.Add(wrapper);
                }
            }

        // The selection is kept only if its id survives the new result set. This stops the preview
        // from pointing at a row that is gone.
        if (SelectedId is not null && _results.All(row => row.Id != SelectedId))
            SelectedId = null;
    }

    /// <summary>
    /// Only one search or history load runs at a time. Starting a new one cancels the previous
    /// token, and results from the older run are dropped by its own token checks.
    /// </summary>
    private async Task RunAsync(Func<CancellationToken, Task> work)
    {
        if (Volatile.Read(ref _disposed) != 0)
            return;

        // This must run before the new source is stored. Otherwise the new request would cancel
        // itself.
        CancelWork();

        var cts = new CancellationTokenSource();
        _work = cts;
        IsBusy = true;
        Status = null;
        Notify();

        try
        {
            await work(cts.Token);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // A newer request owns the spinner and the results now.
        }
        catch (Exception ex)
        {
            Console.WriteLine("Quick Search failed: " + ex.Message);
            Status = "Search failed.";
        }
        finally
        {
            // A cancelled run that finishes late must not clear the spinner that a newer request
            // still owns. Only the run whose source is still current resets IsBusy.
            if (ReferenceEquals(_work, cts))
            {
                IsBusy = false;
                Notify();
            }

            // The source is disposed here even though CancelWork may still reach it. That is why
            // CancelWork swallows ObjectDisposedException.
            cts.Dispose();
        }
    }

    private void CancelWork()
    {
        // The field is detached before cancelling, so callbacks fired by Cancel never see this
        // source as current.
        var cts = _work;
        _work = null;

        if (cts is null)
            return;

        try
        {
            cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void Notify()
    {
        // After Dispose, change events are suppressed so the page is not re-rendered once it has
        // unmounted.
        if (Volatile.Read(ref _disposed) == 0)
            OnChange?.Invoke();
    }
}
