/*
 * Two labor rate kinds, Field and Shop, valued 0 and 1.
 */
namespace Cards.Documents
{
    public enum LaborRateKind
    {
        Field,
        Shop
    }
}
