/*
 * Vendor record with the same fields as the customer record but no display logic.
 */
namespace Cards.Documents
{
    public record vendorRecord(string Id, string Name, string Nickname, addressRecord address)
    {
    }
}
