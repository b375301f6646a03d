using Cards.Documents;
using Cards.Services;
using MudBlazor;
using DateRange = Cards.Documents.DateRange;
using Dorririo.UI.Hosting;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using IDialogService = MudBlazor.IDialogService;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Report picker: loads the report list, collects date options per report category and opens the
/// selected report through the host.
/// </summary>
public class ReportSelectionViewModel : IDisposable
{
    private readonly ReportService _reportService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private readonly IReportsHost _host;
    private readonly IDialogService _dialogs;
    private List<ReportInfo> _reports = [];
    private readonly Dictionary<string, object?> _parameterValues = [];

    public event Action? OnChange;

    public ReportSelectionViewModel(ReportService reportService, BusyService busy, ISnackbar snackbar,
        ILocator locator, IReportsHost host, IDialogService dialogs)
    {
        _reportService = reportService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _host = host;
        _dialogs = dialogs;
        // This subscription is removed in Dispose; without it the shared busy service would keep
        // this instance alive and keep raising its change event.
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;
    public bool IsBusy => _busy.IsBusy;
    public string Title => "Reports";
    public IReadOnlyList<ReportInfo> Reports => _reports;
    public ReportInfo? SelectedReport { get; set; }
    public string? LoadError { get; private set; }
    public bool HasLoaded { get; private set; }

    /// <summary>The "N unreadable report(s)" line from the last successful <see cref="LoadAsync"/>,
    /// or null when that load skipped nothing.</summary>
    public string? ListWarning { get; private set; }

    /// <summary>Per-report warning from the most recent open, prefixed with the report's name. Reset on
    /// every open and left null when the last open raised none, so a stale line never outlives the open
    /// that set it.</summary>
    public string? ReportWarning { get; private set; }
    public bool CanOpenReports => _host.IsAvailable;
    /// <summary>
    /// Opening is refused while busy, so a second open cannot start while another is still running.
    /// </summary>
    public bool CanOpenSelected => CanOpenReports && SelectedReport is not null && !IsBusy;

    /// <summary>
    /// The runtime-parameter requirements for the selected report's category
    /// (<see cref="MainMenuReportParameters"/>).
    /// </summary>
    public IReadOnlyList<ReportParameterRequirement> SelectedParameters =>
        MainMenuReportParameters.Required(SelectedReport?.ReportGroup);

    /// <summary>
    /// The value currently entered for a labeled runtime parameter, or null. Stored under the label,
    /// never the raw parameter name.
    /// </summary>
    public object? ParameterValue(string label) =>
        _parameterValues.GetValueOrDefault(label);

    /// <summary>
    /// The date range entered for a labeled runtime parameter (null when unset).
    /// </summary>
    public DateRange? DateRangeValue(string label) =>
        ParameterValue(label) as DateRange;

    public void SetDateRange(string label, DateTime? start, DateTime? end)
    {
        // Setting a range replaces any earlier value for the same label.
        _parameterValues[label] = DateRangeEX.FromStartEnd(start, end);
        Notify();
    }

    /// <summary>
    /// The reason the selected report can't be opened this way, or null. <c>MainMenuReportParameters.MissingMessage</c>
    /// owns the wording; kept as a method so it reads this instance's <see cref="ParameterValue"/>.
    /// </summary>
    public string? MissingParametersMessage(ReportOpenKind kind) =>
        MainMenuReportParameters.MissingMessage(kind, SelectedReport?.ReportGroup, ParameterValue);

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // Count the reports skipped for unreadable rows while the list loads.
                using var unreadable = UnreadableRowScope.Begin();
                // The warning is read while the scope is still open, so the skipped count covers
                // only this load.
                _reports = (await _reportService.LoadAutomaticReports()).ToList();
                ListWarning = ReportService.UnreadableReportsWarning(unreadable.Skipped);
                // A successful load clears an earlier error; a failed load keeps the previous list
                // and leaves HasLoaded unchanged.
                LoadError = null;
                HasLoaded = true;
            }
            catch (Exception ex)
            {
                LoadError = ReportService.LoadFailureMessage(ex);
                _snackbar.Add(LoadError, Severity.Error);
                await _locator!.SendErrorAsync(ex);
            }
            Notify();
        });
    }

    /// <summary>
    /// Previews or prints the selected report via the host, with the busy cover up. A failure to show the
    /// report is reported in a snackbar rather than escaping the event — BusyService.While lets exceptions
    /// propagate.
    /// </summary>
    public async Task OpenAsync(ReportOpenKind kind)
    {
        var report = SelectedReport;
        if (report is null || !CanOpenReports)
            return;

        // A report whose options were not entered would otherwise open against nothing.
        var missing = MissingParametersMessage(kind);
        if (missing is not null)
        {
            // The check runs before the busy cover goes up, so the message box is never hidden
            // behind it.
            await _dialogs.ShowMessageBoxAsync("Reports", missing, "OK");
            return;
        }

        // The copy keeps this shared instance isolated from the host's work.
        var values = new Dictionary<string, object?>(_parameterValues);
        // The warning is cleared before the open, so a failed open leaves no line from an earlier
        // report.
        ReportWarning = null;
        await _busy.While(async () =>
        {
            try
            {
                var warning = UnreadableRows.ReportWarning(await _host.OpenAsync(report, kind, values));
                if (warning is not null)
                    ReportWarning = $"{report.Name}: {warning}";
            }
            catch (Exception ex) { _snackbar.Add($"{report.Name} could not be opened: {ex.Message}", Severity.Error); await _locator!.SendErrorAsync(ex); }
        });
        Notify();
    }

    /// <summary>
    /// Saves the manager's pending changes, when the signed-in user may edit reports.
    /// </summary>
    public async Task SaveAsync()
    {
        // The permission check comes before the busy cover, so a refused save never shows it.
        if (!ManagerSaveLogic.CanEditReports(_locator))
        {
            _snackbar.Add("You are not authorized to save reports.", Severity.Warning);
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

    public void Dispose() => _busy.OnChange -= Notify;
}
