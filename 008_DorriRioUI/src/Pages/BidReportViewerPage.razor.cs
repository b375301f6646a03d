/*
 * Picks a bid report to show and displays it in a report viewer. On initialization, the
 * newest-stamped report state that has a report, taken from the open bids tabs, replaces the
 * injected viewer state; otherwise the injected state is used as it is. Rendering shows either a
 * warning with a back button or a header and the viewer. After the first render, default fonts are
 * loaded over HTTP, and only then is the report opened in the captured viewer. Back navigates to
 * the state's return URL, and disposal clears that same state.
 */
using Cards.Reports.Core;
using DevExpress.Blazor.Reporting;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Services;
using System.Net.Http;
using XtraReport = DevExpress.XtraReports.UI.XtraReport;

namespace Dorririo.UI.Pages;

/// <summary>
/// Shows the bid report in a report viewer. The report is taken from the
/// most recent report state of the open Bids tabs, or else from the injected
/// <see cref="BidReportViewerState"/>.
/// </summary>
[Authorize]
[Route("/bid-report")]
public class BidReportViewerPage : ComponentBase, IAsyncDisposable
{
    DxReportViewer _viewer;
    XtraReport _report;
    string _title = "Report";
    bool _fontsLoaded;

    [Inject]
    public required BidReportViewerState ViewerState { get; set; }

    [Inject]
    public required NavigationManager Navigation { get; set; }

    [Inject]
    public required HttpClient Http { get; set; }

    [Inject]
    public Shell.ShellTabService? Tabs { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // A null tab service leaves state null, so the injected state stands. Among bids tabs that
        // have a report, the highest Stamp wins: for stamps 3 and 7, the state stamped 7 is used.
        var state = Tabs?.Tabs
            .Select(tab => tab.ViewModel)
            .OfType<ViewModels.BidsViewModel>()
            .Select(vm => vm.ReportState)
            .Where(state => state.Report is not null)
            .OrderByDescending(state => state.Stamp)
            .FirstOrDefault();

        if (state is not null)
        {
            // Replacing the property makes the title, the return URL and the Clear call in
            // DisposeAsync all act on the chosen tab's state.
            ViewerState = state;
        }

        // With no report, _report stays null and the title stays "Report", so the page renders the
        // warning instead of the viewer.
        if (ViewerState.Report is { } report)
        {
            _report = report;
            _title = ViewerState.Title;
        }

        await Task.CompletedTask;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once. _viewer is assigned only by the reference capture during rendering, so it can
        // only be used after the first render.
        if (firstRender && !_fontsLoaded)
        {
            await ReportFontLoader.EnsureDefaultFontsAsync(Http);
            _fontsLoaded = true;

            // Both can be null here. A missing report renders no viewer, so nothing is opened.
            if (_report is not null && _viewer is not null)
            {
                await _viewer.OpenReportAsync(_report);
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _title)));
        builder.CloseComponent();

        // Returning early skips the header and the viewer entirely, which also leaves _viewer
        // null.
        if (_report is null)
        {
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Warning);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(alert => alert.AddContent(6, "No report is loaded.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(8);
            builder.AddComponentParameter(9, "Class", "mt-3");
            builder.AddComponentParameter(10, "Variant", Variant.Filled);
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(button => button.AddContent(13, "Back")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(14);
        builder.AddComponentParameter(15, "Row", true);
        builder.AddComponentParameter(16, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(17, "Class", "mb-2 px-2");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudIconButton>(19);
            header.AddComponentParameter(20, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
            header.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            header.AddComponentParameter(22, "Title", "Back");
            header.CloseComponent();

            header.OpenComponent<MudText>(24);
            header.AddComponentParameter(25, "Typo", Typo.h6);
            header.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, _title)));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(29, "div");
        // The viewer's container takes the viewport height minus 120 pixels, leaving room for the
        // title and header row above it.
        builder.AddAttribute(30, "style", "height: calc(100vh - 120px);");
        builder.OpenComponent<DxReportViewer>(31);
        builder.AddComponentParameter(32, "Report", _report);
        // Stores the viewer instance so that OnAfterRenderAsync can open the report once the fonts
        // are loaded.
        builder.AddComponentReferenceCapture(33, value => _viewer = (DxReportViewer)value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    void GoBack()
    {
        Navigation.NavigateTo(ViewerState.ReturnUrl);
    }

    public ValueTask DisposeAsync()
    {
        // Clears whichever state was selected during initialization, which may be a tab's state
        // rather than the injected one.
        ViewerState.Clear();
        return ValueTask.CompletedTask;
    }
}
