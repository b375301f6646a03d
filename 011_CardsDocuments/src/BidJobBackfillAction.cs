namespace Cards.Documents;

/// <summary>Decision for legacy bid job_number / original_price backfill.</summary>
public enum BidJobBackfillAction
{
    /// <summary>
    /// Leave is 0, so a default decision changes nothing.
    /// </summary>
    Leave = 0,
    SetJobNumber = 1,
    SetJobNumberAndPrice = 2,
    SetPriceOnly = 3,
    Review = 4
}
