/*
 * Distinguishes a WORKORDER from a SHIPPER, valued 0 and 1.
 */
namespace Cards.Documents
{
    public enum ShipperType
    {
        WORKORDER, SHIPPER
    }
}
