/*
 * Message that carries a DxReport to preview, a window title and an optional starting path. The
 * report is fixed at construction, while the title and path can be changed later.
 */
using Cards.Reports;

namespace DorriRio;

public class PreviewDxReportMessage
{
    public PreviewDxReportMessage(DxReport rpt, string title, string? initialPath)
    {
        Report = rpt;
        Title = title;
        InitialPath = initialPath;
    }
    public DxReport Report { get; private set; }
    public string Title { get; set; }
    public string? InitialPath { get; set; }
}
