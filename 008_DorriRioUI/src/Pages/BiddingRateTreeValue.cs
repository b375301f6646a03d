/*
 * Holds a key, a department and a labor rate sheet together.
 */
using Cards.Documents;

namespace Dorririo.UI.Pages;

public sealed record BiddingRateTreeValue(
    string Key,
    string Department,
    LaborRateSheet Sheet);
