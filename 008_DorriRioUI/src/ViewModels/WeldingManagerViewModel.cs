/*
 * Backs a paged welder-qualification list. LoadAsync starts a service query filtered by Filter
 * with pages of 20, and LoadMoreAsync appends further pages from that same query. Both register
 * their results in the repository. New and deleted qualifications remain pending in the repository
 * until SaveAsync writes them, and OnChange, also raised on busy changes, tells the view to
 * re-render.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;
using Dorririo.ViewModels;

namespace Dorririo.UI.ViewModels;

public class WeldingManagerViewModel : IDisposable
{
    private readonly WelderQualificationService _wqService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    /// <summary>
    /// Null until the first LoadAsync, so LoadMoreAsync does nothing before then.
    /// </summary>
    private PagedQuery<WelderQualification>? _pagedResults;
    public event Action? OnChange;
    private List<WelderQualification> _qualifications = [];

    /// <summary>
    /// Read only when LoadAsync starts a new query; changing it has no effect on LoadMoreAsync.
    /// </summary>
    public string Filter { get; set; } = string.Empty;

    public WeldingManagerViewModel(
        WelderQualificationService wqService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _wqService = wqService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;
    public bool IsBusy => _busy.IsBusy;
    public string Title => "Welder Qualifications";

    public IReadOnlyList<WelderQualification> Qualifications => _qualifications;
    public WelderQualification? CurrentQualification { get; set; }

    public async Task LoadAsync() =>
        await _busy.While(async () =>
        {
            try
            {
                // Cleared first, so a failed load leaves an empty list rather than stale rows.
                _qualifications = [];
                _pagedResults = _wqService.PagedQuery(Filter, 20);
                var loaded = await _pagedResults.ExecuteNext();
                _qualifications = [.. _locator.Repository().StoreItems(loaded)];
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading qualifications: {HttpUserMessage.ForDisplay(ex)}", Severity.Error);
            }
        });

    public async Task LoadMoreAsync()
    {
        if (_pagedResults == null)
            return;

        await _busy.While(async () =>
        {
            try
            {
                var loaded = await _pagedResults.ExecuteNext();
                var more = _locator.Repository().StoreItems(loaded).ToList();
                // A new list is built instead of adding in place, so a list already handed out
                // through Qualifications keeps its old contents.
                _qualifications = [.. _qualifications, .. more];
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading more: {ex.Message}", Severity.Error);
            }
        });
    }

    public void NewQualification()
    {
        var q = new WelderQualification();
        q.SetNewId();
        // Both dates default to today's local date with the time set to midnight.
        q.TestDate = DateTime.Now.Date;
        q.DateSigned = DateTime.Now.Date;
        _locator.Repository().StoreNew(q);
        _qualifications = [.. _qualifications, q];
        CurrentQualification = q;
        Notify();
    }

    public void DeleteQualification()
    {
        if (CurrentQualification is null)
            return;
        // Records a pending deletion that SaveAsync later writes to the repository.
        _locator.Repository().Delete(CurrentQualification);
        _qualifications = [.. _qualifications.Where(q => q != CurrentQualification)];
        CurrentQualification = null;
        Notify();
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                // Reports success whenever the save call returns without throwing.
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

    public void Dispose() => _busy.OnChange -= Notify;
}
