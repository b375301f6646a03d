/*
 * Pins MainMenuReportParameters, which decides whether a report may open and whether payroll data
 * loads, given a lookup from parameter label to value. Values plays that lookup: the invoice-date
 * and pay-date labels both return the same DateRange, and every other label returns null.
 */
using Cards.Documents;
using Cards.Services;

namespace DorriRio.Tests.Reports;

/// <summary>
/// The rules the desktop's report library (ReportSelectorModel, ReportMenuData) opens and loads
/// reports by: invoice dates for billing and job reports, both pay dates for payroll reports.
/// </summary>
public class ReportParameterRulesTests
{
    static object? Values(string label, DateRange range) => label switch
    {
        MainMenuReportParameters.InvoiceDates or MainMenuReportParameters.PayDates => range,
        _ => null,
    };

    [Fact]
    public void Invoice_dates_count_once_the_picker_holds_a_day_or_a_span()
    {
        var range = new DateRange();
        Assert.False(MainMenuReportParameters.HasInvoiceDates(range));
        // A string is not a DateRange, so even text that looks like a date does not count.
        Assert.False(MainMenuReportParameters.HasInvoiceDates("2026-01-01"));

        // A start alone already counts, as a single day.
        range.Start = new DateTime(2026, 1, 5);
        Assert.True(MainMenuReportParameters.HasInvoiceDates(range));

        range.End = new DateTime(2026, 1, 9);
        // Setting both ends switches the range type to RANGE, which also counts.
        Assert.Equal(DateRangeType.RANGE, range.Type);
        Assert.True(MainMenuReportParameters.HasInvoiceDates(range));
    }

    [Fact]
    public void A_report_missing_its_dates_is_refused_except_for_design()
    {
        var empty = new DateRange();
        // The null-forgiving operator only quiets the compiler; labels other than the two date
        // labels still produce null.
        Func<string, object> valueOf = l => Values(l, empty)!;

        // Billing needs invoice dates and payroll needs pay dates. Design opens with nothing
        // picked, and a Shipper report asks for no dates here even when it prints.
        Assert.Equal("Pick an invoice date range before opening this report.",
            MainMenuReportParameters.MissingMessage(ReportOpenKind.Preview, "Billing", valueOf));
        Assert.Equal("Pick a pay date range before opening this report.",
            MainMenuReportParameters.MissingMessage(ReportOpenKind.Pdf, "Payroll", valueOf));
        Assert.Null(MainMenuReportParameters.MissingMessage(ReportOpenKind.Design, "Job", valueOf));
        Assert.Null(MainMenuReportParameters.MissingMessage(ReportOpenKind.Print, "Shipper", valueOf));
    }

    [Fact]
    public void Payroll_reports_load_only_with_a_pay_date_span()
    {
        // Only an end is set at first, so there is no span yet and Load must not be called.
        var pay = new DateRange { End = new DateTime(2026, 1, 10) };
        var loaded = new List<(DateTime, DateTime)>();
        Func<string, object> valueOf = l => Values(l, pay)!;
        Task Load(object _, DateTime from, DateTime to) { loaded.Add((from, to)); return Task.CompletedTask; }

        MainMenuReportParameters.LoadPayrollData<object>(new object(), valueOf, Load);
        Assert.Empty(loaded);

        pay.Start = new DateTime(2026, 1, 4);
        MainMenuReportParameters.LoadPayrollData<object>(new object(), valueOf, Load);
        // With both ends set, Load receives the start and the end in that order, exactly once.
        Assert.Equal([(new DateTime(2026, 1, 4), new DateTime(2026, 1, 10))], loaded);
    }
}
