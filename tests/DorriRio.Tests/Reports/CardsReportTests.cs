/*
 * Tests report building through DxReportRenderer.BuildReport and ReportDataBuilder. Each named
 * (name, value) pair becomes a data source, and scope markdown turns into HTML only while the
 * report prints. A subreport inside a detail band prints the children of its own row, and
 * parameters are filled without prompting the user. Each test loads a layout from inline XML and
 * builds the report with named data. It then either calls CreateDocument and reads the printed
 * lines, or inspects the report's sources and parameters.
 */
using System.Collections;
using System.Text;
using Cards.Documents;
using Cards.Reports.Core;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.UI;

namespace DorriRio.Tests.Reports;

public class CardsReportTests
{
    static MemoryStream Layout(string xml) => new(Encoding.UTF8.GetBytes(xml));

    [Fact]
    public void Scope_text_prints_as_html_inside_the_report_and_as_markdown_after_it()
    {
        const string xml = """<ReportLayout ControlType="Cards.Reports.Core.CardsReport" Name="Scopes"><Bands><Item1 ControlType="DetailBand" Name="Detail" /></Bands></ReportLayout>""";
        var rates = new BidRates { Scope = "**Steel** stairs" };
        // Rates is passed as an array, so the detail band prints one row per element.
        var report = DxReportRenderer.BuildReport(Layout(xml), [("Rates", (object?)new[] { rates })]);

        report.CreateDocument();

        // Markdown bold becomes an HTML b tag in the printed line. Once CreateDocument returns,
        // the HTML flag is off again and Scope still holds the original markdown, so the
        // conversion never writes back into the data.
        Assert.Contains(report.Document!.Lines, l => l.Contains("<b>Steel</b> stairs"));
        Assert.False(ScopeMarkup.RenderingReportHtml);
        Assert.Equal("**Steel** stairs", rates.Scope);
    }

    /// <summary>
    /// Minimal row type: its Children, exposed through IHaveChildren, are what the nested subreport
    /// prints for that row.
    /// </summary>
    class Node : IHaveChildren
    {
        public string Mark { get; set; } = "";
        public IEnumerable? Children { get; set; }
    }

    class Job
    {
        public string Number { get; set; } = "";
        public List<Node> Items { get; set; } = [];
    }

    [Fact]
    public void A_subreport_in_a_detail_report_prints_the_children_of_its_row()
    {
        const string xml = """
            <ReportLayout ControlType="Cards.Reports.Core.CardsReport" Name="Job">
              <Bands>
                <Item1 ControlType="DetailReportBand" Name="ItemsReport" DataMember="Items">
                  <Bands>
                    <Item1 ControlType="DetailBand" Name="ItemDetail">
                      <Controls>
                        <Item1 ControlType="XRSubreport" Name="Parts">
                          <ReportSource ControlType="DevExpress.XtraReports.UI.XtraReport" Name="PartsReport">
                            <Bands><Item1 ControlType="DetailBand" Name="PartDetail" /></Bands>
                          </ReportSource>
                        </Item1>
                      </Controls>
                    </Item1>
                  </Bands>
                </Item1>
              </Bands>
            </ReportLayout>
            """;
        // Two items with two children and one child, so the expected marks put each parent
        // directly before its own children: A1, a1-1, a1-2, B2, b2-1.
        var job = new Job
        {
            Number = "J-7",
            Items =
            [
                new Node { Mark = "A1", Children = new[] { new Node { Mark = "a1-1" }, new Node { Mark = "a1-2" } } },
                new Node { Mark = "B2", Children = new[] { new Node { Mark = "b2-1" } } },
            ],
        };
        var report = DxReportRenderer.BuildReport(Layout(xml), [("Job", (object?)job)]);

        report.CreateDocument();

        var marks = report.Document!.Lines.Where(l => l.Contains("Mark:")).Select(l => l.Trim()).ToList();
        Assert.Equal(new[] { "Mark: A1", "Mark: a1-1", "Mark: a1-2", "Mark: B2", "Mark: b2-1" }, marks);
        // The subreport's own report gets an ObjectDataSource named Data rather than sharing the
        // outer source.
        var parts = report.AllControls<XRSubreport>().Single().ReportSource!;
        Assert.Equal("Data", Assert.IsType<ObjectDataSource>(parts.DataSource).Name);
    }

    [Fact]
    public void Built_sources_refresh_the_layout_s_own_and_parameters_are_set_without_asking()
    {
        const string xml = """
            <ReportLayout ControlType="Cards.Reports.Core.CardsReport" Name="Prices">
              <ComponentStorage><Item1 ControlType="DevExpress.DataAccess.ObjectBinding.ObjectDataSource" Name="Prices" /></ComponentStorage>
              <Parameters><Item1 Name="Title" /></Parameters>
            </ReportLayout>
            """;
        // Prices matches the ObjectDataSource already stored in the layout, so it is refreshed
        // rather than added twice. Notes has no match and is appended after it.
        var report = DxReportRenderer.BuildReport(Layout(xml), [("Prices", (object?)new[] { 1m, 2m }), ("Notes", (object?)"none")]);
        var builder = new ReportDataBuilder();
        // Revision is not declared in the layout; the assertions below show that SetParameters
        // adds it with the value 3.
        builder.AddParameter("Title", "Bid 12");
        builder.AddParameter("Revision", 3);

        builder.SetParameters(report);

        var sources = report.ComponentStorage.OfType<ObjectDataSource>().ToList();
        Assert.Equal(new[] { "Prices", "Notes" }, sources.Select(s => s.Name));
        Assert.Equal(new[] { 1m, 2m }, (decimal[])sources[0].DataSource!);
        // Both values must come through unchanged, and RequestParameters false keeps the report
        // from asking for them.
        Assert.Equal(new object[] { "Bid 12", 3 }, new[] { report.Parameters["Title"]!.Value!, report.Parameters["Revision"]!.Value! });
        Assert.False(report.RequestParameters);
    }
}
