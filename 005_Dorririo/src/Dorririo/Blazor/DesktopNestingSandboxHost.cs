/*
 * Lets shared sandbox nesting pages run nesting and print results inside the desktop app. RunAsync
 * hands the nest to NestEngineEX.DoNesting. PrintAsync builds a report bound to the nest and loads
 * its document asynchronously, then performs the chosen output on the WPF UI thread.
 */
using System.Threading.Tasks;
using System.Windows;
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using Dorririo.UI.Hosting;
using Calteto.Repository;
using Calteto.Tools;
using DorriRio.Nesting;

namespace DorriRio.Blazor;

/// <summary>
/// Desktop object model adapter for shared sandbox nesting and print viewing.
/// </summary>
public sealed class DesktopNestingSandboxHost : INestingSandboxHost
{
    private const string ReportId = "NestingSandboxReport";

    private readonly TMessenger _caller;
    private readonly ILocator _locator;

    public DesktopNestingSandboxHost(TMessenger caller, ILocator locator)
    {
        _caller = caller;
        _locator = locator;
    }

    public bool IsAvailable => true;

    public Task RunAsync(SandboxNest2 nest, IMTypeMSizeCache cache)
    {
        // A null nest yields a completed task and skips nesting.
        return nest is null
            ? Task.CompletedTask
            : NestEngineEX.DoNesting(nest, cache, 0d, true);
    }

    public async Task PrintAsync(SandboxNest2 nest, NestingPrintKind kind)
    {
        if (nest is null) return;

        string title = "Nest " + nest.Name;
        // The nest is passed to the report under the name "Nest". The title also forms the file
        // name, so a nest named A1 gives "Nest A1.pdf".
        ReportAdv report = new ReportAdv(ReportId, _locator)
            .With("Nest", nest);
        report.SetFileName(title + ".pdf");
        await report.LoadReportDoc();

        // The document is loaded off the dispatcher first; only the output step is marshalled to
        // the UI thread. A kind not listed in the switch produces no output.
        OnUi(() =>
        {
            switch (kind)
            {
                case NestingPrintKind.Preview:
                    report.Preview(_caller, title);
                    break;
                case NestingPrintKind.Print:
                    report.PrintAndRelease();
                    break;
                case NestingPrintKind.Pdf:
                    report.SaveToPdfAndRelease(title + ".pdf", null);
                    break;
                case NestingPrintKind.Design:
                    report.Design();
                    break;
            }
        });
    }

    private static void OnUi(System.Action action)
    {
        System.Windows.Threading.Dispatcher? dispatcher = Application.Current?.Dispatcher;
        // With no application dispatcher, or when already on its thread, the action runs inline;
        // otherwise Invoke runs it on the UI thread and blocks until it finishes.
        if (dispatcher is null || dispatcher.CheckAccess()) action();
        else dispatcher.Invoke(action);
    }
}
