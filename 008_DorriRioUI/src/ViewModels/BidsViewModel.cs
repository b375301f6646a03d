/*
 * Drives a Blazor bid page by adding takeoff and tasks tabs, report rendering, JSON export and
 * live sync on top of the shared bid view-model base. When the current bid changes, the takeoff is
 * rebound and the sync group registration is swapped. A generation counter ensures that only the
 * most recent open installs its group. The shared sync events are subscribed once, and notices
 * that concern the open bid are marshalled through the current dispatcher, cached if missing, and
 * refresh the takeoff. Dispose bumps the generation, unhooks the events and unregisters whatever
 * group is installed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Cards.Reports.Core;
using MudBlazor;
using Dorririo.UI.Services;
using Dorririo.UI.Shell;
using Dorririo.ViewModels.Abstractions;
using Dorririo.ViewModels.Bids;
using Microsoft.AspNetCore.Components;
using System.Text.Json;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using ClipboardService = Calteto.Blazor.ClipboardService;


namespace Dorririo.UI.ViewModels;

/// <summary>
/// Implements IShellCloseable so the shell can ask about unsaved changes, save, or show a tab title
/// for this bid page.
/// </summary>
public class BidsViewModel : BidsViewModelBase, IShellCloseable
{
    private readonly BusyService _busy;
    private readonly ClipboardService _clipboard;
    private readonly BlazorBrowserService _browser;
    private readonly ClientBidReportService _clientReports;
    private readonly BidReportViewerState _reportViewerState;
    private readonly NavigationManager _navigation;
    private readonly BidTakeoffViewModel _takeoff;
    private readonly BidTasksViewModel _tasks;
    private readonly ISyncService _sync;
    /// <summary>
    /// Locks both the plain exchange of _bidGroup and KeepGroup's generation check together with
    /// its install, so the two cannot interleave.
    /// </summary>
    private readonly object _syncGate = new();

    // Sync bookkeeping. _bidGroup is the subscribed bid group; _syncGeneration invalidates
    // stale bid-open exchanges; _syncHooked ensures one subscription to the shared events.
    // The bid-group references are exchanged under _syncGate.
    private GroupSync _bidGroup;
    private int _syncGeneration;
    private int _syncHooked;
    /// <summary>
    /// Set to 1 by the first Dispose and never reset. Handlers and sync exchanges read it with
    /// Volatile before doing work.
    /// </summary>
    private int _disposed;
    private int _activeTabIndex;

    /// <summary>
    /// Reset on every LoadBidByNumberAsync, so per-tab state never carries from one bid to the
    /// next.
    /// </summary>
    public BidPageTabState TabState { get; } = new();

    public BidsViewModel(
        BidFunctionService bidService,
        JobFunctionService jobService,
        BusinessFunctionService customerService,
        IMTypeMSizeCache sizeCache,
        BusyService busy,
        ISnackbar snackbar,
        IUiNotifier notifier,
        IBusyService busyScope,
        ClipboardService clipboard,
        IInternalClipboardService internalClipboard,
        BlazorBrowserService browser,
        IBrowserService hostBrowser,
        MapService mapService,
        ClientBidReportService clientReports,
        BidReportViewerState reportViewerState,
        NavigationManager navigation,
        ILocator locator,
        BidTakeoffViewModel takeoff,
        BidTasksViewModel tasks)
        : base(locator, bidService, jobService, internalClipboard, mapService, hostBrowser, notifier, busyScope)
    {
        _busy = busy;
        _clipboard = clipboard;
        _browser = browser;
        _clientReports = clientReports;
        _reportViewerState = reportViewerState;
        _navigation = navigation;
        _takeoff = takeoff;
        _tasks = tasks;
        // Null when unregistered; every sync call guards.
        _sync = locator.Current.GetService(typeof(ISyncService)) as ISyncService;
        // Subscribes for the view model's whole life. It does nothing when _sync is null.
        HookSync();
    }

    // ---- Tabs ----
    public BidTakeoffViewModel Takeoff => _takeoff;
    public BidTasksViewModel Tasks => _tasks;

    public BidReportViewerState ReportState => _reportViewerState;

    public int ActiveTabIndex
    {
        get => _activeTabIndex;
        // Skipping equal values avoids a redundant NotifyUi re-render.
        set { if (_activeTabIndex == value) return; _activeTabIndex = value; NotifyUi(); }
    }

    /// <summary>
    /// Resolves the link service on every read, so the current registration is always used.
    /// </summary>
    public DocumentSet<UserLink> UserLinks => Locator.Current.Resolve<IUserLinkService>().Links;

    // ---- Bid switching ----
    public override async Task LoadBidByNumberAsync(string bidNumber)
    {
        // The reset happens before the base load, so tabs rendered during the load do not show the
        // previous bid's state.
        TabState.Reset();
        await base.LoadBidByNumberAsync(bidNumber);
    }

    public Task LoadAsync() => _takeoff.Loading();
    public Task RecalcCurrentBidAsync() => RecalcCurrentBidCoreAsync();
    /// <summary>
    /// A void wrapper for menu bindings. The recalc task is started but not awaited here.
    /// </summary>
    public void MenuReCalcCurrentBid() => RecalcCurrentBidAsync();
    public void AddGroup() => _takeoff.AddGroup();

    /// <summary>
    /// Wraps the synchronous map call in a completed task for callers bound to async handlers.
    /// </summary>
    public Task OpenMapAsync() { OpenMap(); return Task.CompletedTask; }
    public Task OpenMapCityHallAsync() { OpenMapCityHall(); return Task.CompletedTask; }

    public async Task ExportBidAsync()
    {
        var bid = CurrentBid;
        // With no open bid, nothing is exported and no notice is shown.
        if (bid == null) return;
        // Serializes the whole bid hierarchy as indented JSON and downloads it under the bid's
        // file name.
        var json = System.Text.Json.JsonSerializer.Serialize(CollectBidHierarchy(), new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        await _browser.DownloadTextAsync(bidEX.FileName(bid), json, "application/json");
        Notifier.Success("Bid exported.");
    }

    // ---- Reports ----
    public Task PreviewReportAsync(BidReportKind kind) => RenderReportAsync(kind, download: false);
    public Task SaveReportPdfAsync(BidReportKind kind) => RenderReportAsync(kind, download: true);

    // ---- Open bid ----
    protected override void OnCurrentBidChanged(bid bid)
    {
        if (bid != null)
            _takeoff.BindAsync(bid, Repository); // fire-and-forget
        // Runs even for a null bid, so closing a bid still drops its sync group. The task is not
        // awaited.
        FollowBidGroupAsync(bid);
    }

    // Exchange the bid group on every open/switch.
    // A bumped generation means a newer open superseded this one — drop our group on the
    // floor instead of installing it, so no registration ever outlives its bid.
    private async Task FollowBidGroupAsync(bid bid)
    {
        if (_sync == null) return;
        // Example trace: opening bid A takes generation 1; opening bid B while A awaits takes 2,
        // and A's later checks see 2 != 1 and return.
        var generation = Interlocked.Increment(ref _syncGeneration);
        // The old group is taken out before the new one joins, so stale registrations are removed
        // first.
        var old = ExchangeGroup(null);
        if (old != null) await _sync.RemoveGroupRegistration(old);
        // A null bid only clears the old group. Disposal or a newer open also stops the exchange
        // here.
        if (generation != Volatile.Read(ref _syncGeneration) || Volatile.Read(ref _disposed) == 1 || bid == null) return;

        // Waits for the sync service to finish starting. If that fails, the failure is logged and
        // the open proceeds without sync.
        try { await _sync.Initializing; }
        catch (Exception ex) { Console.WriteLine($"Bid sync unavailable: {ex.Message}"); return; }
        // Rechecked because the initialization await may let a newer open or Dispose run.
        if (generation != Volatile.Read(ref _syncGeneration) || Volatile.Read(ref _disposed) == 1) return;

        var group = new GroupSync
        {
            GroupName = "Bids",
            GroupId = bid.Id,
            IncludeCompanyId = true,
        };
        try { await _sync.RegisterUpdatesFor(group); }
        catch (Exception ex) { Console.WriteLine($"Bid sync join failed: {ex.Message}"); return; }

        // Only one live exchange may keep the awaited reference — a newer open swaps it out
        // and removes stale groups itself, and dispose unregisters whatever is installed.
        if (!KeepGroup(generation, group)) await _sync.RemoveGroupRegistration(group);
    }

    // Atomic reference swap: null releases the old reference.
    private GroupSync ExchangeGroup(GroupSync next)
    {
        lock (_syncGate)
        {
            var old = _bidGroup;
            _bidGroup = next;
            return old;
        }
    }

    // A group installs only while its generation is still current.
    private bool KeepGroup(int generation, GroupSync group)
    {
        lock (_syncGate)
        {
            // Checking and installing under one lock stops a concurrent ExchangeGroup or Dispose
            // from slipping in between.
            if (generation != _syncGeneration || Volatile.Read(ref _disposed) == 1) return false;
            _bidGroup = group;
            return true;
        }
    }

    // One subscription to the shared sync events for the VM's whole life; guarded
    // against consumers without a sync service.
    private void HookSync()
    {
        // Interlocked.Exchange returns the previous value, so any call after the first sees 1 and
        // returns.
        if (_sync == null || Interlocked.Exchange(ref _syncHooked, 1) == 1) return;
        _sync.DocumentUpdated += OnDocumentUpdated;
        _sync.DocumentDeleted += OnDocumentDeleted;
    }

    private void OnDocumentUpdated(JsonDocument doc)
    {
        if (doc == null || Volatile.Read(ref _disposed) == 1) return;
        // ApplyBidNotice checks _disposed again because Dispose may run before the dispatcher
        // executes the action.
        DispatcherService.CurrentDispatcher.Invoke(() => ApplyBidNotice(doc, deleted: false));
    }

    private void OnDocumentDeleted(JsonDocument doc)
    {
        if (doc == null || Volatile.Read(ref _disposed) == 1) return;
        DispatcherService.CurrentDispatcher.Invoke(() => ApplyBidNotice(doc, deleted: true));
    }

    // Bid group notice: a change to the open bid or to a row carrying its bidId stores
    // the row if it is not cached yet and refreshes the takeoff.
    private void ApplyBidNotice(JsonDocument doc, bool deleted)
    {
        if (Volatile.Read(ref _disposed) == 1 || CurrentBid is not { } current) return;
        if (!BelongsToBid(doc, current.Id)) return;
        // Deletes store nothing. Updates store the row only when no cache for its type already
        // holds it.
        if (!deleted) StoreMissingBidRow(doc);
        _takeoff.RefreshFromSync();
        NotifyUi();
    }

    private static bool BelongsToBid(JsonDocument doc, string bidId)
    {
        // Matches the bid document itself by ordinal id, or any row whose "bidId" property equals
        // the bid's id.
        if (string.Equals(doc.Id, bidId, StringComparison.Ordinal))
            return true;
        return string.Equals(doc.StringProperty("bidId"), bidId, StringComparison.Ordinal);
    }

    private void StoreMissingBidRow(JsonDocument doc)
    {
        if (Repository == null || string.IsNullOrEmpty(doc.Id))
            return;
        // Documents whose type cannot be resolved are skipped.
        var type = GenericsService.DocumentType(doc);
        if (type == null || SharedCacheContains(type, doc.Id))
            return;
        if (doc.ToObject(type) is IDocument document)
            Repository.StoreDocument(document);
    }

    private bool SharedCacheContains(Type type, string id)
        => Locator.Current.GetService(typeof(ITypeCache<>).MakeGenericType(type)) is ITypeCache cache && cache.Contains(id);

    // ---- Recalc ----
    protected override Task RecalcCurrentBidCoreAsync() => _takeoff.RecalcCurrentBidAsync();

    protected override Task CopyTextToClipboardAsync(string text)
        => _clipboard.CopyToClipboardAsync(text);

    // ---- Reports ----
    private async Task RenderReportAsync(BidReportKind kind, bool download)
    {
        IBid bid = CurrentBid;
        if (bid == null)
            return;
        // Report work cannot be cancelled from this view model.
        var cancellation = CancellationToken.None;
        // The whole render, including error handling, runs inside the busy scope.
        await _busy.While(async () =>
        {
            try
            {
                if (download)
                {
                    var pdf = await _clientReports.ExportPdfAsync(kind, bid, HideZeroLinesOnSummary, cancellation);
                    // A null or zero-length PDF is reported as an error, and nothing is
                    // downloaded.
                    if (pdf == null || pdf.Length == 0)
                    {
                        Notifier.Error("Could not generate the report. Check that the report layout exists for your company.");
                        return;
                    }
                    await _browser.DownloadBytesAsync(_clientReports.FileName(kind, bid), pdf, "application/pdf");
                    return;
                }

                var report = await _clientReports.BuildReportAsync(kind, bid, HideZeroLinesOnSummary, cancellation);
                if (report == null)
                {
                    Notifier.Error("Could not load the report layout. Check that the report exists for your company.");
                    return;
                }
                // Removes every ".pdf" occurrence ignoring case, e.g. "Summary.PDF" becomes
                // "Summary", for the viewer's base name.
                var baseName = _clientReports.FileName(kind, bid).Replace(".pdf", string.Empty, StringComparison.OrdinalIgnoreCase);
                // Example: bid number "123" returns to "/bid/123"; an empty number returns to
                // "/bids".
                var returnUrl = bid.number.IsEmpty() ? "/bids" : "/bid/" + bid.number;
                // The viewer state must be set before navigating, because the report page reads it
                // on arrival.
                _reportViewerState.Set(report, baseName, returnUrl);
                _navigation.NavigateTo("/bid-report");
            }
            catch (Exception ex)
            {
                Notifier.Error("Report error: " + ex.Message);
            }
        });
    }

    // ---- IShellCloseable ----
    bool IShellCloseable.HasUnsavedChanges => ShellDocumentClose.HasUnsavedChanges(Repository);
    string IShellCloseable.DisplayName =>
        CurrentBid is { } b && !string.IsNullOrWhiteSpace(b.number) ? $"Bids: {b.number}" : "Bid";

    Task<bool> IShellCloseable.SaveAsync() => ShellDocumentClose.SaveAsync(Repository, SaveAsync);
    /// <summary>
    /// Discarding has nothing to clean up here.
    /// </summary>
    void IShellCloseable.DiscardChanges() { }

    // ---- Lifecycle ----
    public override void Dispose()
    {
        // Only the first call proceeds, so Dispose is idempotent.
        if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
        Interlocked.Increment(ref _syncGeneration); // kills any in-flight open exchange
        if (Interlocked.Exchange(ref _syncHooked, 0) == 1 && _sync != null)
        {
            _sync.DocumentUpdated -= OnDocumentUpdated;
            _sync.DocumentDeleted -= OnDocumentDeleted;
        }
        // Group removal is started but not awaited, so Dispose stays synchronous.
        if (ExchangeGroup(null) is { } group && _sync != null)
            _ = _sync.RemoveGroupRegistration(group);
        // The base is disposed last, after the sync teardown has stopped new notices from being
        // applied.
        base.Dispose();
    }
}
