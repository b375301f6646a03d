namespace Cards.Documents;

/// <summary>
/// Query request containing optional criteria for the labor endpoint.
/// </summary>
public class LaborQueryRequest
{
    public string? Job { get; set; }

    public DateRange? Date { get; set; }

    public DateRange? PayDate { get; set; }

    public string? EmployeeId { get; set; }

    /// <summary>
    /// Indicates whether any labor criteria supplied.
    /// </summary>
    public bool HasCriteria()
    {
        // Whitespace-only text counts as no criterion.
        if (Job?.Trim().Length > 0) { return true; }
        if (EmployeeId?.Trim().Length > 0) { return true; }
        if (HasDateCriteria(Date)) { return true; }
        if (HasDateCriteria(PayDate)) { return true; }
        return false;
    }

    /// <summary>
    /// A range counts only if one of its forms (range, from, to or exact) is set. A non-null but
    /// blank range adds nothing.
    /// </summary>
    private static bool HasDateCriteria(DateRange? date)
    {
        return date != null && (date.IsRange || date.IsFrom || date.IsTo || date.IsExact);
    }
}
