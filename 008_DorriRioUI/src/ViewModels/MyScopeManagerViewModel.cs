/*
 * Lists active work scopes for the signed-in user and saves repository edits to them. LoadAsync
 * stamps the current user id onto the query parameters, fetches matching scopes and keeps the
 * instances returned by the repository. SaveAsync checks edit permission and then saves the whole
 * repository. Both run inside the shared busy scope, report failures as snackbars, and raise
 * OnChange; Dispose removes the busy subscription.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Manager scopes filtered to the current user, with save/reload.</summary>
public class MyScopeManagerViewModel : IDisposable
{
    private readonly WorkScopeService _scopeService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    public event Action? OnChange;

    private List<WorkScope> _scopes = new();

    public MyScopeManagerViewModel(
        WorkScopeService scopeService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _scopeService = scopeService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;

        // Parameters is created once and reused across loads, so filter changes made through it
        // persist between calls.
        Parameters = new WorkScopeQueryParameters { Active = true };
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    public string Title => "My Scopes";

    public IReadOnlyList<WorkScope> Scopes => _scopes;

    public WorkScope? SelectedScope { get; set; }

    public WorkScopeQueryParameters Parameters { get; set; }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // Set on every load so the query follows whoever is signed in now; it is null when
                // no user is signed in.
                Parameters.UserId = _locator.Current.CurrentUser()?.Id;
                var items = await _scopeService.FindScope(Parameters);
                // The list holds the items StoreItems returns, not the ones fetched, so edits go
                // to the repository's tracked objects.
                items = _locator.Repository().StoreItems(items);
                _scopes = items.ToList();
                Notify();
            }
            catch (Exception ex)
            {
                // On failure _scopes keeps its previous contents.
                _snackbar.Add("Error loading scopes: " + ex.Message, Severity.Error);
            }
        });
    }

    public async Task SaveAsync()
    {
        // The permission check runs before the busy scope, so a refusal shows a warning and
        // returns without raising OnChange.
        if (!ManagerSaveLogic.CanEditJobs(_locator))
        {
            _snackbar.Add("You are not authorized to save scopes.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // Saves every pending change in the repository, not only scope changes.
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
            }
        });
        // Raised whether the save succeeded or failed, after the busy scope has ended.
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose() => _busy.OnChange -= Notify;
}
