namespace Cards.Documents;

/// <summary>
/// Cross-tier parent type for manual bid item hierarchy links.
/// <see cref="BidItemType"/> is the label on a line; this is what it is stored under so the
/// audit can tell a Material parenting an Item from two unrelated Material lines.
/// </summary>
public enum BidLinkType
{
    /// <summary>
    /// Bid is 0, the default parent type.
    /// </summary>
    Bid = 0,
    Drawing,
    Assembly,
    Part
}
