/*
 * Builds bid reports on the client: the kind picks a layout name, the loader supplies that layout,
 * and the renderer binds the report builder's data sources to it. ExportPdfAsync builds the
 * report, renders it to PDF bytes and disposes it afterwards; both return null when no layout is
 * found.
 */
using Cards.Documents;
using Cards.Reports.Core;

using Calteto.Repository;

namespace Dorririo.UI.Services;

public class ClientBidReportService
{
    private readonly BidReportLayoutLoader _layoutLoader;
    private readonly ILocator _locator;

    public ClientBidReportService(BidReportLayoutLoader layoutLoader, ILocator locator)
    {
        _layoutLoader = layoutLoader;
        _locator = locator;
    }

    public async Task<CardsReport?> BuildReportAsync(
        BidReportKind kind,
        IBid bid,
        bool hideZeroLinesOnSummary,
        CancellationToken cancellationToken = default)
    {
        var layoutName = BidReportNames.LayoutName(kind);
        // The layout is disposed when the method returns, after the report has been built from it.
        await using var layout = await _layoutLoader.LoadLayoutAsync(layoutName, cancellationToken);

        if (layout is null)
            return null;

        // Company is only looked up for the kinds whose layouts need it.
        Company? company = kind == BidReportKind.Proposal
            ? await IDocumentAutoLocatorEX.GetCompany(_locator)
            : null;

        // Company is null for every kind except the proposal.
        var dataSources = BidReportBuilder.GetDataSources(kind, bid, _locator, hideZeroLinesOnSummary, company);

        return DxReportRenderer.BuildReport(layout, dataSources);
    }

    public async Task<byte[]?> ExportPdfAsync(
        BidReportKind kind,
        IBid bid,
        bool hideZeroLinesOnSummary,
        CancellationToken cancellationToken = default)
    {
        using var report = await BuildReportAsync(kind, bid, hideZeroLinesOnSummary, cancellationToken);

        // A missing layout surfaces here as a null byte array rather than as an error.
        if (report is null)
            return null;

        return await DxReportRenderer.ExportPdfAsync(report);
    }

    public string? FileName(BidReportKind kind, IBid bid)
        => BidReportBuilder.FileName(kind, bid);
}
