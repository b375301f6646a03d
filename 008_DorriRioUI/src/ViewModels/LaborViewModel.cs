/*
 * Searches labor records by job, employee, work-date range and pay-date range through
 * LaborService, and exposes the results as a read-only list. The view binds the filter properties,
 * and they are read only when SearchAsync runs. LoadAsync is the same search run with the current
 * filters. Clear resets the filters and the results without querying. SaveAsync writes pending
 * repository changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using DateRange = Cards.Documents.DateRange;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class LaborViewModel : IDisposable
{
    private readonly LaborService _laborService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private List<Labor> _labor = [];

    public event Action? OnChange;

    public LaborViewModel(
        LaborService laborService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _laborService = laborService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // Both ranges start as empty DateRange objects, so they are non-null until the view
        // replaces them.
        Date = new DateRange();
        PayDate = new DateRange();
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    public string Title => "Labor";

    public IReadOnlyList<Labor> LaborItems => _labor;

    public string? Employee { get; set; }

    public string? Job { get; set; }

    public DateRange Date { get; set; }

    public DateRange PayDate { get; set; }

    public bool Summarize { get; set; }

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
                // Blank or whitespace-only employee text is passed as null rather than as blank
                // text; for example, "  " becomes null.
                var empId = string.IsNullOrWhiteSpace(Employee) ? null : Employee;
                var result = await _laborService.LoadLabor(Job, Date, PayDate, empId);
                // Only a successful load replaces the list, so on failure the previous results
                // stay in place.
                _labor = result.ToList();
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error loading labor: " + ex.Message, Severity.Error);
            }
        });
    }

    public void Clear()
    {
        Employee = null;
        Job = null;
        // Null-conditional because Date and PayDate have public setters and may have been set to
        // null.
        Date?.Clear();
        PayDate?.Clear();
        // Results are cleared locally; no new search runs.
        _labor = [];
        Notify();
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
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
