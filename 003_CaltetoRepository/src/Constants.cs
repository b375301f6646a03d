/*
 * Shared limits: bounds for automatic lengths and a minimum character-set length.
 */
namespace Calteto.Repository
{
    internal static class Constants
    {
        public const int MinimumAutoLength = 8;
        public const int MaximumAutoLength = 14;
        public const int MinimumCharacterSetLength = 50;
    }
}
