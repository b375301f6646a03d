/*
 * Re-runs a report inside the desktop app. A selector model is built for the report, the caller's
 * parameter values are copied onto it, and the chosen print, PDF, design or preview action runs on
 * the WPF UI thread. The shared menu data is created on the first call and reused by every later
 * one, and its cache is released after each run except Design.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Services;
using DorriRio.ReportView;
using Dorririo.UI.Hosting;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Blazor;

/// <summary>Desktop host for the Reports dump: re-runs a report with server parameters in the same native viewer/save/print flow as the legacy report view.</summary>
public sealed class DesktopReportsHost : IReportsHost
{
    private readonly TMessenger _caller;
    private readonly ILocator _locator;
    private ReportMenuData _menuData;

    public DesktopReportsHost(TMessenger caller, ILocator locator)
    {
        _caller = caller;
        _locator = locator;

    }
    public bool IsAvailable => true;

    /// <summary>
    /// Returns the selector's SkippedRows after the action finishes, or 0 for a null report.
    /// Parameters match by label, so a report parameter with no dictionary entry keeps its default
    /// value.
    /// </summary>
    public async Task<int> OpenAsync(ReportInfo report, ReportOpenKind kind, IReadOnlyDictionary<string, object> parameters)
    {
        if (report is null)
            return 0;

        var selector = new ReportSelectorModel(report, _locator);
        (_menuData ??= new ReportMenuData(_locator)).Attach(selector, selector.ReportGroup);
        foreach (var p in selector.Parameters)
            if (parameters.TryGetValue(p.Label, out var value))
                p.Value = value;

        await OnUi(() => kind switch
        {
            ReportOpenKind.Print => selector.Print(),
            ReportOpenKind.Pdf => selector.SaveToPdf(selector.DisplayName),
            ReportOpenKind.Design => selector.Design(),
            _ => selector.Preview(_caller),
        });

        // Design keeps the cache, while every other kind releases it once its action has
        // completed.
        if (kind != ReportOpenKind.Design)
            _menuData?.ReleaseCache();

        return selector.SkippedRows;
    }

    /// <summary>
    /// Runs the action directly when there is no WPF application or when the caller is already on
    /// the UI thread. Otherwise it dispatches the action, and Unwrap makes the returned task wait
    /// for the action's own task, not only for the dispatch.
    /// </summary>
    private static Task OnUi(System.Func<Task> action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return dispatcher is null || dispatcher.CheckAccess() ? action() : dispatcher.InvokeAsync(action).Task.Unwrap();
    }
}
