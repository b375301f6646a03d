using System.Security.Cryptography;

namespace Calteto.Repository
{
    /// <summary>
    /// Short random ids drawn from letters, with digits and the special characters '-' and '_' as the
    /// options allow.
    /// </summary>
    public static class ShortId
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Numbers = "0123456789";
        private const string Specials = "-_";

        public static string Generate(GenerationOptions options)
        {
            var pool = Letters + (options.UseNumbers ? Numbers : "") + (options.UseSpecialCharacters ? Specials : "");
            return RandomNumberGenerator.GetString(pool, options.Length);
        }
    }
}
