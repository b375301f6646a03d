using MudBlazor;
using Cards.Documents;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Backs the "Edit Company" screen: loads the caller's office (<see cref="Company"/>) and
/// its company-wide default bidding rates, and saves edits. The default rates are edited
/// in place and the one save stores everything.
/// </summary>
public class CompanyViewModel : IDisposable
{
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    public event Action? OnChange;

    public CompanyViewModel(BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    /// <summary>The loaded office, or <c>null</c> until <see cref="LoadAsync"/> finishes.</summary>
    public Company? CurrentCompany { get; set; }

    /// <summary>The company's default bidding rates -- the scope editor's target.</summary>
    public IBidRates? CurrentScopeItem { get; set; }

    public string Title => "Edit Company";

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var company = await _locator.GetCompany();
                // The fetched company is stored in the repository, so the later repository-wide
                // save includes edits made to it.
                CurrentCompany = _locator.Repository().StoreItem(company);
                // The scope editor works on the company's own rates object, so its edits land in
                // the stored company with no copy-back.
                CurrentScopeItem = CurrentCompany?.DefaultBiddingRates;
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading company: {ex.Message}", Severity.Error);
            }
        });
    }

    public async Task SaveAsync()
    {
        // Checked before the busy wrapper, so an unauthorized user gets a warning and the busy
        // state never changes.
        if (!ManagerSaveLogic.CanEditCompany(_locator))
        {
            _snackbar.Add("You are not authorized to save company settings.", Severity.Warning);
            return;
        }

        await _busy.While(async () =>
        {
            try
            {
                // Saves the whole repository rather than only the company, so any other pending
                // changes in it are saved as well.
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository(), CancellationToken.None);
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });

        // Runs after the busy scope ends, so the view redraws with the final busy state on both
        // success and failure.
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
