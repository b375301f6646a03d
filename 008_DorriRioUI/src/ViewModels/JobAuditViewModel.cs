/*
 * Backs a job audit screen by loading jobs from the job service, narrowing them by a search term,
 * and saving the shared repository. LoadAsync replaces the job list and then calls ApplyFilter.
 * SaveAsync flushes every pending repository change. Each long-running step runs under the shared
 * BusyService. Busy changes and list changes reach the view through OnChange, and Dispose must be
 * called to detach from the busy service.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Blazor;
using Calteto.Repository;
using Dorririo.ViewModels;
using MudBlazor;

namespace Dorririo.UI.ViewModels;

public class JobAuditViewModel : IDisposable
{
    private readonly JobFunctionService _jobService;
    private readonly BusinessFunctionService _customerService;
    private readonly BidFunctionService _bidService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    public JobAuditViewModel(JobFunctionService jobService,
        BusinessFunctionService customerService, BidFunctionService bidService,
        BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        _jobService = jobService;
        _customerService = customerService;
        _bidService = bidService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // Relays busy-state changes so the view redraws when IsBusy flips; Dispose removes this
        // handler.
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;

    public ILocator Locator => _locator;

    public string Title => "Job Audit";
    public bool IsBusy => _busy.IsBusy;

    private List<job> _jobs = new();
    public IReadOnlyList<job> Jobs => _jobs;
    public job? SelectedJob { get; set; }
    public string SearchText { get; set; } = string.Empty;
    public bool ActiveOnly { get; set; } = true;

    public async Task LoadAsync()
    {
        // Failures are reported through the snackbar and never thrown to the caller, so a failed
        // load leaves the previous list in place.
        await _busy.While(async () =>
        {
            try
            {
                var parameters = new JobQueryParameters { Active = ActiveOnly };
                // Only the ActiveOnly flag goes to the service; the text search is applied locally
                // afterwards.
                _jobs = (await _jobService.FindJobs(parameters)).ToList();
                ApplyFilter();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading jobs: {ex.Message}", Severity.Error);
            }
        });
    }

    public void ApplyFilter()
    {
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            Notify();
            return;
        }
        var term = SearchText.Trim().ToLowerInvariant();
        // Filters _jobs in place, so repeated calls narrow the already narrowed list, and clearing
        // SearchText restores nothing until LoadAsync runs again. For example, " AB " becomes "ab"
        // and matches number "J-AB12". A job whose number and name are both null never matches.
        _jobs = _jobs
            .Where(j => (j.number?.ToLowerInvariant().Contains(term) ?? false) ||
                        (j.name?.ToLowerInvariant().Contains(term) ?? false))
            .ToList();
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
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });
        // Notifies after the busy scope ends, so the view sees the final busy state as well as any
        // save result.
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose() => _busy.OnChange -= Notify;
}
