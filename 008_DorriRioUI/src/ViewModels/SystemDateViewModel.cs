/*
 * Edits the locator's system date. The date is copied into Date at construction and on each
 * LoadAsync, and SaveAsync writes it back inside the busy wrapper. A success or failure message is
 * shown through the snackbar, and OnChange is raised after each load and save.
 */
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Edits the locator system date.</summary>
public class SystemDateViewModel : IDisposable
{
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    public event Action? OnChange;

    public SystemDateViewModel(BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        Date = _locator.SystemDate;
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    public string Title => "System Date";

    /// <summary>
    /// A working copy. Changing it has no effect on the locator until SaveAsync runs.
    /// </summary>
    public DateTime Date { get; set; }

    public async Task LoadAsync()
    {
        Date = _locator.SystemDate;
        Notify();
        await Task.CompletedTask;
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // The only step here that can throw is this assignment. A failure is reported and
                // Date keeps the edited value.
                _locator.SystemDate = Date;
                _snackbar.Add("System date updated.", Severity.Success);
                await Task.CompletedTask;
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
