/*
 * Immutable record of an integer quantity and an integer length, compared by value.
 */
namespace Calteto.Nesting
{
    public record NestItem
    {
        public int quan { get; init; }

        public int length { get; init; }
    }
}
