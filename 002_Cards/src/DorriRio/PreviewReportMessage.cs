/*
 * Message that carries a ReportBase to preview and its title; the report is set only by the
 * constructor.
 */
using Cards.Reports;

namespace DorriRio;

public class PreviewReportMessage
{
    public PreviewReportMessage(ReportBase rpt, string title)
    {
        Report = rpt;
        Title = title;
    }
    public ReportBase Report { get; private set; }
    public string Title { get; set; }
}
