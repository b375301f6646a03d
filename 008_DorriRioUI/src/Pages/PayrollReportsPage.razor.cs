/*
 * Payroll reports page, shown only to authorized users, that loads its view model once on
 * initialization and passes the date picker and button actions on to it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/payroll/reports")]
public partial class PayrollReportsPage : InjectedViewModelComponentBase<MultiReportPrinterViewModel>
{
    private DateTime? WipDateTo => VM.WIPDateTo;

    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }

    private Task OnWipDateChanged(DateTime? value)
    {
        // A cleared date (null) is ignored, so the view model keeps its current WIP date.
        if (value.HasValue)
        {
            VM.WIPDateTo = value.Value;
        }
        return Task.CompletedTask;
    }

    private Task RunReports() => VM.RunReportsAsync();
    private Task Save() => VM.SaveAsync();
    /// <summary>
    /// Refresh reruns the same load as initialization.
    /// </summary>
    private Task Refresh() => VM.LoadAsync();
}
