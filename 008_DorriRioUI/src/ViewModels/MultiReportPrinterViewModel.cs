/*
 * Holds the payroll report printer's form state: the week-ending, pay and WIP dates plus one flag
 * per report type, all exposed as settable properties for binding. The constructor fills date
 * defaults and subscribes to the busy service so busy changes reach the page through OnChange.
 * SaveAsync posts an informational snackbar. RunReportsAsync sets Status and shows it inside a
 * busy scope. Dispose must be called to drop the busy subscription.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using DateRange = Cards.Documents.DateRange;
using System;
using System.Threading.Tasks;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.ViewModels;

/// <summary>Payroll multi-report printer settings (dates and which reports).</summary>
public class MultiReportPrinterViewModel : IDisposable
{
    private readonly TimeCardService _timeService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    /// <summary>
    /// Raised after loads, saves, report runs and every busy change, so the page can re-render.
    /// </summary>
    public event Action? OnChange;

    public string Status { get; set; } = string.Empty;

    public MultiReportPrinterViewModel(
        TimeCardService timeService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _timeService = timeService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;

        // Both ranges are EXACT single dates taken from PreviousSaturday and NextFriday, with
        // .Date cutting off the time of day, while WIPDateTo keeps the current time; WEDateTo is
        // not set here, so it starts as default(DateTime).
        WEDate = new DateRange { Start = DateTime.Now.PreviousSaturday().Date, Type = DateRangeType.EXACT };
        PayDate = new DateRange { Start = DateTime.Now.NextFriday().Date, Type = DateRangeType.EXACT };
        WIPDateTo = DateTime.Now;

        // The busy service's event holds a delegate to this instance until Dispose removes it.
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    public string Title => "Payroll Reports";

    public DateRange WEDate { get; set; }

    public DateTime WEDateTo { get; set; }

    public DateTime WIPDateTo { get; set; }

    public DateRange PayDate { get; set; }

    public bool ExportTC { get; set; }

    public bool ExportDTS { get; set; }

    public bool ExportLaborSummary { get; set; }

    public bool ExportWC { get; set; }

    public bool ExportWCSummary { get; set; }

    public bool ExportWIP2 { get; set; }

    public Task LoadAsync()
    {
        Notify();
        return Task.CompletedTask;
    }

    public Task SaveAsync()
    {
        _snackbar.Add("Report export is not yet wired in Blazor.", Severity.Info);
        Notify();
        return Task.CompletedTask;
    }

    public async Task RunReportsAsync()
    {
        // Any exception inside the scope becomes an error snackbar rather than reaching the
        // caller.
        await _busy.While(async () =>
        {
            try
            {
                Status = "Report generation is not yet implemented in Blazor.";
                _snackbar.Add(Status, Severity.Info);
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _snackbar.Add("Report error: " + ex.Message, Severity.Error);
            }
        });
        // Runs after While returns, so listeners are told of the final Status once the busy scope
        // has ended.
        Notify();
    }

    private void Notify()
    {
        OnChange?.Invoke();
    }

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
