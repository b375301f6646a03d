/*
 * Stages a placement on one bar without changing any bar's parts: it holds extra parts to add and
 * whole bars whose parts will move onto the wrapped bar. Remnant and MergeGood tell whether the
 * staged result fits. Finalize commits it by moving the merged bars' parts and the staged parts
 * onto the wrapped bar, then empties and releases the merged bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Nesting
{
    public class StockReserve : IStock
    {
        private Stock stock; List<Stock> merge; List<int> parts;

        public StockReserve(Stock s)
        {
            stock = s;
            merge = new List<Stock>();
            parts = new List<int>();
        }

        public bool Finalize()
        {
            if (MergeGood)
            {
                // The merged parts are added before the merged bars are cleared, because subs is a
                // lazy query over their lists.
                var subs = merge.SelectMany(s => s.Parts);
                stock.AddParts(subs);
                foreach (var m in merge)
                {
                    m.ClearParts();
                    m.ClearReserve();
                }
                stock.AddParts(parts);
                parts.Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works on the combined list, so kerf is counted between every pair of neighbours, which
        /// Remnant does not do.
        /// </summary>
        public bool MergeGood { get { return PartsTotalLength <= length; } }
        public int PartCount { get { return Parts.Count; } }
        /// <summary>
        /// A reservation counts as reserved itself, and Reserve returns this same object rather
        /// than stacking a new one.
        /// </summary>
        public bool Reserved { get { return true; } }
        /// <summary>
        /// Releases and forgets the merged bars; staged parts are kept.
        /// </summary>
        public void ClearReserve()
        {
            foreach (var s in merge) s.ClearReserve();
            merge.Clear();
        }
        public StockReserve Reserve()
        {
            return this;
        }

        /// <summary>
        /// Writes are ignored; both values always come from the wrapped bar.
        /// </summary>
        public int kerf { get { return stock.kerf; } set { } }
        public int length { get { return stock.length; } set { } }
        /// <summary>
        /// Builds a new list on each call: the bar's parts, then the merged bars' parts, then the
        /// staged parts.
        /// </summary>
        public List<int> Parts { get { return stock.Parts.Concat(merge.SelectMany(s => s.Parts)).Concat(parts).ToList(); } }
        public int PartsTotalLength
        {
            get
            {
                var lst = Parts;
                if (lst.Count > 0) return lst.Sum() + ((lst.Count - 1) * kerf);
                return 0;
            }
        }
        public bool Nested { get { return Parts.Count > 0; } }
        public bool TryMergeStock(Stock s)
        {
            // The bar's whole used length must be strictly less than the remaining room. The
            // wrapped bar and any bar already merged are refused, so no part is counted twice.
            if (s.PartsTotalLength < Remnant && !object.ReferenceEquals(s, stock) && !merge.Contains(s))
            {
                merge.Add(s);
                return true;
            }
            return false;
        }

        public bool TryAddPart(int part)
        {
            // The part must be strictly shorter than the room left after what is already staged.
            if (part < Remnant)
            {
                parts.Add(part);
                return true;
            }
            return false;
        }

        public int Remnant
        {
            get
            {
                // Subtracts the staged parts and the merged bars' used lengths, with no kerf
                // between the groups. Example: a bar of 200 holding 50, with 20 staged and a
                // merged bar using 72, gives 150 − 20 − 72 = 58.
                return stock.Remnant - (parts.Sum() + merge.Sum(s => s.PartsTotalLength));
            }
        }
    }
}
