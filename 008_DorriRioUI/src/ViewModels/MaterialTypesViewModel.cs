/*
 * Manages mtype records in the locator's repository. LoadAsync pulls them from MSizeService into
 * the repository, and the displayed list is then rebuilt from the repository, ordered by
 * FirstAlias. ApplyFilter narrows the list in memory by MTypeFilter without a new query. Adds and
 * deletes change the repository at once and are persisted by SaveAsync. Each action raises
 * OnChange.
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

public class MaterialTypesViewModel : IDisposable
{
    private readonly MSizeService _mSizeService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private List<mtype> _types = [];

    public event Action? OnChange;

    public string MTypeFilter { get; set; } = string.Empty;

    public string MSizeFilter { get; set; } = string.Empty;

    public MaterialTypesViewModel(
        MSizeService mSizeService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _mSizeService = mSizeService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    public IRepository Repository => _locator.Repository();

    public bool IsBusy => _busy.IsBusy;

    public IReadOnlyList<mtype> MaterialTypes => _types;

    public mtype? SelectedItem { get; set; }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var items = await _mSizeService.LoadMTypes();
                Repository.StoreItems(items);
                // The list is read back from the repository after storing, not taken straight from
                // the fetch result.
                _types = Repository.Items<mtype>().OrderBy(t => t.FirstAlias).ToList();
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error loading material types: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    public void ApplyFilter()
    {
        var items = Repository.Items<mtype>().AsEnumerable();
        // A blank or whitespace-only filter shows every mtype the repository returns.
        if (!string.IsNullOrWhiteSpace(MTypeFilter))
        {
            // The term is trimmed and matched case-insensitively as a substring of FirstAlias or
            // description; for example, " ste " matches the alias "Steel".
            var term = MTypeFilter.Trim();
            // A null alias or null description counts as no match instead of throwing.
            items = items.Where(t =>
                (t.FirstAlias?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.description?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false));
        }
        _types = items.OrderBy(t => t.FirstAlias).ToList();
        Notify();
    }

    public void NewMaterialType()
    {
        var item = new mtype();
        item.SetNewId();
        Repository.StoreNew(item);
        // The new item is added at the top without applying the filter, so it shows even if the
        // current filter would exclude it.
        _types.Insert(0, item);
        SelectedItem = item;
        Notify();
    }

    public void DeleteSelected(IEnumerable<mtype> items)
    {
        foreach (var item in items.ToList())
        {
            Repository.Delete(item);
        }
        // Rebuilding from the repository drops any active filter; ApplyFilter must run again to
        // restore it.
        _types = Repository.Items<mtype>().OrderBy(t => t.FirstAlias).ToList();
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
