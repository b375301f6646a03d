/*
 * Holds one run's leftover parts, leftover stock and result columns. The extension methods total
 * these figures. Each GroupedNestColumn counts as quan identical stock pieces. Deduct subtracts
 * one part list from another, matching entries by length.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Nesting
{
    public class LiveResult
    {
        public IList<NestPart> UnUsedParts { get; set; }
        public IList<NestPart> UnUsedStock { get; set; }
        public IList<GroupedNestColumn> Results { get; set; }
    }

    public static class LiveResultExtentions
    {
        public static double UsedStockTotalLength(this LiveResult res)
        {
            // A grouped column stands for quan stock pieces, so its length is multiplied by quan.
            return res.Results.Sum(s => s.quan * s.length);
        }
        public static int UnNestedPartsCount(this LiveResult res)
        {
            return res.UnUsedParts.Sum(p => p.quan);
        }
        public static int NestedPartCount(this LiveResult res)
        {
            // Pieces per column are multiplied by the column's quan. For example, a column with
            // entries of 2 and 1 pieces and quan 3 adds 9.
            return res.Results.Sum(s => s.quan * s.Parts.Sum(p => p.quan));
        }
        public static int NestedStockCount(this LiveResult res)
        {
            return res.Results.Sum(s => s.quan);
        }
        public static double TotalPartLength(this NestColumn col) => col.Parts.Sum(p => p.quan * p.length);
        public static IEnumerable<NestPart> Deduct(this IEnumerable<NestPart> parts, IEnumerable<NestPart> remove)
        {
            // Works on merged clones keyed by length. Each length found in remove then goes to the
            // dictionary Deduct overload with its total quantity.
            var clns = parts.GroupParts().Select(p => p.Clone()).ToDictionary(p => p.length);

            foreach (var grp in remove.GroupParts().ToDictionary(p => p.length))
            {
                clns.Deduct(grp.Key, grp.Value.quan);
            }

            return clns.Values.AsEnumerable();
        }
    }

}
