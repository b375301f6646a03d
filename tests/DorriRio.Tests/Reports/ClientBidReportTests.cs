/*
 * Runs the client bid report service against a live API session. A layout named Summary is saved
 * through DxReportService, then ClientBidReportService loads it by report kind, fills it with a
 * bid and exports a PDF whose text PdfPig checks. The test also pins the download file name and
 * that a kind with no stored layout gives null.
 */
using System.Text;
using Cards.Documents;
using Calteto.Repository;
using Cards.Services;
using DorriRio.Tests.Services;
using Dorririo.UI.Services;

namespace DorriRio.Tests.Reports;

/// <summary>The web app's bid reports (008 ClientBidReportService), built from the layouts the company stores.</summary>
[Collection(ApiTests.Collection)]
public class ClientBidReportTests
{
    [Fact]
    public async Task A_bid_report_is_saved_as_pdf_from_the_layout_stored_under_its_kind()
    {
        await using var api = await ApiSession.StartAsync("client-bid-report-secret");
        var reports = new DxReportService(api.Tokens, api.Locator);
        var layout = new DxReportInfo { Name = "Summary" };
        layout.SetNewId();
        // The third item of the SaveDocument result is the saved flag. The layout record must
        // exist before its XML can be attached to it by id.
        Assert.True((await reports.SaveDocument(layout)).Item3);
        const string xml = """<ReportLayout ControlType="Cards.Reports.Core.CardsReport" Name="Summary"><Bands><Item1 ControlType="DetailBand" Name="Detail" /></Bands></ReportLayout>""";
        Assert.True(await reports.SaveReport(layout.Id, new MemoryStream(Encoding.UTF8.GetBytes(xml))));

        var service = new ClientBidReportService(new BidReportLayoutLoader(reports), api.Locator);
        var bid = new bid { number = "B-2207", Revision = "A", name = "Canal Stair Rails" };

        var pdf = await service.ExportPdfAsync(BidReportKind.Summary, bid, hideZeroLinesOnSummary: false);
        using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            Assert.Contains("Canal Stair Rails", string.Join(" ", document.GetPages().Select(p => p.Text)));
        // The name is the bid number with the revision appended, a space, the kind name and the
        // .pdf extension.
        Assert.Equal("B-2207A Summary.pdf", service.FileName(BidReportKind.Summary, bid));

        // No layout stored for the takeoff: no report, rather than an empty one.
        Assert.Null(await service.ExportPdfAsync(BidReportKind.Takeoff, bid, hideZeroLinesOnSummary: false));
    }
}
