/*
 * Keeps the last length entered for each type, size and grade combination. It also keeps the last
 * length entered overall, which is returned for an unseen combination or a null item and is 0
 * before anything is stored.
 */
using System;
using System.Collections.Generic;

namespace Cards.Documents;

public static class LengthExtensions
{
    private static readonly Dictionary<Tuple<string, string, string>, int> lastLengths = new Dictionary<Tuple<string, string, string>, int>();
    private static int lastLength;
    public static int GetLastLength(this ISize p)
    {  
        if (p != null)
        {
            var tuple = new Tuple<string, string, string>(p.type, p.size, p.grade );
            if (lastLengths.ContainsKey(tuple)) return lastLengths[tuple];
        }
        return lastLength;
    }
    public static void StoreLastLength(this ISize p)
    {
        var tuple = new Tuple<string, string, string>(p.type, p.size, p.grade);
        lastLengths[tuple] = p.length;
        lastLength = p.length;
    }
}
