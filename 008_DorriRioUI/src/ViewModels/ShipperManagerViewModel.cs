/*
 * Lists shippers for the manager panel. LoadAsync fills the customer cache and picks a paged
 * query, either a search or the full list. ShowMoreAsync fetches the next page into the shared
 * repository, rebuilds the list from every shipper stored there, and narrows it by the search box.
 * SearchAsync restarts paging with the trimmed search text. NewShipperAsync and SaveAsync check
 * edit rights first, then run inside the busy service and report through the snackbar, and
 * OnChange tells the view to re-render.
 */
using Dorririo.ViewModels;
using Cards;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using System.Collections.Generic;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.ViewModels
{
    /// <summary>
    /// MVVM model for the Shipper manager panel.  Handles listing and creating
    /// shippers.
    /// </summary>
    public class ShipperManagerViewModel : IDisposable
    {
        /// <summary>
        /// Raised by Notify after each operation and also whenever the shared busy state changes,
        /// through the subscription made in the constructor.
        /// </summary>
        public event Action? OnChange;
        private readonly ShipperService _shipperService;
        private readonly BusinessFunctionService _customerService;
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly Calteto.Repository.ILocator _locator;

        public string SearchText { get; set; } = string.Empty;
        public string CurrentFilter { get; set; } = string.Empty;
        /// <summary>
        /// Stays null until LoadAsync or SearchAsync picks a query, and ShowMoreAsync falls back to
        /// the unfiltered query if it is still null.
        /// </summary>
        private Cards.Services.IPagedQuery<shipper>? _pagedQuery;
        /// <summary>
        /// Holds every stored shipper that passes CurrentFilter, highest number first, while
        /// _filteredOrders further narrows it by SearchText for display.
        /// </summary>
        private List<shipper> _allOrders = new();
        private List<shipper> _filteredOrders = new();

        public ShipperManagerViewModel(
            ShipperService shipperService,
            BusinessFunctionService customerService,
            BusyService busy,
            ISnackbar snackbar,
            Calteto.Repository.ILocator locator)
        {
            _shipperService = shipperService;
            _customerService = customerService;
            _busy = busy;
            _snackbar = snackbar;
            _locator = locator;
            // The event keeps a reference to this view model, so Dispose must unhook it or busy
            // changes keep calling Notify after the panel is gone.
            _busy.OnChange += Notify;
        }

        public Calteto.Repository.ILocator Locator => _locator;

        /// <summary>
        /// Repository for the manager tabs (default / global list).
        /// Top-level tabs use only this; the editor uses a separate per-tab repository.
        /// </summary>
        public Calteto.Repository.IRepository Repository => _locator.Repository();

        public bool IsBusy => _busy.IsBusy;
        public bool HasLoaded { get; private set; }
        public shipper? SelectedOrder { get; set; }

        public IReadOnlyList<shipper> Orders => _filteredOrders;
        public string FilterWatermark => "Enter Shipper# or Customer";

        /// <summary>
        /// Load filtered + cached shippers from the server and populate the list.  Also
        /// loads customers into the repository cache for lookup.
        /// </summary>
        public async Task LoadAsync()
        {
            await _busy.While(async () =>
            {
                try
                {
                    Repository.AcceptGlobalAddedItems<business>(_ => true);
                    await _customerService.LoadCustomersIntoCache();
                    // On a first load CurrentFilter is empty, so the plain paged query is used,
                    // while a filter left by an earlier SearchAsync reuses the search query.
                    _pagedQuery = CurrentFilter.NotEmpty()
                        ? _shipperService.PagedSearchQuery(CurrentFilter)
                        : _shipperService.PagedQuery();
                    await ShowMoreAsync();
                    // Set only when every step succeeds, because an exception jumps to the catch
                    // and skips this line.
                    HasLoaded = true;
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error loading shippers: " + HttpUserMessage.ForDisplay(ex), Severity.Error);
                }
            });
            // Called outside the busy block, so the view re-renders with the final state even when
            // loading failed.
            Notify();
        }

        public async Task SearchAsync()
        {
            await _busy.While(async () =>
            {
                try
                {
                    // Trims the search text, so "  1042 " becomes "1042", which PassFilter then
                    // treats as an exact shipper number.
                    CurrentFilter = SearchText.Trim();
                    _pagedQuery = CurrentFilter.NotEmpty()
                        ? _shipperService.PagedSearchQuery(CurrentFilter)
                        : _shipperService.PagedQuery();
                    _allOrders.Clear();
                    await ShowMoreAsync();
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error searching shippers: " + ex.Message, Severity.Error);
                }
            });
            Notify();
        }

        public async Task ShowMoreAsync()
        {
            if (_pagedQuery == null)
            {
                _pagedQuery = _shipperService.PagedQuery();
            }
            // Each call advances the query by one page, so repeated calls append further shippers.
            var newRecs = await _pagedQuery.ExecuteNext();

            Repository.StoreItems(newRecs);
            // The list is rebuilt from the whole repository, not just the new page, so earlier
            // pages and newly created shippers stay visible if they pass CurrentFilter.
            _allOrders = Repository.Items<shipper>()
                .Where(o => PassFilter(CurrentFilter, o))
                .OrderByDescending(o => o.number)
                .ToList();
            ApplyFilter();
        }

        public void ApplyFilter()
        {
            // Matches by substring, case-insensitive, on number text, prospect name or any search
            // word, so the term "104" shows both 1042 and 5104.
            var filtered = _allOrders.AsEnumerable();
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var term = SearchText.Trim();
                filtered = filtered.Where(o =>
                    o.number.ToString().Contains(term, StringComparison.OrdinalIgnoreCase) ||
                    (o.prospect?.Name?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (o.SearchWords?.Any(w => w.Contains(term, StringComparison.OrdinalIgnoreCase)) ?? false)
                );
            }
            _filteredOrders = filtered.ToList();
            Notify();
        }

        /// <summary>
        /// Creates a new empty shipper document and stores it in the repository.  On success
        /// returns the new document so the caller can open the editor.
        /// </summary>
        public async Task<shipper?> NewShipperAsync()
        {
            // Checked before entering the busy block, so an unauthorized user never sees the busy
            // indicator.
            if (!ManagerSaveLogic.CanEditShippers(_locator))
            {
                _snackbar.Add("You are not authorized to create shippers.", Severity.Warning);
                return null;
            }

            shipper? created = null;
            await _busy.While(async () =>
            {
                try
                {
                    var o = await _shipperService.NewShipper();
                    if (o == null)
                    {
                        // A null from the service ends quietly: created stays null and no snackbar
                        // appears.
                        return;
                    }
                    Repository.StoreNew(o);
                    // Saved at once, as New Job does, so the tab opened for its number finds it.
                    await Repository.SaveChanges([o]);
                    // Inserting at the front keeps the newest-first order without a re-sort,
                    // though ApplyFilter can still hide the shipper if it does not match the
                    // search text.
                    _allOrders.Insert(0, o);
                    ApplyFilter();
                    created = o;
                    _snackbar.Add($"Created shipper #{o.number}.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error creating shipper: " + ex.Message, Severity.Error);
                }
            });
            Notify();
            // Returns null when the user is unauthorized, when the service returned nothing, or
            // when any step threw.
            return created;
        }

        public async Task SaveAsync()
        {
            if (!ManagerSaveLogic.CanEditShippers(_locator))
            {
                _snackbar.Add("You are not authorized to save shippers.", Severity.Warning);
                return;
            }
            await _busy.While(async () =>
            {
                try
                {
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

        private static bool PassFilter(string filter, shipper order)
        {
            if (filter.IsEmpty())
            {
                return true;
            }
            // A numeric filter must equal the shipper number exactly, so "1042" does not match
            // 10420, unlike the substring match in ApplyFilter.
            if (long.TryParse(filter, out var num))
            {
                return order.number == num;
            }
            var nfilter = filter.ToLowerInvariant();
            // Comparing with true treats a shipper whose SearchWords is null as a non-match.
            return order.SearchWords?.Any(w => w.Contains(nfilter, StringComparison.OrdinalIgnoreCase)) == true;
        }

        private void Notify() => OnChange?.Invoke();

        public void Dispose()
        {
            _busy.OnChange -= Notify;
        }
    }
}
