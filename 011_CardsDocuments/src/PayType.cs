/*
 * Pay classifications AUTO, REGULAR, OT and DT, valued 0 to 3.
 */
namespace Cards.Documents
{
    public enum PayType
    {
        AUTO, REGULAR, OT, DT
    }
}
