/*
 * Document recording, for one employee, a time in with its job and code, plus an AsOf timestamp.
 */
using System;
using Calteto.Documents;

namespace Cards.Documents
{
    public class last : TDocument
    {      
        public string EmployeeId { get; set; }

        public DateTimeOffset AsOf { get; set; }

        public DateTime TimeIn { get; set; }

        public string Job { get; set; }

        public string Code { get; set; }
    }
}
