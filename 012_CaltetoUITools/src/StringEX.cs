/*
 * Adds char.Repeat; e.g. '-'.Repeat(3) gives "---".
 */
using System;

namespace Calteto.UI.Tools
{
    public static class StringEX
    {
        public static string Repeat(this char s, int n)
        {
            return new String(s, n);
        }
    }
}
