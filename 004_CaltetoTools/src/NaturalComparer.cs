using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calteto.Tools
{
    /// <summary>
    /// Natural order string comparer: numeric chunks are compared as numbers, other chunks ordinally.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        /// <summary>
        /// compares two strings and returns the values 1, -1 or 0 if the first string is greater than,
        /// lesser than or equal to the second string.
        /// </summary>
        /// <param name="x">string to compare</param>
        /// <param name="y">string to compare</param>
        /// <returns>-1, 0 or 1</returns>
        public int Compare(string? x, string? y)
        {
            // Null sorts before any string.
            if (x == y) { return 0; }
            if (x is null) { return -1; }
            if (y is null) { return 1; }

            var ss1 = x.AsSpan();
            var ss2 = y.AsSpan();

            var p1 = 0;
            var p2 = 0;

            int result = 0;

            // Compares chunk pairs left to right until one differs or a string runs out.
            while (result == 0) // no decision yet.
            {
                // get the chunk that starts at p1 and the chunk that starts at p2
                var chunk1 = GetChunk(ss1, p1, out bool c1, out int newpos);
                var chunk2 = GetChunk(ss2, p2, out bool c2, out int newpos2);

                result = CompareChuck(chunk1, c1, chunk2, c2);

                // do we have a decision?
                if (result == 0)
                {
                    // Tells whether each string still has characters past the current chunk.
                    var t1r = ss1.Length - 1 >= newpos;
                    var t2r = ss2.Length - 1 >= newpos2;

                    if (t1r && t2r)
                    {
                        // more chunks to be processed.
                        p1 = newpos;
                        p2 = newpos2;
                    }
                    else if (t1r)
                    {
                        // When all shared chunks are equal, the longer string sorts last, so "a1"
                        // comes before "a1b".
                        result = 1; //ss1 wins
                        break;
                    }
                    else if (t2r)
                    {
                        result = -1; // ss2 wins
                        break;
                    }
                    else
                    {
                        break; // no more chuncks -> result stays == 0
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an array of string chunks
        /// </summary>
        /// <param name="str">string to chunk</param>
        public static string[] GetChunks(string str)
        {
            // GetChunk is an instance method, so an instance is needed. "file10.txt" gives "file",
            // "10", "." and "txt".
            var nc = new NaturalComparer();

            var ss1 = str.AsSpan();
            var p1 = 0;

            List<string> chunks = new();

            while (p1 < ss1.Length)
            {
                string chunk = nc.GetChunk(ss1, p1, out bool c1, out int newpos).ToString();
                chunks.Add(chunk);
                p1 = newpos;
            }

            return chunks.ToArray();
        }

        /// <summary>
        /// if both chucks are numeric then this calls CompareNumeric, a numeric chunk sorts before a non-numeric one,
        /// otherwise it compares strings.
        /// </summary>
        private int CompareChuck(ReadOnlySpan<char> c1, bool isnumeric1, ReadOnlySpan<char> c2, bool isnumeric2)
        {
            // A number sorts before text, so "10" comes before "a".
            if (isnumeric1 && isnumeric2)
            {
                // if both chunks are numeric i.e. we need a numeric compare
                return CompareNumeric(c1, c2);
            }
            else if (isnumeric1)
            {
                return -1;
            }
            else if (isnumeric2)
            {
                return 1;
            }
            else
            {
                // in all other cases we use an ordinal compare
                return CompareString(c1, c2);
            }
        }

        private int CompareNumeric(ReadOnlySpan<char> c1, ReadOnlySpan<char> c2)
        {   
            // Parses with the invariant culture, so the order does not change with the machine's culture.
            if (decimal.TryParse(c1, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal n1)
                && decimal.TryParse(c2, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal n2))
                return n1.CompareTo(n2);

            // A chunk that does not parse, such as "1.2.3" or more digits than a decimal holds, is
            // compared piece by piece between its dots and commas: the longer digit run is larger,
            // otherwise digit by digit; "1.9.0" comes before "1.10.0".
            var s1 = c1.ToString().Split('.', ',');
            var s2 = c2.ToString().Split('.', ',');
            for (int i = 0; i < s1.Length && i < s2.Length; i++)
            {
                var d1 = s1[i].TrimStart('0');
                var d2 = s2[i].TrimStart('0');
                int r = d1.Length != d2.Length ? d1.Length.CompareTo(d2.Length) : string.CompareOrdinal(d1, d2);
                if (r != 0) return Math.Sign(r);
            }
            return s1.Length.CompareTo(s2.Length);
        }


        private int CompareString(ReadOnlySpan<char> c1, ReadOnlySpan<char> c2)
        {
            // Ordinal and case-sensitive, so "B" sorts before "a".
            return c1.CompareTo(c2, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a single string chunk.
        /// A chunk is either a single separator, a run of numeric chars or a run of non-numeric chars.
        /// </summary>
        /// <param name="span"> span of complete string</param>
        /// <param name="position">the start character of the chunk within the string (beginning of chunk)</param>
        /// <param name="isnumeric">Gives back whether the chunk is numeric</param>
        /// <param name="newposition">Gives back the position of the next chunk (due to the variable length of the chunk,
        /// the position must be communicated back.</param>
        private ReadOnlySpan<char> GetChunk(ReadOnlySpan<char> span, int position, out bool isnumeric, out int newposition)
        {
            // avoid endless loop in calling methods.
            if (position < 0 || position >= span.Length)
            {
                isnumeric = false;
                newposition = position;
                return ReadOnlySpan<char>.Empty;
            }

            // A dot or comma that is not used as a decimal separator is returned as a chunk of its own.
            if (IsSeparator(span, position))
            {
                isnumeric = false;
                newposition = position + 1;
                return span.Slice(position, 1);
            }

            int newpos = position;

            // The chunk's kind is set by its first character.
            isnumeric = IsNumeric(span[position]);

            // Dots and commas between digits stay inside the run, so "1.5" is one chunk.
            while (newpos < span.Length && isnumeric && IsNumeric(span[newpos]))
            {
                // a separator ends the numeric chunk.
                if (IsSeparator(span, newpos))
                {
                    break;
                }

                newpos++;
            }

            // A non-numeric chunk runs until the next numeric char or separator, or the end of the string.
            while (newpos < span.Length && isnumeric == false
                                      && IsNumeric(span[newpos]) == false
                                      && IsSeparator(span, newpos) == false)
            {
                newpos++;
            }

            newposition = newpos;
            return span.Slice(position, newpos - position);
        }

        /// <summary>
        /// Check if character belongs to a numeric chunk.
        /// </summary>
        public static bool IsNumeric(char c)
        {
            // Dot and comma count as numeric so that decimals stay whole. IsSeparator decides when
            // they split.
            return char.IsDigit(c) || c == '.' || c == ',';
        }


        /// <summary>
        /// A "," or "." is used as decimal separator when it stands between two digits, or when its only
        /// neighbour is a digit; otherwise it's interpreted as delimiter.
        /// </summary>
        /// <param name="s">charspan</param>
        /// <param name="pos">character position to investigate</param>
        public static bool IsSeparator(ReadOnlySpan<char> s, int pos)
        {
            if (pos < 0 || pos >= s.Length)
                return false;

            if (s[pos] == '.' || s[pos] == ',')
            {
                // "a.b" and a lone "." are separators, while ".5", "5." and "1.5" keep the dot in
                // the number.
                char? before = pos > 0 ? s[pos - 1] : null;
                char? after = pos < s.Length - 1 ? s[pos + 1] : null;

                if (before == null && after == null) return true;
                if (before != null && after != null)
                {
                    if (Char.IsDigit((char)after) && Char.IsDigit((char)before)) return false;
                    else if (Char.IsDigit((char)after) || Char.IsDigit((char)before)) return true;
                    else return true;
                }
                if (after is char t)
                {
                    if (Char.IsDigit(t))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                if (before is char y)
                {
                    if (Char.IsDigit(y)) return false;
                    else return true;
                }
            }
            return false;
        }
    }

    

}
