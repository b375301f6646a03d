/*
 * Lists, filters, adds and deletes msize records held in the locator's repository, with
 * IMTypeMSizeCache supplying the data. LoadAsync refreshes the cache and then reads the msize
 * items from the repository. FilterMSizesAsync asks the cache for matches on the type and size
 * filters and stores them in the repository. Adds and deletes change the repository at once but
 * are persisted only by SaveAsync. Each action ends by raising OnChange.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class MaterialSizesViewModel : IDisposable
{
    private readonly IMTypeMSizeCache _sizeCache;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private List<msize> _sizes = [];

    public event Action? OnChange;

    public string MTypeFilter { get; set; } = string.Empty;

    public string MSizeFilter { get; set; } = string.Empty;

    public MaterialSizesViewModel(
        IMTypeMSizeCache sizeCache,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _sizeCache = sizeCache;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    /// <summary>
    /// Evaluated on every use, so each access goes through the locator.
    /// </summary>
    public IRepository Repository => _locator.Repository();

    public bool IsBusy => _busy.IsBusy;

    /// <summary>
    /// Stays false if the load fails, which lets the view tell "not loaded" apart from an empty
    /// result.
    /// </summary>
    public bool HasLoaded { get; private set; }

    public IReadOnlyList<msize> MaterialSizes => _sizes;

    public msize? SelectedItem { get; set; }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await _sizeCache.Refresh();
                // Sorted by mtypeId so that sizes of the same type sit together.
                _sizes = Repository.Items<msize>().OrderBy(s => s.mtypeId).ToList();
                HasLoaded = true;
            }
            catch (Exception ex)
            {
                _snackbar.Add(
                    "Error loading material sizes: " + HttpUserMessage.ForDisplay(ex),
                    Severity.Error);
            }
        });
        Notify();
    }

    public async Task FilterMSizesAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var filtered = await _sizeCache.FindMSizes(MTypeFilter, MSizeFilter);
                Repository.StoreItems(filtered);
                // The list now shows only the filtered matches. DeleteSelected later rebuilds the
                // list from the whole repository, which drops the filter.
                _sizes = filtered.Cast<msize>().OrderBy(s => s.mtypeId).ToList();
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error filtering material sizes: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    public void NewMaterialSize()
    {
        var item = new msize();
        // The id is assigned before StoreNew, so the repository receives the item with its
        // identity already set.
        item.SetNewId();
        Repository.StoreNew(item);
        // The item is inserted at the top instead of re-sorting, so the new row appears first
        // until the next rebuild.
        _sizes.Insert(0, item);
        SelectedItem = item;
        Notify();
    }

    public void DeleteSelected(IEnumerable<msize> items)
    {
        // ToList snapshots the selection first, so the loop is unaffected if the passed sequence
        // is backed by a collection that the deletes change.
        foreach (var item in items.ToList())
        {
            Repository.Delete(item);
        }
        _sizes = Repository.Items<msize>().OrderBy(s => s.mtypeId).ToList();
        Notify();
    }

    public async Task SaveAsync()
    {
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

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
