/*
 * Identifies one clock operation by employee, company, operation id and integer week-ending date.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents
{
    public class ClockOperationMessage
    {
        public string EmployeeId { get; set; }
        public string CompanyId { get; set; }
        public string OperationId { get; set; }
        public int WeekEndingDate { get; set; }
    }
}
