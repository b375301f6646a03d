/*
 * Labor categories for a bid item, with None as the zero default.
 */
namespace Cards.Documents;

public enum BidItemLaborType
{
    None = 0,
    Detailing,
    Shop,
    Field,
    Manage,
    Admin
}
