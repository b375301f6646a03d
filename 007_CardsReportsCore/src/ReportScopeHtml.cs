using System.Runtime.CompilerServices;
using System.Threading;
using Cards.Documents;
using DevExpress.XtraReports.UI;

namespace Cards.Reports.Core;

/// <summary>
/// Brackets the print of a report's bands in the report HTML scope. A band
/// enters the scope only when it is not already active, and only that band
/// leaves it again.
/// </summary>
internal static class ReportScopeHtml
{
    /// <summary>
    /// Weak keys let bands be collected with their report and stop the handlers from being attached
    /// twice.
    /// </summary>
    private static readonly ConditionalWeakTable<Band, object> Hooked = [];

    // The band that entered the scope; only its own AfterPrint leaves it.
    private static readonly AsyncLocal<Band?> EnteredBy = new();

    public static void Attach(XtraReport? report)
    {
        if (report is null)
        {
            return;
        }

        foreach (var band in report.AllControls<Band>())
        {
            if (Hooked.TryAdd(band, new object()))
            {
                band.BeforePrint += Band_BeforePrint;
                band.AfterPrint += Band_AfterPrint;
            }
        }
    }

    private static void Band_BeforePrint(object? sender, System.EventArgs e)
    {
        // If the scope is already active, for example opened by the report or by an outer band,
        // this band leaves it alone.
        if (sender is not Band band || ScopeMarkup.RenderingReportHtml)
        {
            return;
        }

        ScopeMarkup.EnterReportHtml();
        EnteredBy.Value = band;
    }

    private static void Band_AfterPrint(object? sender, System.EventArgs e)
    {
        if (sender is not Band band || EnteredBy.Value != band)
        {
            return;
        }

        EnteredBy.Value = null;
        ScopeMarkup.LeaveReportHtml();
    }
}
