/*
 * Backs a manager's inventory screen: searches go through the inventory service inside the busy
 * service, and their results are swapped for the repository's stored instances. Each remembered
 * search is kept as a snapshot, with an index that Back and Forward move before they run the
 * search again. Creating, saving, attaching and linking are all gated by
 * ManagerSaveLogic.CanEditInventory, and problems are reported through the snackbar rather than
 * thrown. The remnant detail view gathers a piece's family with three queries, resolves them to
 * cached pieces, and loads the reports they share. OnChange is raised after each state change, the
 * busy service's changes are forwarded, and Dispose detaches that handler.
 */
using System.IO;
using Cards.Documents;
using Cards.Services;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using Dorririo.ViewModels;
using Dorririo.UI.Services;
using MudBlazor;
using DateRange = Cards.Documents.DateRange;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Manager view of inventory, with recent-search Back and Forward navigation
/// and material test report attachment.
/// </summary>
public class InventoryViewModel : IDisposable
{
    private readonly InventoryService _inventoryService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private readonly IInternalClipboardService _clipboard;
    private readonly IMTypeMSizeCache _sizeCache;

    /// <summary>
    /// Search history in the order run. Entries after _historyIndex are the Forward steps.
    /// </summary>
    private readonly List<SearchSnapshot> _history = [];
    /// <summary>
    /// Points at the snapshot of the search now shown; -1 means nothing has been remembered yet, so
    /// neither Back nor Forward is possible.
    /// </summary>
    private int _historyIndex = -1;
    private List<inventory> _items = [];

    public InventoryViewModel(
        InventoryService inventoryService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator,
        IInternalClipboardService clipboard,
        IMTypeMSizeCache sizeCache)
    {
        _inventoryService = inventoryService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _clipboard = clipboard;
        _sizeCache = sizeCache;
        // Busy state changes are relayed as this model's own OnChange. Dispose removes this
        // handler.
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;
    public ILocator Locator => _locator;
    public IRepository Repository => _locator.Repository();
    public IMTypeMSizeCache SizeCache => _sizeCache;

    public bool CanEdit => ManagerSaveLogic.CanEditInventory(_locator);
    public bool IsBusy => _busy.IsBusy;
    public bool HasLoaded { get; private set; }
    /// <summary>
    /// Back needs at least one entry before the current one, so index 0 or -1 gives false.
    /// </summary>
    public bool CanGoBack => _historyIndex > 0;
    /// <summary>
    /// The index -1 check keeps an empty history from counting as having a Forward step.
    /// </summary>
    public bool CanGoForward => _historyIndex >= 0 && _historyIndex < _history.Count - 1;
    private bool _replayingHistory;

    public string FindType { get; set; } = string.Empty;
    public string FindSize { get; set; } = string.Empty;
    public string FindGrade { get; set; } = string.Empty;
    public string FindJob { get; set; } = string.Empty;
    public string FindHeat { get; set; } = string.Empty;
    public string FindPO { get; set; } = string.Empty;
    public bool FindActive { get; set; } = true;
    public DateTime? DateStart { get; set; }
    public DateTime? DateEnd { get; set; }

    public IReadOnlyList<inventory> Items => _items;
    public inventory? SelectedItem { get; set; }

    public int RowCount => _items.Count;
    /// <summary>
    /// quan is cast so all four totals are decimal. Each total is recomputed from the current list
    /// on every read, so pieces added by NewInventory are counted at once.
    /// </summary>
    public decimal QuanTotal => _items.Sum(i => (decimal)i.quan);
    public decimal SubTotal => _items.Sum(i => i.totalcost);
    public decimal WeightTotal => _items.Sum(i => i.weight);
    /// <summary>
    /// A piece with no square feet counts as zero instead of making the sum null.
    /// </summary>
    public decimal SquareFeetTotal => _items.Sum(i => i.squarefeet ?? 0);

    /// <summary>
    /// The purchase order line is validated before weight, square feet and cost are recomputed from
    /// the size cache. Notify then lets the totals shown refresh.
    /// </summary>
    public async Task RecalcAsync(inventory item)
    {
        ArgumentNullException.ThrowIfNull(item);
        await _sizeCache.ValidatePurchaseOrderLine(item);
        await item.UpdateWeightSFCostAsync(_sizeCache, _locator);
        Notify();
    }

    public Task LoadAsync() => FindInventoryAsync();

    public async Task FindInventoryAsync()
    {
        // A Find after stepping Back or Forward branches the history rather than replaying it.
        await RunSearchAsync(remember: !_replayingHistory);
    }

    public async Task GoBackAsync()
    {
        // A call when Back is unavailable does nothing and runs no search.
        if (!CanGoBack)
            return;
        // The index moves before the search, so a failed search still leaves the earlier snapshot
        // as current.
        _historyIndex--;
        ApplySnapshot(_history[_historyIndex]);
        // remember is false here because recording would move the index and drop the Forward
        // entries being navigated.
        await RunSearchAsync(remember: false);
    }

    public async Task GoForwardAsync()
    {
        if (!CanGoForward)
            return;
        _historyIndex++;
        ApplySnapshot(_history[_historyIndex]);
        await RunSearchAsync(remember: false);
    }

    public void ClearSearchParameters()
    {
        FindType = string.Empty;
        FindSize = string.Empty;
        FindGrade = string.Empty;
        FindJob = string.Empty;
        FindHeat = string.Empty;
        FindPO = string.Empty;
        DateStart = null;
        DateEnd = null;
        FindActive = true;
        Notify();
    }

    public void NewInventory()
    {
        // The same permission is rechecked here even though CanEdit exposes it, so a direct call
        // is still refused.
        if (!ManagerSaveLogic.CanEditInventory(_locator))
        {
            _snackbar.Add("You are not authorized to create inventory.", Severity.Warning);
            return;
        }

        inventory item = new();
        // mainId is set to the piece's own Id after it gets one, which makes a new piece the root
        // of its own remnant group. LoadRemnantDetailAsync relies on this when it groups by
        // mainId.
        IDocumentExtensions.SetAsNew(item);
        item.mainId = item.Id;
        // The piece is only stored in the repository here. It persists once SaveAsync is run.
        Repository.StoreNew(item);

        // Inserted at the top so the new piece is visible and selected without running a new
        // search.
        _items.Insert(0, item);
        SelectedItem = item;
        Notify();
    }

    /// <summary>
    /// Copies the selected piece, or every piece shown when none is selected, to the
    /// internal clipboard.
    /// </summary>
    public void CopySelected()
    {
        // An explicit selection wins. With none, the whole shown list is copied, so an empty list
        // is the only case that copies nothing.
        IReadOnlyList<inventory> selected = SelectedItem is not null ? [SelectedItem] : _items;
        if (selected.Count == 0)
        {
            _snackbar.Add("Nothing to copy.", Severity.Info);
            return;
        }

        _clipboard.Copy<IMaterial>(selected);
        _snackbar.Add(selected.Count == 1 ? "Copied 1 inventory piece." : $"Copied {selected.Count} inventory pieces.",
            Severity.Success);
    }

    public async Task SaveAsync()
    {
        if (!ManagerSaveLogic.CanEditInventory(_locator))
        {
            _snackbar.Add("You are not authorized to save inventory.", Severity.Warning);
            return;
        }

        // Errors are caught inside the busy block so the busy state always ends and the failure
        // shows as a message instead of escaping to the caller.
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(Repository, default);
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    public async Task<InventoryRemnantDetail> LoadRemnantDetailAsync(inventory item)
    {
        List<inventory> family = new();
        // Pieces without a mainId are treated as their own group root.
        string groupId = item.mainId.NotEmpty() ? item.mainId : item.Id;

        // The first query finds pieces in the same group, the second finds pieces cut from this
        // one, and the third finds siblings cut from the same parent. Each query goes through
        // FindQuietAsync, so one failed query only leaves its part out.
        family.AddRange(await FindQuietAsync(new MaterialQueryParameters { MainId = groupId, Pinned = true }));
        family.AddRange(await FindQuietAsync(new MaterialQueryParameters { CutFromId = item.Id, Pinned = true }));
        if (item.cutFromId.NotEmpty())
            family.AddRange(await FindQuietAsync(new MaterialQueryParameters { CutFromId = item.cutFromId, Pinned = true }));

        // The given piece goes first so that, after grouping by Id, it is the copy kept over any
        // queried duplicate.
        family.Insert(0, item);

        List<inventory> cached = Cached(family
            .Where(i => i is not null)
            .GroupBy(i => i.Id, StringComparer.Ordinal)
            .Select(g => g.First())
            .ToList());
        // The repository's instance is preferred. The piece as passed is the fallback if the store
        // returns none for its Id.
        inventory piece = cached.FirstOrDefault(i => i.Id == item.Id) ?? item;
        // The parent is only found when it came back from one of the queries. Otherwise it stays
        // null even though cutFromId is set.
        inventory? parent = piece.cutFromId.IsEmpty()
            ? null
            : cached.FirstOrDefault(i => i.Id == piece.cutFromId);
        // Remnants are the pieces in the family whose cutFromId is this piece's Id, that is,
        // pieces cut directly from it.
        List<inventory> remnants = cached.Where(i => i.cutFromId == piece.Id).ToList();

        IReadOnlyList<materialTestReport> reports = await LoadReportsAsync(
            InventoryTrace.ShareAttachmentIds(piece));

        return new(piece, parent, remnants, cached, reports);
    }

    /// <summary>
    /// Nulls are removed before the pieces reach the store and again from what it returns, so
    /// callers get a list with no null entries.
    /// </summary>
    private List<inventory> Cached(IEnumerable<inventory?> pieces)
        => Repository.StoreItems(pieces.Where(i => i is not null)!)
            .Where(i => i is not null).ToList();

    public async Task<materialTestReport?> AttachReportAsync(inventory item,
        IEnumerable<inventory> family, string description, byte[]? file, string fileName)
    {
        if (!ManagerSaveLogic.CanEditInventory(_locator))
        {
            _snackbar.Add("You are not authorized to attach a material test report.", Severity.Warning);
            return null;
        }

        // The report takes the heat number of the piece it is attached to, which is what
        // HeatMatches later compares against.
        materialTestReport report = new()
        {
            Description = description ?? string.Empty,
            heatnumber = item.heatnumber ?? string.Empty,
            AttachmentType = GuessType(fileName)
        };
        IDocumentExtensions.SetAsNew(report);
        user? user = _locator.Current.CurrentUser();
        if (user is not null)
            report.CompanyId = user.CompanyId;

        // Best effort. A failed file save still leaves the report linked to the pieces.
        if (file is not null && file.Length > 0)
        {
            try
            {
                Attachment attachment = new()
                {
                    Description = report.Description,
                    Data = file,
                    AttachmentType = report.AttachmentType
                };
                IDocumentEX.SetNewId(attachment);
                IAttachmentService? service = _locator.Current.Resolve<IAttachmentService>();
                // blobId is only set when the service exists and reports success. Otherwise the
                // report has no file, and OpenReportAsync will say so.
                if (service is not null && await service.SaveAttachment(attachment))
                    report.blobId = attachment.Id;
                else
                    _snackbar.Add("The report file was not stored. The family is still linked to one report id.",
                        Severity.Warning);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Could not store the report file: " + ex.Message, Severity.Warning);
            }
        }

        // The piece itself is added to the family and duplicates by Id are dropped, so each piece
        // is linked once even if the family already contains it.
        List<inventory> targets = Cached(new[] { item }.Concat(family)
            .Where(i => i is not null)
            .GroupBy(i => i.Id)
            .Select(g => g.First()));

        // The report and its links live only in the repository until SaveAsync runs, as the
        // success message says.
        Repository.StoreNew(report);
        InventoryTrace.LinkReport(report.Id, targets);

        _snackbar.Add("Report attached to this piece and its remnants. Save to keep it.", Severity.Success);
        Notify();
        return report;
    }

    /// <summary>
    /// Links an existing report to every piece of a remnant family. Nothing is linked
    /// when any piece's heat number does not match the report.
    /// </summary>
    public bool LinkExistingReport(materialTestReport report, IEnumerable<inventory> family)
    {
        if (!ManagerSaveLogic.CanEditInventory(_locator))
        {
            _snackbar.Add("You are not authorized to attach a material test report.", Severity.Warning);
            return false;
        }

        // A report without an Id cannot be referenced, so nothing is linked and no message is
        // shown.
        if (report is null || report.Id.IsEmpty())
            return false;

        List<inventory> targets = Cached(family
            .Where(i => i is not null)
            .GroupBy(i => i.Id)
            .Select(g => g.First()));

        // Every target is checked before any link is made. For example, with three pieces where
        // the second has a different heat, no piece is linked at all.
        inventory? mismatch = targets
            .FirstOrDefault(p => !InventoryTrace.HeatMatches(report, p));

        if (mismatch is not null)
        {
            _snackbar.Add($"Report heat {report.heatnumber} does not match heat {mismatch.heatnumber} on piece {mismatch.Id}. Nothing was linked.", Severity.Warning);
            return false;
        }

        InventoryTrace.LinkReport(report.Id, targets);
        _snackbar.Add("Linked to the existing report. Save to keep it.", Severity.Success);
        Notify();
        return true;
    }

    /// <summary>
    /// Reports attached to the other pieces shown and not yet to this one, kept only
    /// when the heat number matches.
    /// </summary>
    public async Task<IReadOnlyList<materialTestReport>> LinkableReportsAsync(inventory item)
    {
        // The ids come from every piece in the current result list, minus the ids this piece
        // already shares, with duplicates removed before loading.
        List<string> own = InventoryTrace.ShareAttachmentIds(item);
        List<string> ids = _items
            .SelectMany(InventoryTrace.ShareAttachmentIds)
            .Where(id => !own.Contains(id, StringComparer.Ordinal))
            .Distinct(StringComparer.Ordinal)
            .ToList();

        IReadOnlyList<materialTestReport> reports = await LoadReportsAsync(ids);

        // A report only links when the two heat numbers agree.
        return reports.Where(r => InventoryTrace.HeatMatches(r, item)).ToList();
    }

    public async Task OpenReportAsync(materialTestReport report)
    {
        if (report is null)
            return;

        // Without a blobId there is no file to fetch, so the report can only be reported as empty.
        if (report.blobId.IsEmpty())
        {
            _snackbar.Add("This report has no stored file.", Severity.Info);
            return;
        }

        try
        {
            IAttachmentService? service = _locator.Current.Resolve<IAttachmentService>();
            byte[]? bytes = service is null ? null : await service.LoadAttachment(report.blobId);
            if (bytes is null || bytes.Length == 0)
            {
                _snackbar.Add("The report file is empty or missing.", Severity.Warning);
                return;
            }

            BlazorBrowserService? browser = _locator.Resolve<BlazorBrowserService>();
            if (browser is null)
                return;

            // The description doubles as the file name. For a PDF, "Mill cert" becomes "Mill
            // cert.pdf", while "cert.PDF" is kept unchanged because the suffix check ignores case.
            string name = report.Description.NotEmpty() ? report.Description : "Material Test Report";
            if (report.AttachmentType == AttachmentType.PDF)
            {
                await browser.OpenPdfAsync(bytes, name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? name : name + ".pdf");
            }
            else
            {
                // Non-PDF types are sent as a generic binary download under the description as its
                // name, with no extension added.
                await browser.DownloadBytesAsync(name, bytes, "application/octet-stream");
            }
        }
        catch (Exception ex)
        {
            _snackbar.Add("Could not open the report: " + HttpUserMessage.ForDisplay(ex), Severity.Error);
        }
    }

    private MaterialQueryParameters BuildQueryParameters() => new()
    {
        MaterialType = FindType,
        MaterialSize = FindSize,
        MaterialGrade = FindGrade,
        Job = FindJob,
        HeatNumber = FindHeat,
        Number = FindPO,
        Pinned = FindActive,
        Date = DateStart is not null || DateEnd is not null
            ? new DateRange { Start = DateStart, End = DateEnd ?? DateStart }
            : null
    };

    private async Task RunSearchAsync(bool remember)
    {
        // The snapshot is taken from the fields before the search runs, so it is recorded even if
        // the search then fails.
        if (remember)
            RememberSearch();

        await _busy.While(async () =>
        {
            try
            {
                IEnumerable<inventory> results = await SearchAsync(BuildQueryParameters());
                // On failure _items keeps the previous results and HasLoaded is left as it was.
                _items = Repository.StoreItems(results)
                    .Where(i => i is not null).ToList();
                HasLoaded = true;
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error finding inventory: " + HttpUserMessage.ForDisplay(ex), Severity.Error);
            }
        });
        Notify();
    }

    private async Task<IReadOnlyList<inventory>> FindQuietAsync(MaterialQueryParameters parameters)
    {
        try
        {
            // This runs outside the busy service, so detail queries do not show the busy state.
            return (await SearchAsync(parameters)).ToList();
        }
        catch (Exception ex)
        {
            // A remnant group that cannot be read is left out, with an error message,
            // rather than failing the whole detail view.
            _snackbar.Add("Error loading remnants: " + HttpUserMessage.ForDisplay(ex), Severity.Error);
            return [];
        }
    }

    /// <summary>
    /// Reads the reports with the given ids, resolving the loader from the current container.
    /// </summary>
    private async Task<IReadOnlyList<materialTestReport>> LoadReportsAsync(IReadOnlyList<string> ids)
    {
        List<materialTestReport> reports = new();
        // With no ids, no loader is resolved and an empty list is returned.
        if (ids.Count == 0)
            return reports;

        try
        {
            IDocumentLoader? loader = _locator.Current.Resolve<IDocumentLoader>();
            if (loader is null)
                return reports;

            // Reports load one at a time. An exception partway through keeps the reports already
            // loaded and shows a warning, while ids that load as null are skipped.
            foreach (string id in ids)
            {
                materialTestReport? report = await loader.LoadDocument<materialTestReport>(id);
                if (report is not null)
                    reports.Add(report);
            }
        }
        catch (Exception ex)
        {
            _snackbar.Add("Error loading material test reports: " + HttpUserMessage.ForDisplay(ex), Severity.Warning);
        }
        return reports;
    }

    /// <summary>
    /// Both the main search and the detail queries go through this one method.
    /// </summary>
    protected virtual Task<IEnumerable<inventory>> SearchAsync(
        MaterialQueryParameters parameters) => _inventoryService.FindInventory(parameters);

    private void RememberSearch()
    {
        var snapshot = SearchSnapshot.Capture(this);
        // Running the same search again leaves the history as it is, so its Forward entries
        // survive.
        if (_historyIndex >= 0 && _historyIndex < _history.Count && _history[_historyIndex].Same(snapshot))
            return;

        // A new search made after Back drops the Forward entries. For example, with [A, B, C] at
        // index 1, searching D removes C and gives [A, B, D] at index 2.
        if (_historyIndex < _history.Count - 1)
            _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);

        _history.Add(snapshot);
        _historyIndex = _history.Count - 1;
    }

    /// <summary>
    /// This only restores the fields. The caller runs the search afterwards.
    /// </summary>
    private void ApplySnapshot(SearchSnapshot snapshot)
    {
        _replayingHistory = true;
        try
        {
            FindType = snapshot.Type;
            FindSize = snapshot.Size;
            FindGrade = snapshot.Grade;
            FindJob = snapshot.Job;
            FindHeat = snapshot.Heat;
            FindPO = snapshot.Po;
            FindActive = snapshot.Active;
            DateStart = snapshot.Start;
            DateEnd = snapshot.End;
        }
        finally
        {
            _replayingHistory = false;
        }
    }

    /// <summary>
    /// An immutable copy of every search field, used as one history entry.
    /// </summary>
    private sealed class SearchSnapshot
    {
        public string Type { get; init; } = string.Empty;
        public string Size { get; init; } = string.Empty;
        public string Grade { get; init; } = string.Empty;
        public string Job { get; init; } = string.Empty;
        public string Heat { get; init; } = string.Empty;
        public string Po { get; init; } = string.Empty;
        public bool Active { get; init; }
        public DateTime? Start { get; init; }
        public DateTime? End { get; init; }

        public static SearchSnapshot Capture(InventoryViewModel vm) => new()
        {
            Type = vm.FindType,
            Size = vm.FindSize,
            Grade = vm.FindGrade,
            Job = vm.FindJob,
            Heat = vm.FindHeat,
            Po = vm.FindPO,
            Active = vm.FindActive,
            Start = vm.DateStart,
            End = vm.DateEnd
        };

        /// <summary>
        /// Compares field by field, with ordinal string equality and nullable date equality, so two
        /// empty date pairs count as the same.
        /// </summary>
        public bool Same(SearchSnapshot other)
            => Type == other.Type && Size == other.Size && Grade == other.Grade && Job == other.Job
                && Heat == other.Heat && Po == other.Po && Active == other.Active
                && Start == other.Start && End == other.End;
    }

    /// <summary>
    /// Matching ignores case, so ".PNG" gives PNG. A name with no extension, or a null name, is
    /// treated as PDF, while any other extension such as ".txt" gives File.
    /// </summary>
    private static AttachmentType GuessType(string fileName)
    {
        string extension = Path.GetExtension(fileName ?? string.Empty);
        if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.PNG;
        if (extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.JPG;
        if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.PDF;
        return string.IsNullOrEmpty(extension) ? AttachmentType.PDF : AttachmentType.File;
    }

    private void Notify() => OnChange?.Invoke();

    /// <summary>
    /// This undoes the constructor's subscription to the busy service's change event.
    /// </summary>
    public void Dispose() => _busy.OnChange -= Notify;
}
