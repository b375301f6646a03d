using Cards.Documents;

namespace Cards.Services;
/// <summary>
/// The parameter rules the MainMenu's Reports command enforces.
/// A report either opens directly (no requirements) or the user fills in the requirements of its report
/// group first. Design can always open. The values are read by prompt label.
/// </summary>
public static class MainMenuReportParameters {
  /// <summary>
  /// Group names compared against the report group passed to Required; any other group has no
  /// requirements and opens directly.
  /// </summary>
  public const string BillingGroup = "Billing";
  public const string JobGroup = "Job";
  public const string PayrollGroup = "Payroll";
  /// <summary>The billing and job reports' invoice-date prompt.</summary>
  public const string InvoiceDates = "Invoice Dates";
  /// <summary>The payroll reports' pay-date prompt.</summary>
  public const string PayDates = "Pay Dates";
  /// <summary>Window title of the parameter prompt.</summary>
  public const string DialogTitle = "Reports";

  /// <summary>True for a date range with any of its bounds set.</summary>
  public static bool HasInvoiceDates(object value) =>
    value is DateRange range && (range.IsRange || range.IsFrom || range.IsTo || range.IsExact);

  /// <summary>
  /// Shared instances, so Required returns the same requirement objects on every call.
  /// </summary>
  static readonly ReportParameterRequirement InvoiceDateRange = new(
    InvoiceDates, "an invoice date range", HasInvoiceDates);

  /// <summary>
  /// Pay dates count as set only when both From and To have values, stricter than the invoice
  /// check, which accepts any one bound.
  /// </summary>
  static readonly ReportParameterRequirement PayDateRange = new(
    PayDates, "a pay date range", value => TryGetPayDates(value, out _, out _));

  /// <summary>The report parameters each report group needs before its reports open.</summary>
  public static IReadOnlyList<ReportParameterRequirement> Required(string reportGroup) =>
    reportGroup switch {
      BillingGroup or JobGroup => [InvoiceDateRange],
      PayrollGroup => [PayDateRange],
      _ => []
    };

  /// <summary>The requirements a mode has not been given yet, in prompt order. An empty list opens the report directly.</summary>
  public static IReadOnlyList<ReportParameterRequirement> Missing(
    ReportOpenKind kind, string reportGroup, Func<string, object> valueOf) =>
    kind == ReportOpenKind.Design
      ? []
      : Required(reportGroup).Where(r => !r.IsSet(valueOf(r.Label))).ToList();

  /// <summary>The prompts joined for a sentence: "Invoice Dates", or "Invoice Dates and Pay Dates". Null once nothing is missing.</summary>
  public static string MissingMessage(
    ReportOpenKind kind, string reportGroup, Func<string, object> valueOf) {
    // Design mode yields an empty list here, so it never gets a message.
    var missing = Missing(kind, reportGroup, valueOf);
    if (missing.Count == 0) return null;

    var prompts = missing.Select(m => m.Prompt).ToList();
    // Two prompts give "A and B"; three give "A, B and C", with no comma before the last.
    var joined = prompts.Count == 1
      ? prompts[0]
      : string.Join(", ", prompts.Take(prompts.Count - 1)) + " and " + prompts[^1];
    return $"Pick {joined} before opening this report.";
  }

  /// <summary>The pay-date range a Payroll report loads from, or false while none is picked.</summary>
  public static bool TryGetPayDates(object value, out DateTime from, out DateTime to) {
    // Both bounds must be non-null; a range with only From or only To returns false with both outs
    // at default.
    if (value is DateRange { From: { } payFrom, To: { } payTo }) {
      (from, to) = (payFrom, payTo);
      return true;
    }

    (from, to) = (default, default);
    return false;
  }

  /// <summary>
  /// Runs a Payroll report's load once its pay-date range is set, a no-op while none is.
  /// </summary>
  public static Task LoadPayrollData<TReport>(TReport report, Func<string, object> valueOf,
    Func<TReport, DateTime, DateTime, Task> loadPayDates)
    => TryGetPayDates(valueOf(PayDates), out var from, out var to)
      ? loadPayDates(report, from, to)
      : Task.CompletedTask;
}
