using Cards.Documents.Extensions;

namespace Cards.Documents.Extensions;

/// <summary>
///     Thrown when we're trying to derive based on
///     an employee, but the employee for the timecard
///     isn't loaded yet.
/// </summary>
public class EmployeeNotLoadedException : Exception
{
    /// <summary>
    /// The message is prefixed with the employee id, giving for example "E1: not loaded".
    /// </summary>
    public EmployeeNotLoadedException(string empId, string message) : base($"{empId}: {message}")
    {
        EmployeeId = empId;
    }

    public string EmployeeId { get; set; }
}
