using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels.WorkScope;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Work scope list and selection for a job page, over
/// <see cref="DocumentScopeLogic"/>.  Instance-scoped — one per job
/// page, so the find/select state dies with the page.
/// </summary>
public class JobScopeViewModel : IDisposable
{
    #region Fields

    private readonly DocumentScopeLogic _logic;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private job? _document;
    private IRepository? _repository;
    private List<WorkScope> _scopes = new();
    private WorkScope? _selectedScope;

    #endregion

    #region Constructors

    public JobScopeViewModel(
        DocumentScopeLogic logic,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _logic = logic;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;

        // Busy changes re-render subscribers; Dispose must unhook this or the shared BusyService
        // keeps the view model alive.
        _busy.OnChange += Notify;
    }

    #endregion

    #region Public Members

    public event Action? OnChange;

    public IReadOnlyList<WorkScope> Scopes => _scopes;

    public bool IsBusy => _busy.IsBusy;

    public WorkScope? SelectedScope
    {
        get => _selectedScope;
        set
        {
            // Reference equality, not value equality, so reassigning the same instance raises no
            // change notice.
            if (ReferenceEquals(_selectedScope, value)) return;
            _selectedScope = value;
            Notify();
        }
    }

    public async Task BindAsync(job document, IRepository repository)
    {
        _document = document;
        _repository = repository;
        // The field is set directly so binding raises no notice of its own; the closing Notify in
        // FindScopesAsync covers it.
        _selectedScope = null;
        await FindScopesAsync();
    }

    /// <summary>
    /// Populate <see cref="Scopes"/> from <see cref="DocumentScopeLogic"/>
    /// and notify subscribers.  The closing <see cref="Notify"/> publishes
    /// whichever of the new list, the empty list, or the error fallback
    /// is current.
    /// </summary>
    public Task FindScopesAsync()
    {
        return _busy.While(async () =>
        {
            // With no bound job the list is emptied rather than left holding a previous job's
            // scopes.
            if (_document is null)
            {
                _scopes = new();
                Notify();
                return;
            }

            try
            {
                var found = await _logic.FindScopesAsync(_document);
                _scopes = found.ToList();
                // Store the loaded scopes in the repository's cache.
                _repository?.StoreItems(_scopes);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading scopes: {ex.Message}", Severity.Error);
                // On failure the list is cleared, so a stale list is never shown beside the error
                // notice.
                _scopes = new();
            }

            Notify();
        });
    }

    /// <summary>
    /// Create a new scope and bind it to the current document via
    /// <see cref="DocumentScopeLogic"/>, using the bound repository.
    /// </summary>
    public async Task NewScopeAsync()
    {
        if (_document is null || _repository is null) return;
        // Without a current user nothing is created, and no notice is shown.
        if (_locator.Current.CurrentUser() is null) return;

        var newScope = _logic.CreateNewScope(_repository, _locator);
        _logic.GlueScopeToDocument(newScope, _document, _locator);
        // The new scope is added only to the in-memory list here; no repository store is called in
        // this method.
        _scopes.Add(newScope);
        SelectedScope = newScope;
        Notify();
    }

    /// <summary>
    /// Remove the currently-selected scope from both the in-memory
    /// list and the repository.  Reports failures through the snackbar.
    /// </summary>
    public void DeleteSelectedScope()
    {
        if (_repository is null || SelectedScope is null)
        {
            // A selection with no repository bound is reported as a failed delete, while no
            // selection returns silently.
            if (SelectedScope is not null)
            {
                _snackbar.Add($"Could not delete scope {SelectedScope.Number}.", Severity.Error);
            }
            return;
        }

        var scope = SelectedScope;

        try
        {
            _repository.Delete(scope);
            // The repository delete runs first, so a scope missing from the list is reported even
            // though the repository call has already been made.
            if (!_scopes.Remove(scope)) {
                _snackbar.Add($"Could not delete scope {scope.Number}.", Severity.Error);
                return;
            }
            SelectedScope = null;
            Notify();
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Could not delete scope {scope.Number}: {ex.Message}", Severity.Error);
        }
    }

    public async Task RenumberScopesAsync()
    {
        if (_document is null || _repository is null) return;

        await _busy.While(async () =>
        {
            try
            {
                await _logic.RenumberScopesAsync(_document, _repository);
                // Nested inside the outer While, so busy state brackets both the renumber and the
                // reload.
                await FindScopesAsync();
                // Success is reported even if the reload failed, since FindScopesAsync reports its
                // own errors and does not throw.
                _snackbar.Add("Scopes renumbered.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error renumbering scopes: {ex.Message}", Severity.Error);
            }
        });
    }

    #endregion

    #region Internals

    private void Notify() => OnChange?.Invoke();

    public void Dispose() => _busy.OnChange -= Notify;

    #endregion
}
