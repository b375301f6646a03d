/*
 * Yields the nesting length values for a size: the type's lengths followed by the size's when
 * useTypeLengths is true or the size lists none, otherwise only the size's own lengths. A null
 * size yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Services;

namespace Cards.Documents
{
    public static class MSizeEX
    {

        public static async Task<IEnumerable<int>> NestingLengths(this msize? s, IMTypeMSizeCache cache, mtype? t = null)
        {
            if (s is not null)
            {
                t ??= await s.MType(cache);
                if (t is not null && (s.useTypeLengths == true || s.NestingLengths.Count == 0))
                    return t.NestingLengths.Concat(s.NestingLengths).Distinct().Select(ip=>ip.Value);
                
                return s.NestingLengths.Select(ip => ip.Value);
            }

            return Enumerable.Empty<int>();
        }
    }
}
