/*
 * Carrier for a bid's number, name and address.
 */
namespace Cards.Documents;

public class BidInfo
{
    public string Number { get; set; }
    public string Name { get; set; }
    public address Address { get; set; }
}
