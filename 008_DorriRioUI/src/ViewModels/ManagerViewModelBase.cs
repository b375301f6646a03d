/*
 * Shared base for list-managing view models over one document type. A subclass supplies
 * FetchItemsAsync to load items and ApplyFilter to derive FilteredItems from AllItems. The base
 * exposes the filtered list, the selection, busy state and save. SearchAsync runs the fetch and
 * then the filter inside BusyService. SaveAsync checks task-edit permission before saving the
 * whole repository.
 */
using MudBlazor;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public abstract class ManagerViewModelBase<T> : IDisposable
    where T : class, IDocument
{
    protected readonly BusyService Busy;
    protected readonly ISnackbar Snackbar;
    protected readonly ILocator Locator;

    /// <summary>
    /// AllItems holds the last fetch, and Items exposes FilteredItems. ApplyFilter must therefore
    /// fill FilteredItems, or the view shows nothing.
    /// </summary>
    protected List<T> AllItems = [];
    protected List<T> FilteredItems = [];

    protected ManagerViewModelBase(
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        Busy = busy;
        Snackbar = snackbar;
        Locator = locator;
        Busy.OnChange += Notify;
    }

    public event Action? OnChange;

    public bool IsBusy => Busy.IsBusy;

    public IReadOnlyList<T> Items => FilteredItems;

    public T? SelectedItem { get; set; }

    public abstract Task LoadAsync();

    public virtual async Task SearchAsync()
    {
        await Busy.While(async () =>
        {
            try
            {
                var items = await FetchItemsAsync();
                // AllItems is replaced before ApplyFilter runs, so the subclass filter reads fresh
                // data. When the fetch fails, both lists keep their old contents.
                AllItems = items.ToList();
                ApplyFilter();
            }
            catch (Exception ex)
            {
                Snackbar.Add("Error loading: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    public virtual async Task SaveAsync()
    {
        // The permission check sits outside the busy wrapper, so a refused save never shows the
        // busy state.
        if (!ManagerSaveLogic.CanEditTasks(Locator))
        {
            Snackbar.Add("You are not authorized to save tasks.", Severity.Warning);
            return;
        }

        await Busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(Locator.Repository());
                Snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add("Save failed: " + ex.Message, Severity.Error);
            }
        });
    }

    protected void Notify() => OnChange?.Invoke();

    protected abstract Task<IReadOnlyList<T>> FetchItemsAsync();

    protected abstract void ApplyFilter();

    public void Dispose()
    {
        Busy.OnChange -= Notify;
    }
}
