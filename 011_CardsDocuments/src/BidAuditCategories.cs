namespace Cards.Documents;

/// <summary>
/// Shared issue categories for the bid <c>Audit</c> query and the in-app bid
/// audit page, so the page can offer one filter per category. A bid can be
/// flagged under more than one category. Display strings, not values. User
/// stories and some data use "Bid rates"
/// (not "Rate mismatch") for the labor / galv / paint bid-charge check.
/// </summary>
public static class BidAuditCategories
{
    /// <summary>
    /// These are display strings shared by the query and the page, so changing the text changes the
    /// filter match.
    /// </summary>
    public const string ZeroCost = "Zero cost";
    public const string Fob = "FOB";
    public const string SalesTax = "Sales tax";
    /// <summary>Labor/galvanize/paint bid charges that do not match the customer's current rates (audit display text).</summary>
    public const string RateMismatch = "Bid rates";
    public const string EmptyRates = "Empty rates";
    public const string NeedsAttention = "Needs attention";
    public const string Prices = "Prices";
    public const string Customer = "Customer";
    public const string Hierarchy = "Hierarchy";
    /// <summary>
    /// Item- or material-tier line whose company no longer appears in
    /// materials.companies (Part/Report type Company), e.g. accounting did not sync it.
    /// The bid header company is <em>not</em> what this flags.
    /// </summary>
    public const string Orphan = "Orphan item";
    public const string PartType = "Part type";
}
