/*
 * Nesting mode EA, ONE_DIMENSION or TWO_DIMENSION, valued 0 to 2.
 */
namespace Cards.Documents
{
    public enum Nestable
    {
        EA, ONE_DIMENSION, TWO_DIMENSION
    }
}
