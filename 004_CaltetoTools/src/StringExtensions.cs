/*
 * Null-tolerant string helpers: text for any object, case-insensitive contains, removal of
 * characters and replacement of spaces.
 */
using System;
using System.Text;

namespace Calteto.Tools
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string? str) => string.IsNullOrWhiteSpace(str);

        /// <summary>
        /// Null becomes an empty string, while DataString writes "null".
        /// </summary>
        public static string AsString(this object? obj) => obj?.ToString() ?? string.Empty;

        /// <summary>
        /// Dates use the round-trip "o" format; numbers use ToString with the current culture.
        /// </summary>
        public static string DataString(this object? obj) =>                                             
                                          obj switch
                                          {
                                              null => "null", 
                                              string str => str,
                                              DateTime time => time.ToString("o"),
                                              int integer => integer.ToString(),
                                              double dble => dble.ToString(),
                                              decimal dcml => dcml.ToString(),
                                              _  => obj.ToString()
                                          };

        private static string WrapString(this string str) => "\"" + str + "\"";


        public static bool ContainsEX(this string? source
                                          , string value      
                                          , StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase)
        {
            // A null source compares null with 0, which is false, so it contains nothing. By
            // default the comparison uses the invariant culture and ignores case.
            return source?.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Remove all instances of the characters in the array from the string
        /// </summary>
        /// <param name="chars">Array of characters, e.g ("&", "<", "o")</param>
        public static string RemoveAll(this string? str, params char[]? chars)
        {
            // Null or empty str gives an empty string, and null chars returns str unchanged.
            if (string.IsNullOrEmpty(str) || chars is null)
                return str ?? string.Empty;
            
            StringBuilder? sb = new();

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];  
                // Keeps only characters not in chars, so "a&b<c" with '&' and '<' gives "abc".
                if (!chars.Contains(c)) sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Remove all characters contained in the string
        /// </summary>
        /// <param name="chars">"&<o"</param>
        public static string? RemoveAll(this string? str, string? chars)
        {
            // Unlike the char-array overload, a null str comes back as null rather than empty.
            if (str == null || chars == null) return str;
            return RemoveAll(str, chars.ToCharArray());
        }

        public static string? UnderscoreSpaces(this string? str)
        {
            // Only the space character ' ' is replaced, not tabs or other whitespace.
            if (str == null) return str;
            return str.Replace(' ', '_');
        }
    }
}
