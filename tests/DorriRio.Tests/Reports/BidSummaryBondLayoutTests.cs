/*
 * Checks that BidSummaryBondLayout.Ensure adds a bonds detail band to a summary layout by copying
 * the deepest priced band, and that a rendered summary prints the bid's bond amounts. Each test
 * loads a layout from an XML string through Layout and lets Ensure change the report in place. It
 * then reads the band list back as XML through Saved. Ensure runs twice in the first test, so a
 * second call must change nothing, and a layout with neither profits nor taxes must come back
 * exactly as it went in.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Cards.Documents;
using Cards.Reports.Core;
using DevExpress.XtraReports.UI;
using DorriRio.Bids;

namespace DorriRio.Tests.Reports;

public class BidSummaryBondLayoutTests
{
    // The packaged Summary layout's shape: lines, profits and taxes detail bands, then a deeper notes band.
    const string Summary = """
        <ReportLayout ControlType="Cards.Reports.Core.CardsReport" Name="Summary" Ref="1">
          <Bands>
            <Item1 ControlType="DetailBand" Name="Detail" Ref="2" />
            <Item2 ControlType="DetailReportBand" Name="LinesReport" Level="0" DataMember="Lines" Ref="3">
              <Bands><Item1 ControlType="DetailBand" Name="LinesDetail" Ref="4" /></Bands>
            </Item2>
            <Item3 ControlType="DetailReportBand" Name="ProfitsReport" Level="1" DataMember="Profits" Ref="5">
              <Bands><Item1 ControlType="DetailBand" Name="ProfitsDetail" Ref="6" /></Bands>
            </Item3>
            <Item4 ControlType="DetailReportBand" Name="TaxesReport" Level="2" DataMember="Taxes" Ref="7">
              <Bands><Item1 ControlType="DetailBand" Name="TaxesDetail" Ref="8" /></Bands>
            </Item4>
            <Item5 ControlType="DetailReportBand" Name="NotesReport" Level="3" DataMember="Notes" Ref="9" />
            <Item6 ControlType="ReportFooterBand" Name="ReportFooter" Ref="10" />
          </Bands>
        </ReportLayout>
        """;

    /// <summary>
    /// Each call returns a new stream over the UTF-8 bytes, positioned at zero, because
    /// LoadLayoutFromXml reads from a stream.
    /// </summary>
    static MemoryStream Layout(string xml) => new(Encoding.UTF8.GetBytes(xml));

    static XDocument Saved(XtraReport report)
    {
        using var stream = new MemoryStream();
        report.SaveLayoutToXml(stream);
        // SaveLayoutToXml leaves the stream at the end of what it wrote, so without rewinding the
        // load would start past the XML.
        stream.Position = 0;
        return XDocument.Load(stream);
    }

    [Fact]
    public void Ensure_inserts_a_bonds_band_after_the_deepest_priced_band_once()
    {
        var report = new XtraReport();
        report.LoadLayoutFromXml(Layout(Summary));

        BidSummaryBondLayout.Ensure(report);

        // Items are renumbered when the layout is saved, so one inserted band turns six items into
        // seven and everything after the insert shifts up a number.
        var items = Saved(report).Root!.Element("Bands")!.Elements().ToList();
        Assert.Equal(new[] { "Item1", "Item2", "Item3", "Item4", "Item5", "Item6", "Item7" }, items.Select(e => e.Name.LocalName));
        // Index 4 is directly after TaxesReport at index 3, which is the deepest priced band at
        // level 2.
        var bond = items[4];
        Assert.Equal("TaxesReportBond", (string?)bond.Attribute("Name"));
        Assert.Equal("Bonds", (string?)bond.Attribute("DataMember"));
        // Level 3 is one below the taxes band's level 2, the slot the notes band held before the
        // insert.
        Assert.Equal("3", (string?)bond.Attribute("Level"));
        // The copy's own controls get new names and refs above the largest one in the layout.
        var inner = bond.Descendants().Single(e => e.Attribute("Name") != null);
        Assert.Equal("TaxesDetailBond", (string?)inner.Attribute("Name"));
        // The largest Ref in the packaged layout is 10, so the band copy gets 11 and its inner
        // detail band gets 12.
        Assert.Equal(new[] { "11", "12" }, new[] { bond, inner }.Select(e => (string?)e.Attribute("Ref")));
        // The band that was at the bond's level moves down one.
        Assert.Equal("4", (string?)items[5].Attribute("Level"));
        // The live report object must hold the new band too, not only the saved XML.
        Assert.Contains(report.AllControls<DetailReportBand>(), b => b.Name == "TaxesReportBond");

        // The second call must leave the saved XML identical, so Ensure has to detect a bond band
        // that is already there.
        var before = Saved(report).ToString();
        BidSummaryBondLayout.Ensure(report);
        Assert.Equal(before, Saved(report).ToString());
    }

    [Fact]
    public void A_layout_without_profits_or_taxes_is_left_as_it_is()
    {
        const string xml = """<ReportLayout ControlType="Cards.Reports.Core.CardsReport" Name="List"><Bands><Item1 ControlType="DetailReportBand" Name="Lines" DataMember="Lines" /></Bands></ReportLayout>""";
        var report = new XtraReport();
        report.LoadLayoutFromXml(Layout(xml));

        BidSummaryBondLayout.Ensure(report);

        // The original is parsed and printed again so both sides go through the same XML
        // formatting before they are compared.
        Assert.Equal(XDocument.Parse(xml).ToString(), Saved(report).ToString());
    }

    [Fact]
    public async Task A_summary_report_prints_the_bond_figures_of_the_bid()
    {
        var calculation = new BidCalculation();
        // 2% of 10000 gives a FOB bond of 200 and 2.5% of 12000 gives an install bond of 300, the
        // two figures asserted on the bond row below.
        calculation.Fob.AddBonds([new PercentTotal(0.02m, 10000m)]);
        calculation.Install.AddBonds([new PercentTotal(0.025m, 12000m)]);
        var bid = new BidSummaryData { number = "B-1001", name = "Stair", Calculation = calculation };

        using var report = DxReportRenderer.BuildReport(Layout(Summary), [("Bid", (object?)bid)]);
        var pdf = await DxReportRenderer.ExportPdfAsync(report);

        // Exactly one printed line must be the bond row, and the amounts are formatted with the
        // current culture so the check holds under any culture.
        var bondRow = Assert.Single(report.Document!.Lines, l => l.Contains("Name: Bond;"));
        Assert.Contains("FobAmount: " + 200.00m.ToString(CultureInfo.CurrentCulture), bondRow);
        Assert.Contains("InstallAmount: " + 300.00m.ToString(CultureInfo.CurrentCulture), bondRow);
        // PdfPig reads the exported PDF to confirm that the bid number reaches the page text.
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdf);
        Assert.Contains("B-1001", string.Join(" ", document.GetPages().Select(p => p.Text)));
    }
}
