/*
 * Lists the statuses a bid can have, and each Description attribute holds that status's display
 * text. The values number from zero in declaration order, so BIDDING is 0 and is also the default
 * value.
 */
using System.ComponentModel;

namespace Cards.Documents;
/// <summary>
/// Generated Enum for Status used for Bids.
/// </summary>
public enum BidStatus {
    [Description("Bidding")]
    BIDDING,
    [Description("Complete")]
    COMPLETE,
    [Description("Void")]
    VOID,
    [Description("No Bid")]
    NOBID,
    [Description("Hold")]
    HOLD,
    [Description("Awarded")]
    AWARDED,
    [Description("Lost")]
    LOST,
    [Description("New")]
    NEW,
    [Description("Undecided")]
    UNDECIDED,
    [Description("No Cost")]
    NOCOST,
    [Description("Superseded")]
    SUPERSEDED,
    [Description("Needs Follow up")]
    FOLLOWUP,
    [Description("Not Accepted")]
    NOTACCEPTED,
    [Description("Pending")]
    PENDING,
    [Description("Credit")]
    CREDIT,
    [Description("Abandoned")]
    ABANDONED
}
