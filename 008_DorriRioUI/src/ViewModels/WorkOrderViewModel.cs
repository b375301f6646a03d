using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using MudBlazor;

namespace Dorririo.UI.ViewModels
{
    /// <summary>
    /// Drives the Work Order manager — lists, filters, creates and saves work
    /// orders plus their items.
    /// </summary>
    public class WorkOrderViewModel : IDisposable, IShellCloseable
    {
        private readonly Cards.Services.WorkOrderService _woService;
        private readonly Cards.Services.WorkOrderItemService _woItemService;
        private readonly Cards.Services.BusinessFunctionService _vendorService;
        private readonly Cards.Services.IMTypeMSizeCache _sizeCache;
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly ILocator _locator;

        // Each WorkOrderViewModel owns its own isolated repository space, so
        // multi-WO editor tabs never share / clobber unsaved edits.
        // _shellRepositoryId keys a per-TAB instance in the shell locator.
        private readonly string _shellRepositoryId = System.Guid.NewGuid().ToString("N");

        private List<workorder> _allOrders = new();
        private List<workorder> _filteredOrders = new();
        private IPagedQuery<workorder> _pagedQuery;

        /// <summary>Raised whenever a piece of state changes so the view can re-render.</summary>
        public event Action OnChange;

        public WorkOrderViewModel(
            Cards.Services.WorkOrderService woService,
            Cards.Services.WorkOrderItemService woItemService,
            Cards.Services.BusinessFunctionService vendorService,
            Cards.Services.IMTypeMSizeCache sizeCache,
            BusyService busy,
            ISnackbar snackbar,
            ILocator locator)
        {
            _woService = woService;
            _woItemService = woItemService;
            _vendorService = vendorService;
            _sizeCache = sizeCache;
            _busy = busy;
            _snackbar = snackbar;
            _locator = locator;

            // The busy service outlives this view model, so this handler must be removed in
            // Dispose or the service keeps it alive and keeps calling Notify.
            _busy.OnChange += Notify;
        }

        public ILocator Locator => _locator;

        /// <summary>
        /// Repository that owns this screen's workorders / items / vendors.
        /// </summary>
        public IRepository Repository => _locator.Repository(_shellRepositoryId);

        /// <summary>True while the view model is loading or saving.</summary>
        public bool IsBusy => _busy.IsBusy;

        public bool HasLoaded { get; private set; }

        /// <summary>
        /// typecode+msize → diam/wt lookup table the work-order item grid uses.
        /// See <see cref="IMTypeMSizeCache"/>.
        /// </summary>
        public IMTypeMSizeCache SizeCache => _sizeCache;

        /// <summary>
        /// The work order shown in the entry/edit panel.
        /// </summary>
        public workorder CurrentOrder { get; set; }

        /// <summary>The WO selected in the dropdown (drives Load).</summary>
        public workorder SelectedOrder { get; set; }

        /// <summary>The filtered list shown in the dropdown.</summary>
        public IReadOnlyList<workorder> Orders => _filteredOrders;

        /// <summary>Line items of the current WO, in the order the grid displays them.</summary>
        public IReadOnlyList<workorderitem> CurrentItems =>
            CurrentOrder?.Items(_locator).ToList() ?? new List<workorderitem>();

        public string FilterWatermark => "Enter WO# or Vendor";

        /// <summary>Vendor businesses pulled from the repository (for the Vendor dropdown).</summary>
        public IEnumerable<business> Vendors =>
            Repository.Items<business>().Where(b => b.IsVendor).OrderBy(b => b.name);

        /// <summary>
        /// Current filter token, carried into every PagedSearchQuery. Empty = no
        /// narrowing. Bound to the type-ahead box in the view.
        /// </summary>
        public string CurrentFilter { get; set; } = string.Empty;

        // --------------------------------------------------------------
        // Lifecycle / data loading
        // --------------------------------------------------------------

        /// <summary>
        /// Initial load: repository prep, vendor preload, then pull the first
        /// page of work orders via <see cref="WorkOrderService.PagedQuery"/>.
        /// </summary>
        public async Task LoadAsync()
        {
            // Errors are caught inside the busy scope so the busy flag clears and HasLoaded stays
            // false when any step throws.
            await _busy.While(async () =>
            {
                try
                {
                    // Entering the shell handoff inbox = "receiving shelf." Pull DOWN
                    // only businesses the Blazor server pushed here (hand-offs, e.g.
                    // Purchase opens a vendor). Never AcceptGlobalAddedItems() — that
                    // adopts ALL global adds (WOs, estimates, …) into a semi-shared
                    // repo where Cancel → AbandonForEdit WIPES the Purchase tabs.
                    Repository.AcceptGlobalAddedItems<business>(_ => true);

                    await _vendorService.LoadVendorsIntoCache();

                    // The query is chosen once here and kept; ShowMoreAsync reuses it so each call
                    // fetches the next page of the same filter.
                    _pagedQuery = CurrentFilter.NotEmpty()
                        ? _woService.PagedSearchQuery(CurrentFilter)
                        : _woService.PagedQuery();

                    await ShowMoreAsync();
                    HasLoaded = true;
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error loading work orders: " + HttpUserMessage.ForDisplay(ex), Severity.Error);
                }
            });

            // Raised after the busy scope ends so the view sees IsBusy already false.
            Notify();
        }

        public string SearchText { get; set; } = string.Empty;

        /// <summary>Runs a fresh paged query filtered by the <see cref="CurrentFilter"/> token.</summary>
        public async Task SearchAsync()
        {
            await _busy.While(async () =>
            {
                try
                {
                    // CurrentFilter is replaced from SearchText here, so a search always starts a
                    // new paged query rather than continuing the old one.
                    CurrentFilter = SearchText.Trim();

                    _pagedQuery = CurrentFilter.NotEmpty()
                        ? _woService.PagedSearchQuery(CurrentFilter)
                        : _woService.PagedQuery();

                    // Cleared before the first page arrives; ShowMoreAsync then rebuilds the list
                    // from the repository anyway.
                    _allOrders.Clear();
                    await ShowMoreAsync();
                }
                catch (Exception ex)
                {
                    _snackbar.Add($"Error searching work orders: {ex.Message}", Severity.Error);
                }
            });

            Notify();
        }

        /// <summary>Fetches the next page of work orders, keeping the filter.</summary>
        public async Task ShowMoreAsync()
        {
            // Guards a call made before LoadAsync or SearchAsync: it falls back to the unfiltered
            // query.
            _pagedQuery ??= _woService.PagedQuery();

            var page = await _pagedQuery.ExecuteNext();
            // Pages accumulate in the repository, so the list below holds every page fetched so
            // far, not just this one.
            Repository.StoreItems(page);

            // Query already filters the DB; PassFilter is a client safety net.
            _allOrders = Repository.Items<workorder>()
                .Where(o => PassFilter(CurrentFilter, o))
                .OrderByDescending(o => o.number)
                .ToList();

            ApplyFilter();
        }

        /// <summary>
        /// Applies the main filter — an order matches when the search text is
        /// empty, or when its number, prospect name or any of its search words
        /// contains the text.
        /// </summary>
        public void ApplyFilter()
        {
            // Second, client-side pass on SearchText, which can differ from CurrentFilter until
            // SearchAsync copies it across.
            IEnumerable<workorder> orders = _allOrders.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var term = SearchText.Trim();
                // Unlike PassFilter, a numeric term here is a substring match: "12" matches orders
                // 12, 120 and 3125.
                orders = orders.Where(o =>
                    o.number.ToString().Contains(term, StringComparison.OrdinalIgnoreCase)
                    || (o.prospect?.Name?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (o.SearchWords != null && o.SearchWords.Any(w => w.Contains(term, StringComparison.OrdinalIgnoreCase)))
                );
            }

            _filteredOrders = orders.ToList();
            Notify();
        }

        /// <summary>
        /// Loads a single work order by number plus its items — the drag/drop path
        /// that opens a WO from the manager into the entry form.
        /// </summary>
        public async Task LoadWorkOrderByNumberAsync(long woNumber)
        {
            await _busy.While(async () =>
            {
                try
                {
                    await _vendorService.LoadVendorsIntoCache();

                    var orders = await _woService.LoadPO(woNumber);
                    // The store's instance is the one edited: an order it already held stays its copy.
                    orders = Repository.StoreItems(orders);
                    // Only the first returned order becomes current; an empty result leaves
                    // CurrentOrder null and loads no items.
                    CurrentOrder = orders.FirstOrDefault();

                    if (CurrentOrder != null)
                        await LoadWorkOrderItemsAsync(CurrentOrder.number);
                }
                catch (Exception e)
                {
                    _snackbar.Add($"Error loading WO #{woNumber}: {e.Message}", Severity.Error);
                }
            });

            Notify();
        }

        /// <summary>Pulls the line items for an already-stored work order.</summary>
        public async Task LoadWorkOrderItemsAsync(long woNumber)
        {
            var items = await _woItemService.LoadWOItems(woNumber);
            Repository.StoreItems(items);
            Notify();
        }

        // --------------------------------------------------------------
        // Entry / edit
        // --------------------------------------------------------------

        /// <summary>
        /// Creates a brand-new work order (number allocated by the service) and
        /// makes it the current entry target.
        /// </summary>
        public async Task<workorder> NewWorkOrderAsync()
        {
            // Checked before entering the busy scope so an unauthorized user never sees the busy
            // indicator.
            if (!ManagerSaveLogic.CanEditWorkOrders(_locator))
            {
                _snackbar.Add("You are not authorized to create work orders.", Severity.Warning);
                return null;
            }

            workorder created = null;
            await _busy.While(async () =>
            {
                try
                {
                    var wo = await _woService.NewWorkOrder();
                    // A null from the service ends quietly, with no toast, and the method returns
                    // null.
                    if (wo == null) return;

                    // The legacy app stamped the Windows login into CreatedBy; this app
                    // identifies the person by email, which overflows that 16-char field.
                    // Stamp the friendly DisplayName instead.
                    wo.createdBy = _locator.Current.CurrentUser()?.DisplayName;

                    // Stored as new and saved at once, as New Job does, so the tab opened for its
                    // number (the desktop's asks the server) finds it.
                    Repository.StoreNew(wo);
                    await Repository.SaveChanges([wo]);
                    CurrentOrder = wo;

                    // Inserted at the top to match the descending-number order without
                    // re-querying.
                    _allOrders.Insert(0, wo);
                    ApplyFilter();

                    created = wo;
                    _snackbar.Add($"Created WO #{wo.number}.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error creating work order: " + ex.Message, Severity.Error);
                }
            });

            Notify();
            return created;
        }

        /// <summary>Adds a fresh (blank) work order item to the current order.</summary>
        public void AddWorkOrderItem()
        {
            // With no current order there is nothing to attach the row to, so the call does
            // nothing.
            if (CurrentOrder == null) return;

            var i = new workorderitem();
            i.SetAsNew();
            // The item links to its order through the shared number.
            i.number = CurrentOrder.number;
            i.orderedOn = CurrentOrder.date ?? DateTime.Now; // not null; default to today if WO date unknown

            // Sort number follows the existing items so the new row appears last in the grid.
            i.sortNumber = ChildSorterEX.NextPartSort(CurrentOrder.Items(_locator));

            Repository.StoreNew(i);
            Notify();
        }

        /// <summary>
        /// Deletes the given line items from the current work order: each row
        /// still on the order is removed from the repository, a toast reports any
        /// row that could not be removed, and the order re-totals.
        /// </summary>
        public void DeleteWorkOrderItems(IEnumerable<workorderitem> items)
        {
            // Null or empty input returns before the re-total and Notify.
            if (items == null || !items.Any()) return;

            // Iterates a copy because deleting can change the sequence the caller passed in.
            foreach (var item in items.ToList())
            {
                var label = string.IsNullOrWhiteSpace(item.mark) ? item.description : item.mark;
                try
                {
                    // Rows not on the current order are skipped, so a stale or repeated row is
                    // never deleted twice.
                    if (CurrentOrder is not { } order || !order.Items(_locator).Contains(item))
                        continue; // already removed (e.g. context deleted a row the floating bar still lists)

                    Repository.Delete(item);
                    // Checked again after Delete: if the row is still listed, the delete did not
                    // take effect and the user is told.
                    if (CurrentOrder.Items(_locator).Contains(item))
                        _snackbar.Add($"Could not delete {label}.", Severity.Error);
                }
                catch (Exception ex)
                {
                    _snackbar.Add($"Could not delete {label}: {ex.Message}", Severity.Error);
                }
            }

            // Re-totals once after all deletions rather than per row.
            CurrentOrder?.ReCalc(CurrentOrder.Items(_locator));
            Notify();
        }

        /// <summary>
        /// Persists all pending changes in the WO's repository via the standard
        /// server-side save.
        /// </summary>
        public async Task SaveAsync()
        {
            if (!ManagerSaveLogic.CanEditWorkOrders(_locator))
            {
                _snackbar.Add("You are not authorized to save work orders.", Severity.Warning);
                return;
            }

            await _busy.While(async () =>
            {
                try
                {
                    // Saves everything pending in this tab's repository, not just CurrentOrder.
                    await ManagerSaveLogic.SaveRepositoryAsync(Repository);
                    _snackbar.Add("Saved.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
                }
            });

            Notify();
        }

        // --------------------------------------------------------------
        // Filtering
        // --------------------------------------------------------------

        /// <summary>
        /// Empty filter passes everything; a numeric literal is an exact
        /// WO-number lookup; any other token is a case-insensitive substring
        /// test against the order's SearchWords array.
        /// </summary>
        private static bool PassFilter(string filter, workorder order)
        {
            if (filter.IsEmpty())
                return true;

            // Numeric token: exact WO-number match. Non-numeric tokens skip the
            // exact-match path and fall through to word search.
            if (long.TryParse(filter, out long number))
                return order.number == number;

            // Lower-casing is redundant with the ignore-case compare below but does not change the
            // result.
            var nfilter = filter.ToLowerInvariant();
            return order.SearchWords != null
                && order.SearchWords.Any(word => word.Contains(nfilter, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unsaved state is judged on the whole tab repository, including items and vendors.
        /// </summary>
        bool IShellCloseable.HasUnsavedChanges => ShellDocumentClose.HasUnsavedChanges(Repository);

        string IShellCloseable.DisplayName => CurrentOrder is { } wo ? "WO# " + wo.number : "Work Order";

        Task<bool> IShellCloseable.SaveAsync() => ShellDocumentClose.SaveAsync(Repository, () => SaveAsync());

        /// <summary>
        /// Left empty on purpose: closing without saving only drops the per-tab repository edits.
        /// </summary>
        void IShellCloseable.DiscardChanges()
        {
            // Tab discard is inventory-safe: drop unsaved edits only. Do NOT
            // ValidateOrder / CheckIfShouldBeScrapped on a stale WO — those reset
            // the project scanning queue and fight the Scanning inventory board.
        }

        // --------------------------------------------------------------
        // Change + disposal
        // --------------------------------------------------------------

        private void Notify() => OnChange?.Invoke();

        public void Dispose()
        {
            _busy.OnChange -= Notify;
        }
    }
}
