/*
 * Holds settings for generated values: whether numbers and special characters are used, and a
 * length. When no length is given, one is drawn from a cryptographic random source between the
 * automatic-length bounds in Constants.
 */
using System.Security.Cryptography;

namespace Calteto.Repository
{
    public class GenerationOptions
    {
        public bool UseNumbers { get; }
        public bool UseSpecialCharacters { get; }
        public int Length { get; }

        public GenerationOptions(
            bool useNumbers = false,
            bool useSpecialCharacters = true,
            int? length = null)
        {
            UseNumbers = useNumbers;
            UseSpecialCharacters = useSpecialCharacters;
            // GetInt32 excludes its upper bound, so with bounds 8 and 14 an automatic length is 8
            // to 13.
            Length = length ?? RandomUtils.GenerateNumberInRange(Constants.MinimumAutoLength, Constants.MaximumAutoLength);
        }
    }
    internal static class RandomUtils
    {
        private static readonly object ThreadLock = new object();

        public static int GenerateNumberInRange(int min, int max)
        {
            lock (ThreadLock)
            {
                // If min is not below max, min comes back unchanged, e.g. (5, 5) gives 5 instead
                // of a call to GetInt32; the lock serializes callers.
                return min >= max ? min : RandomNumberGenerator.GetInt32(min, max);
            }
        }
    }

}
