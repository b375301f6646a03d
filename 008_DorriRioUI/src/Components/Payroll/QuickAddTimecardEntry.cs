using Cards.Documents;

namespace Dorririo.UI.Components.Payroll;

/// <summary>
/// What the quick-add dialog hands to the time cards: who, which day, in and out (or a length in
/// hours when there is no time out), code, job, foreman and whether lunch is skipped.
/// </summary>
public sealed record QuickAddTimecardEntry(
    IReadOnlyList<employee> Employees,
    DateTime Date,
    TimeSpan TimeIn,
    TimeSpan? TimeOut,
    double? Hours,
    string? Code,
    string? Job,
    bool Foreman,
    bool NoLunch);
