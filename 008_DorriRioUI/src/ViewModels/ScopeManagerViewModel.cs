/*
 * Loads work scopes from the scope service using the current query Parameters, which start as
 * active-only, and registers them in the shared repository so that SaveAsync can save edits to
 * them. The loaded set is kept unfiltered, and ApplyFilter narrows it into Scopes in memory, so
 * typing a search needs no server round trip. Each change to the busy state, each filter pass and
 * each save attempt raises OnChange.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class ScopeManagerViewModel : IDisposable
{
    private readonly WorkScopeService _scopeService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private List<WorkScope> _scopes = [];
    private List<WorkScope> _loadedScopes = [];

    public event Action? OnChange;

    public string SearchText { get; set; } = string.Empty;

    /// <summary>
    /// Starts with search parameters that look for active scopes.
    /// </summary>
    public ScopeManagerViewModel(WorkScopeService scopeService, BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        _scopeService = scopeService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // SearchAsync reads whatever query parameters are set at that moment, so replacing them
        // takes effect only on the next search.
        Parameters = new WorkScopeQueryParameters { Active = true };
        _busy.OnChange += Notify;
    }
    public ILocator Locator => _locator;
    public bool IsBusy => _busy.IsBusy;
    public bool HasLoaded { get; private set; }
    public string Title => "Scope Manager";
    public IReadOnlyList<WorkScope> Scopes => _scopes;
    public WorkScope? SelectedScope { get; set; }
    public WorkScopeQueryParameters Parameters { get; set; }

    public async Task LoadAsync()
    {
        await SearchAsync();
    }

    public async Task SearchAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var items = await _scopeService.FindScope(Parameters);
                // Scopes are stored in the repository so that edits made to them are included in
                // SaveAsync's repository save.
                _locator.Repository().StoreItems(items);
                // This is the unfiltered base that ApplyFilter always narrows from, so clearing
                // the search brings back every loaded scope without querying again.
                _loadedScopes = items.ToList();
                _scopes = _loadedScopes;
                // This re-applies any search text still entered to the newly loaded set, and it
                // raises OnChange.
                ApplyFilter();
                HasLoaded = true;
            }
            catch (Exception ex) { _snackbar.Add($"Error loading scopes: {HttpUserMessage.ForDisplay(ex)}", Severity.Error); }
        });
    }

    /// <summary>
    /// Applies the current Search text as a case-insensitive filter across the scope number and job scope number.
    /// Operates over the loaded set, so it is cheap to call on every keystroke; an empty filter restores all scopes.
    /// </summary>
    public void ApplyFilter()
    {
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            _scopes = _loadedScopes;
            Notify();
            return;
        }

        // For example, the text " AB " becomes "ab", which matches a scope numbered "SC-AB12". A
        // scope whose number is null does not match on that field.
        var term = SearchText.Trim().ToLowerInvariant();
        _scopes = _loadedScopes
            .Where(s => (s.Number?.ToLowerInvariant().Contains(term) ?? false)
                || (s.JobScopeNumber?.ToLowerInvariant().Contains(term) ?? false))
            .ToList();
        Notify();
    }

    public async Task SaveAsync()
    {
        // The permission is checked before the busy cover goes up, and a denied save returns
        // without raising OnChange.
        if (!ManagerSaveLogic.CanEditJobs(_locator))
        {
            _snackbar.Add("You are not authorized to save scopes.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator!.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex) { _snackbar.Add($"Save failed: {ex.Message}", Severity.Error); }
        });
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    /// <summary>
    /// This unsubscribes from the busy service so it stops calling into a disposed view model.
    /// </summary>
    public void Dispose() => _busy.OnChange -= Notify;
}
