using Cards.Documents;

namespace Dorririo.UI.Components.Payroll;

// Pure logic the quick-add dialog calls. `Employees` is declared
// IReadOnlyList<employee>.
public sealed record QuickAddEmployeeGroup(string Department, IReadOnlyList<employee> Employees)
{
    /// <summary>IDs of this group's employees that time was added for while the dialog showed this week.</summary>
    public HashSet<string> Added { get; } = new(StringComparer.Ordinal);
    public int AddedCount => Added.Count;
}

/// <summary>
/// Groups are keyed case-insensitively, so each group's Department shows the spelling of the first
/// employee met with that department. Employees with a null Department share the empty-string
/// group. Null last or first names sort as empty strings, which puts them first. DistinctCodes
/// keeps the first code of each duplicate set that JobCodeComparer finds, in input order. Problem
/// checks the employee count before Time In, so only the first unmet rule is reported. Only a count
/// of exactly zero is rejected.
/// </summary>
public static class QuickAddTimecard
{
    /// <summary>
    /// Pure: bucket employees by Department (case-insensitive key; the stored
    /// string is kept as the key) and order the groups via
    /// CompanyDepartment.OrderGroups&lt;T&gt; using Department as the name.
    /// Skips null employees. Empty department when an employee's Department is
    /// null. Employees within a group are ordered by last name, then first name.
    /// </summary>
    public static IReadOnlyList<QuickAddEmployeeGroup> Group(
        IEnumerable<employee> employees,
        IEnumerable<CompanyDepartment> departments = null)
        => CompanyDepartment.OrderGroups(
            employees
                .Where(e => e != null)
                .GroupBy(e => e.Department ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .Select(g => new QuickAddEmployeeGroup(
                    g.Key,
                    g.OrderBy(e => e.LastName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(e => e.FirstName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                     .ToList())),
            g => g.Department,
            departments ?? CompanyDepartment.CreateDefaults());

    /// <summary>
    /// Pure: flatten the per-employee code sets to distinct job codes using
    /// JobCodeComparer. Null sets and null codes are skipped.
    /// </summary>
    public static IReadOnlyList<jobcode> DistinctCodes(IEnumerable<IEnumerable<jobcode>> codeSets)
        => codeSets
            .SelectMany(c => c ?? System.Array.Empty<jobcode>())
            .Where(c => c != null)
            .Distinct(new JobCodeComparer())
            .ToList();

    /// <summary>
    /// Pure Add-button disable predicate: null when the form is addable, else
    /// the inline reason.
    /// </summary>
    public static string Problem(int selectedCount, TimeSpan? timeIn)
        => selectedCount == 0 ? "Pick at least one employee."
           : !timeIn.HasValue ? "Enter a Time In."
           : null;
}
