/*
 * Hooks each band of a report once so that printing a band enters the ScopeMarkup report-HTML
 * scope and finishing it leaves the scope again. Only the band that opened the scope closes it,
 * and EnteredBy tracks that band per async flow.
 */
using System.Runtime.CompilerServices;
using Cards.Documents;
using DevExpress.XtraReports.UI;

namespace Cards.Reports.Core;

// Wraps the printing of each band in ScopeMarkup.EnterReportHtml / LeaveReportHtml.
internal static class ReportScopeHtml
{
	/// <summary>
	/// Weakly remembers hooked bands, so repeated Attach calls add no duplicate handlers and the
	/// table does not keep bands alive.
	/// </summary>
	private static readonly ConditionalWeakTable<Band, object> Hooked = new();
	private static readonly AsyncLocal<Band?> EnteredBy = new();

	public static void Attach(XtraReport? report)
	{
		if (report is null) return;
		foreach (var band in report.AllControls<Band>())
		{
			if (!Hooked.TryAdd(band, new object())) continue;
			band.BeforePrint += Band_BeforePrint;
			band.AfterPrint += Band_AfterPrint;
		}
	}

	private static void Band_BeforePrint(object? sender, EventArgs e)
	{
		if (sender is not Band band) return;
		// When ScopeMarkup already reports rendering, this band neither enters the scope nor
		// records itself, so its AfterPrint leaves the scope alone.
		if (ScopeMarkup.RenderingReportHtml) return;
		ScopeMarkup.EnterReportHtml();
		EnteredBy.Value = band;
	}

	private static void Band_AfterPrint(object? sender, EventArgs e)
	{
		if (sender is not Band band) return;
		if (!ReferenceEquals(EnteredBy.Value, band)) return;
		EnteredBy.Value = null;
		ScopeMarkup.LeaveReportHtml();
	}
}
