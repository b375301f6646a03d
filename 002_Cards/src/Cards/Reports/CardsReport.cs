/*
 * A DevExpress report that switches scope markup into report-HTML mode while it prints and hands
 * each subreport the children of the row being printed. BeforeReportPrint enters HTML mode on the
 * first print only, attaches ReportScopeHtml to itself and hooks the BeforePrint event of every
 * subreport. AfterReportPrint leaves HTML mode and resets the counter. SubReport_BeforePrint
 * repeats the attach-and-hook step for nested subreports, so any depth of nesting is covered.
 */
using Cards.Documents;
using DevExpress.XtraReports.UI;
using System.ComponentModel;

namespace Cards.Reports;
public class CardsReport : XtraReport
{
    /// <summary>
    /// Counts BeforeReportPrint calls since the last EndHtmlPresentation; a value above zero means
    /// EnterReportHtml was called and LeaveReportHtml is still owed.
    /// </summary>
    int _htmlPresentation;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string SubReportName { get; set; }

    public CardsReport()
    {
        SubReportName = string.Empty;
    }

    protected override void BeforeReportPrint()
    {
        // The post-increment compares the old value, so only the call that finds 0 enters HTML
        // mode; a second print while the counter is 1 only raises it to 2.
        if (_htmlPresentation++ == 0)
            ScopeMarkup.EnterReportHtml();

        base.BeforeReportPrint();

        Core.ReportScopeHtml.Attach(this);

        foreach (XRSubreport subReport in AllControls<XRSubreport>())
        {
            // Removing before adding keeps exactly one handler per subreport when the report
            // prints more than once.
            subReport.BeforePrint -= SubReport_BeforePrint;
            subReport.BeforePrint += SubReport_BeforePrint;
        }
    }

    protected override void AfterReportPrint()
    {
        EndHtmlPresentation();
        base.AfterReportPrint();
    }

    void EndHtmlPresentation()
    {
        // Leaves only if HTML mode was entered, so an AfterReportPrint without a matching
        // BeforeReportPrint does not call LeaveReportHtml.
        if (_htmlPresentation <= 0)
            return;

        _htmlPresentation = 0;
        ScopeMarkup.LeaveReportHtml();
    }

    private void SubReport_BeforePrint(object sender, CancelEventArgs e)
    {
        XRSubreport subReport = sender as XRSubreport;
        if (subReport != null)
        {
            Core.ReportScopeHtml.Attach(subReport.ReportSource);

            // A subreport with no ReportSource yields an empty sequence here, so the loop is
            // skipped.
            foreach (XRSubreport nested in subReport.ReportSource?.AllControls<XRSubreport>() ?? [])
            {
                nested.BeforePrint -= SubReport_BeforePrint;
                nested.BeforePrint += SubReport_BeforePrint;

                /*
                 * SUB REPORT STRUCTURE DEFINITION
                 * SUB-REPORTS MUST END WITH "_self" TO GRAB THEIR PARENT REPORT
                 * AND THE SUB-REPORTES NEED TO BE SUBSTRUCTURE OF THEIR PARENT REPROT TO ACCOMPLISH THIS
                 */
                if (nested.Name.EndsWith("_self"))
                    nested.ReportSource = subReport.ReportSource;
            }

            // Prefers the row this report is printing; if that row has no children, it falls back
            // to the current row of the subreport's enclosing DetailReportBand, and otherwise
            // leaves the data source unchanged.
            if (GetCurrentRow() is IHaveChildren current)
            {
                subReport.SetDataSource("Data", current.Children);
            }
            else
            {
                DetailReportBand parent = subReport.GetParent<DetailReportBand>();
                if (parent != null)
                {
                    if (parent.GetCurrentRow() is IHaveChildren parentCurrent)
                    {
                        subReport.SetDataSource("Data", parentCurrent.Children);
                    }
                }
            }
        }
    }
}
