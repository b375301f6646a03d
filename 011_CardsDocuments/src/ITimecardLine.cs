/*
 * A minimal timecard line: code, foreman flag, time in and operation id.
 */
using System;

namespace Cards.Documents
{
    public interface ITimecardLine
    {
        string Code { get; set; }
        bool Foreman { get; set; }
        DateTime TimeIn { get; set; }
        string OperationId { get; set; }
    }
}
