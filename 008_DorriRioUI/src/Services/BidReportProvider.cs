/*
 * Serves reports to the DevExpress report host by loading the stored layout named by the requested
 * id into a new CardsReport. A missing layout throws here instead of reaching the host as null.
 */
using Cards.Reports.Core;
using DevExpress.XtraReports.Services;
using DevExpress.XtraReports.UI;

namespace Dorririo.UI.Services;

public class BidReportProvider : IReportProviderAsync
{
    private readonly BidReportLayoutLoader _layoutLoader;

    public BidReportProvider(BidReportLayoutLoader layoutLoader) => _layoutLoader = layoutLoader;

    public async Task<XtraReport> GetReportAsync(string id, ReportProviderContext context)
    {
        // The layout stream is disposed when this method returns, so LoadLayoutFromXml must finish
        // reading it before then.
        await using var layout = await _layoutLoader.LoadLayoutAsync(id);
        if (layout is null)
            throw new InvalidOperationException($"Report layout '{id}' was not found.");

        var report = new CardsReport();
        report.LoadLayoutFromXml(layout);

        return report;
    }
}
