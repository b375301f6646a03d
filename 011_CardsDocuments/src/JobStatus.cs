/*
 * Job status as bit flags. Each member is a distinct power of two, from HOLD = 1 to Priced = 4096,
 * so states combine: HOLD | DETAIL is 3, and HasFlag tests each bit. No member equals zero, so an
 * empty value matches none of them.
 */
using System.ComponentModel;
namespace Cards.Documents
{
    using System;
    [Flags]
    public enum JobStatus
    {
        [Description("Hold")] HOLD = 1,
        [Description("Detailing")] DETAIL = 1 << 1,
        [Description("Completed")] COMPLETED = 1 << 2,
        [Description("Approval")] APPROVAL = 1 << 3,
        [Description("Fabricating")] FABRICATE = 1 << 4,
        [Description("Canceled")] CANCELED = 1 << 5,
        [Description("New")] NEW = 1 << 6,
        [Description("Installing")] FIELD = 1 << 7,
        [Description("Back from Approval")] BACK = 1 << 8,
        [Description("No Cost")] NOCOST = 1 << 9,
        [Description("Bidding")] BIDDING = 1 << 10,
        [Description("Partial")] PARTIAL = 1 << 11,
        [Description("Priced")] Priced = 1 << 12
    }
}
