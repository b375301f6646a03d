/*
 * Holds a nesting outcome: stock that received parts, parts left over, and a string-pair Key.
 * Separate results merge with + into a new instance, or have only their used stock appended to an
 * existing one.
 */
#nullable enable

using System.Collections.Generic;
using Cards.Documents;

namespace Cards.Nesting
{
    public class NestingResult
    {
        public (string,string) Key { get; set; }
        public NestingResult()
        {
            this.StockUsed = new List<IUsedStock>();
            this.UnNestedParts = new List<INestingItem> ();
        }

        public List<IUsedStock> StockUsed { get; set; }
        public List<INestingItem> UnNestedParts { get; set; }

        /// <summary>
        /// Only the other result's used stock is appended; its unnested parts are not copied.
        /// </summary>
        public void AddUsedItems(NestingResult? res1)
        {
            StockUsed.AddRange(res1!.StockUsed);
        }
        /// <summary>
        /// Null operands are skipped, so null + null gives an empty result; Key stays at its
        /// default.
        /// </summary>
        public static NestingResult operator +(NestingResult? res1, NestingResult? res2)
        {
            NestingResult res = new NestingResult();
            if (res1 != null)
            {
                res.StockUsed.AddRange(res1.StockUsed);
                res.UnNestedParts.AddRange(res1.UnNestedParts);
            }
            if (res2 != null)
            {
                res.StockUsed.AddRange(res2.StockUsed);
                res.UnNestedParts.AddRange(res2.UnNestedParts);
            }
            return res;

        }
    }
}
