using Dorririo.ViewModels;
using Cards;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using System.Collections.Generic;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using System.Linq;

namespace Dorririo.UI.ViewModels
{
    /// <summary>
    /// MVVM model for the Shipper editor.  Handles loading a shipper and its
    /// items, adding/removing items, and saving the repository contents.
    /// </summary>
    public class ShipperViewModel : IDisposable, UI.Shell.IShellCloseable
    {
        public event Action? OnChange;
        /// <summary>
        /// Each editor gets its own repository id, so edits to one open shipper stay apart from the
        /// manager list and from other tabs.
        /// </summary>
        private readonly string _shellRepositoryId = Guid.NewGuid().ToString("N");
        private readonly ShipperService _shipperService;
        private readonly BusinessFunctionService _customerService;
        private readonly IMTypeMSizeCache _sizeCache;
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly Calteto.Repository.ILocator _locator;

        public ShipperViewModel(
            ShipperService shipperService,
            BusinessFunctionService customerService,
            IMTypeMSizeCache sizeCache,
            BusyService busy,
            ISnackbar snackbar,
            Calteto.Repository.ILocator locator)
        {
            _shipperService = shipperService;
            _customerService = customerService;
            _sizeCache = sizeCache;
            _busy = busy;
            _snackbar = snackbar;
            _locator = locator;
            _busy.OnChange += Notify;
        }

        public Calteto.Repository.ILocator Locator => _locator;

        public Calteto.Repository.IRepository Repository
            => _locator.Repository(_shellRepositoryId);

        /// <summary>
        /// <see cref="IsBusy"/> — from shared <see cref="BusyService"/> across tabs/viewmodels.
        /// </summary>
        public bool IsBusy => _busy.IsBusy;

        /// <summary>
        /// Convenience accessor for the size cache used by child lookup logic.
        /// </summary>
        public IMTypeMSizeCache SizeCache => _sizeCache;

        /// <summary>
        /// The shipper currently being edited.  Set by <see cref="LoadShipperByNumberAsync"/>
        /// and used by the view for binding.
        /// </summary>
        public shipper? CurrentOrder { get; set; }

        /// <summary>
        /// The items associated with the current shipper.
        /// </summary>
        public IReadOnlyList<shipperitem> CurrentItems => CurrentOrder?.Items(_locator)?.ToList()
            ?? new List<shipperitem>();

        /// <summary>
        /// Active customers list, helpful for prospect picks in the editor.
        /// </summary>
        public IEnumerable<business> Customers => Repository.Items<business>().Where(b => b.IsCustomer).OrderBy(b => b.name);

        /// <summary>
        /// Load a shipper by number and store it for editing.
        /// </summary>
        public async Task LoadShipperByNumberAsync(long shipperNumber)
        {
            await _busy.While(async () =>
            {
                try
                {
                    // Customers load first so the Customers list and prospect lookups can resolve
                    // as soon as the shipper appears.
                    await _customerService.LoadCustomersIntoCache();
                    var recs = await _shipperService.LoadShipper(shipperNumber);
                    // The store's instance is the one edited: a shipper it already held stays its copy.
                    recs = Repository.StoreItems(recs);
                    // With no match CurrentOrder becomes null and no lines are loaded; the editor
                    // then shows "Shipper" as its name.
                    CurrentOrder = recs.FirstOrDefault();
                    if (CurrentOrder != null)
                    {
                        await LoadShipperItemsAsync(CurrentOrder.number);
                    }
                }
                catch (Exception ex)
                {
                    _snackbar.Add($"Error loading shipper #{shipperNumber}: {ex.Message}", Severity.Error);
                }
            });
            Notify();
        }

        /// <summary>
        /// Load the items for the specified shipper number.
        /// </summary>
        public async Task LoadShipperItemsAsync(long shipperNumber)
        {
            // Runs outside the busy wrapper when called directly, and its errors are not caught
            // here.
            var items = await _shipperService.LoadShipperItems(shipperNumber);
            Repository.StoreItems(items);
            Notify();
        }

        /// <summary>
        /// Add a blank item to the shipper and store it in the repository.
        /// </summary>
        public void AddShipperItem()
        {
            if (CurrentOrder == null)
            {
                return;
            }
            var item = new shipperitem();
            item.SetAsNew();
            item.number = CurrentOrder.number;
            // A new line takes the shipper's date, or the current local time when the shipper has
            // none.
            item.orderedOn = CurrentOrder.date ?? DateTime.Now;
            // The sort number comes from the lines already parented on the shipper, so a new line
            // sorts after them.
            item.sortNumber = CurrentOrder.Items(_locator).NextPartSort();
            Repository.StoreNew(item);
            Notify();
        }

        /// <summary>
        /// Delete items from the shipper and remove them from the repository.
        /// </summary>
        public void DeleteShipperItems(IEnumerable<shipperitem> items)
        {
            // Null or empty input changes nothing and skips the recalculation.
            if (items == null || !items.Any())
            {
                return;
            }
            // A copy is enumerated so the caller's sequence can be the live items list while
            // deletions happen.
            foreach (var d in items.ToList())
            {
                // The message names the line by its mark, or by its description when the mark is
                // blank.
                var desc = string.IsNullOrWhiteSpace(d.mark) ? d.description : d.mark;
                try
                {
                    // Only delete when the item is actually parented on the shipper.
                    if (!(CurrentOrder?.Items(_locator).Contains(d) ?? false))
                    {
                        continue;
                    }

                    // Deletion goes to this editor's repository; the Items check after it catches
                    // a line still parented on the shipper.
                    Repository.Delete(d);
                    // Verify removal.
                    if (CurrentOrder!.Items(_locator).Contains(d))
                    {
                        _snackbar.Add("Could not delete " + desc + ".", Severity.Error);
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Could not delete " + desc + ": " + ex.Message, Severity.Error);
                }
            }
            // Totals are recalculated once from the remaining lines, after all deletions, even
            // when some failed.
            CurrentOrder?.ReCalc(CurrentOrder?.Items(_locator).ToList() ?? new List<shipperitem>());
            Notify();
        }

        /// <summary>
        /// Save the repository contents to the server.
        /// </summary>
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

        /// <summary>
        /// Unsaved state is read from this editor's own repository only, so changes in the manager
        /// list or in other editors do not count.
        /// </summary>
        bool UI.Shell.IShellCloseable.HasUnsavedChanges => UI.Shell.ShellDocumentClose.HasUnsavedChanges(Repository);

        string UI.Shell.IShellCloseable.DisplayName
            => CurrentOrder is null ? "Shipper" : "Shipper# " + CurrentOrder.number.ToString();

        /// <summary>
        /// The close prompt saves through SaveAsync, so the permission check and snackbar messages
        /// also apply when closing.
        /// </summary>
        Task<bool> UI.Shell.IShellCloseable.SaveAsync()
            => UI.Shell.ShellDocumentClose.SaveAsync(Repository, SaveAsync);

        void UI.Shell.IShellCloseable.DiscardChanges()
        {
        }

        private void Notify() => OnChange?.Invoke();

        public void Dispose()
        {
            _busy.OnChange -= Notify;
        }
    }
}
