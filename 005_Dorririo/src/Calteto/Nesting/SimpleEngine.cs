/*
 * Cuts a list of part lengths from a pool of stock bars in one dimension, losing a fixed kerf at
 * each cut between neighbouring parts. Callers add parts and bars, call Nest, then read the
 * results through copies and snapshots. Nest runs a fixed sequence. It freezes the input and
 * records the extremes, then sorts parts longest first and bars shortest first. It places each
 * part into the first bar with room. It then tries to combine pairs of bars onto one larger empty
 * bar, and to move each bar's parts onto a shorter empty bar. Parts that fit nowhere stay in
 * itemsUnNested.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Calteto.Nesting
{
    public class SimpleEngine
    {
        /// <summary>
        /// Every requested part length, one entry per piece, with duplicates kept.
        /// </summary>
        private List<int> items;
        /// <summary>
        /// Parts still waiting for a bar. Until Nest runs, this is the same list object as items;
        /// OrderItems replaces it with a separate sorted copy.
        /// </summary>
        private List<int> itemsUnNested;
        private List<Stock> stock;
        private int kerf;
        private int longestStock;
        private int shortestStock;
        private int longestPart;
        private int shortestPart;
        /// <summary>
        /// Set only while Nest runs; AddItem and AddStock silently ignore calls while it is set.
        /// </summary>
        private bool froozen;

        public SimpleEngine(int kerf = 0)
        {
            this.kerf = kerf;
            items = new List<int>();
            stock = new List<Stock>();
            itemsUnNested = items;
        }

        /// <summary>
        /// Adds quan copies of one length; a zero or negative quan adds nothing.
        /// </summary>
        public void AddItem(int quan, int length)
        {
            if (froozen) return;
            for (int a = 0; a < quan; a++)
            {
                items.Add(length);
            }
        }

        public void AddStock(int quan, int length)
        {
            if (froozen) return;
            for (int a = 0; a < quan; a++)
            {
                // Each bar takes the engine's kerf when it is created.
                Stock s = new Stock { length = length, kerf = kerf };
                stock.Add(s);
            }
        }

        /// <summary>
        /// Sums the lengths of only those bars holding at least one part.
        /// </summary>
        public int UsedStockTotalLength { get { return stock.Where(t => t.Parts.Count > 0).Select(t => t.length).Sum(); } }
        /// <summary>
        /// Hands out copies so callers cannot change the engine's bars; each enumeration makes
        /// fresh copies.
        /// </summary>
        public IEnumerable<Stock> Stock { get { return stock.Select(s => s.Copy()); } }
        public IEnumerable<int> UnNestedParts { get { return itemsUnNested.ToArray(); } }
        public int NestedPartCount { get { return stock.Sum(s => s.PartCount); } }

        public void Nest()
        {
            // Freeze calls Max and Min, which throw on an empty sequence, so at least one part and
            // one bar must be added first.
            Freeze();
            OrderItems();
            OrderStock();
            // Runs after both sorts, giving first-fit decreasing: the longest parts go first, each
            // into the shortest bar that takes it.
            NestLongestPartsIntoShortestStock();
            SwapUnNestedParts();
            ReOrganizeStock();
            ShrinkStock();

            Thaw();
        }

        private void Thaw()
        {
            froozen = false;
        }

        private void Freeze()
        {
            froozen = true;
            // longestStock is what GetStock uses to leave the longest bars out of division.
            longestStock = stock.Select(t => t.length).Max();
            shortestStock = stock.Select(t => t.length).Min();
            longestPart = items.Max();
            shortestPart = items.Min();
        }

        /// <summary>
        /// Scans the nested bars and tries to move all parts of each one onto other bars. After any
        /// success the candidate list is rebuilt and the scan starts again, because the placements
        /// have changed.
        /// </summary>
        private void DividePiecesWithLargestRemsIntoLargerStock()
        {
            var source = GetStock().ToList();
            int count = source.Count;

            for (int a = 0; a < count; a++)
            {
                var st = source[a];
                if (TryDivideStock(st))
                {
                    source = GetStock().ToList();
                    count = source.Count;

                    a = 0;
                }
            }
        }

        private IEnumerable<Stock> GetStock()
        {
            // LINQ sorts are stable, so the second OrderByDescending makes PartCount the main key
            // and Remnant the tie-break: bars with the most parts come first, then those with the
            // largest leftover.
            return stock.Where(t => t.Nested).Where(t => t.length < longestStock).OrderByDescending(
                t => t.Remnant).OrderByDescending(t => t.PartCount);
        }

        /// <summary>
        /// Succeeds only if every part of s gets a reservation on another bar; a single failed part
        /// returns false before anything is committed.
        /// </summary>
        private bool TryDivideStock(Stock s)
        {
            // Part count before the move, compared afterwards so that any lost or duplicated part
            // throws instead of passing silently.
            int count = NestedPartCount;
            List<int> parts = s.Parts.ToList();
            List<Stock> nested = stock.Where(f => !object.ReferenceEquals(f, s)).Where(f => !f.Reserved).Where(f => f.Nested).ToList();
            List<StockReserve> good = new List<StockReserve>();

            foreach (var i in parts)
            {
                StockReserve r;
                if (TryUpsizePart(i, nested, out r) && r != null)
                {
                    good.Add(r);
                }
                else
                {
                    return false;
                }
            }

            // Every reservation must still fit its bar's length, counting kerf between every part,
            // before any of them is committed.
            if (good.All(r => r.MergeGood))
            {
                foreach (var r in good)
                {
                    r.Finalize();
                }

                s.ClearParts();

                if (NestedPartCount != count)
                {
                    throw new Exception("NestedPartCount Different");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// For each candidate bar nest, looks for a bar big enough to take nest's parts plus this
        /// part plus one kerf. Example: nest holds 40 and 30 with kerf 2 (total 72), and part is
        /// 20. The target then needs a remnant of at least 94. The target is reserved, takes the
        /// part and absorbs nest.
        /// </summary>
        private bool TryUpsizePart(int part, IList<Stock> nested, out StockReserve res)
        {
            foreach (var nest in nested)
            {
                int len = nest.PartsTotalLength + part + kerf;
                // Sorting by Remnant ascending and taking the first match is best fit: the
                // tightest unreserved bar with enough room.
                Stock s = stock.OrderBy(t => t.Remnant).Where(t => !object.ReferenceEquals(t, nest)).Where(t => !t.Reserved).Where(t => t.Remnant >= len).FirstOrDefault();

                if (s != null)
                {
                    var r = s.Reserve();

                    if (r.TryAddPart(part))
                    {
                        if (r.TryMergeStock(nest))
                        {
                            res = r;
                            return true;
                        }
                    }
                }
            }

            res = null;
            return false;
        }

        /// <summary>
        /// Moves each nested bar's parts onto the shortest empty bar that is longer than those
        /// parts but shorter than the current bar. Bars are visited largest remnant first. That
        /// order is fixed when the loop starts, so bars filled during the loop are not revisited.
        /// </summary>
        private void ShrinkStock()
        {
            foreach (var item in stock.Where(t => t.Nested).OrderByDescending(t => t.Remnant))
            {
                Stock replace = stock.OrderBy(s => s.length).Where(s => !s.Nested).Where(s => s.length > item.PartsTotalLength).Where(s => s.length < item.length).FirstOrDefault();
                if (replace != null)
                {
                    replace.AddParts(item.Parts);
                    item.ClearParts();
                }
            }
        }

        private void SwapUnNestedParts()
        {
        }

        /// <summary>
        /// Tries to combine two nested bars onto one empty bar that is longer than n0, shorter than
        /// both bars together, and longer than both parts totals. Example: n0 and n1 are 100 long,
        /// using 50 and 40. An empty bar of 120 qualifies and takes both sets of parts, freeing two
        /// bars of 100.
        /// </summary>
        private void ReOrganizeStock()
        {
            var nested = stock.Where(t => t.Nested).OrderByDescending(t => t.Remnant);
            List<Stock> nests = nested.ToList();

            foreach (var n0 in nested.ToList())
            {
                // Removing n0 before the inner loop means each pair is tried only once and no bar
                // is paired with itself.
                nests.Remove(n0);
                // Skips bars that were already emptied as an earlier n1.
                if (!n0.Nested) continue;

                foreach (var n1 in nests)
                {
                    Stock match = stock.OrderBy(b => b.length).Where(b => !b.Nested).
                    Where(b => b.length > n0.length).Where(b => b.length < n0.length + n1.length).
                    Where(b => b.length > n0.PartsTotalLength + n1.PartsTotalLength).FirstOrDefault();
                    if (match != null)
                    {
                        match.AddParts(n1.Parts);
                        match.AddParts(n0.Parts);

                        n1.ClearParts();
                        n0.ClearParts();
                        // The emptied n1 leaves the candidate list, so later n0 bars do not pair
                        // with it.
                        nests.Remove(n1);
                        break;
                    }
                }
            }
        }

        private void NestLongestPartsIntoShortestStock()
        {
            // Iterates over a copy because placed parts are removed from itemsUnNested inside the
            // loop.
            IList<int> unNested = itemsUnNested.ToList();
            foreach (var item in unNested)
            {
                // stock is already sorted shortest first, so this picks the shortest bar whose
                // leftover is strictly greater than the part.
                var s = stock.Where(t => t.Remnant > item).FirstOrDefault();
                if (s != null)
                {
                    s.AddPart(item);
                    // List.Remove drops one matching value; equal lengths are interchangeable, so
                    // it does not matter which copy goes.
                    itemsUnNested.Remove(item);
                }
            }
        }

        private void OrderStock()
        {
            stock = stock.OrderBy(s => s.length).ToList();
        }

        private void OrderItems()
        {
            // Parts already on bars from an earlier Nest are taken off the pending list, one
            // occurrence each, so they are not placed twice.
            var placed = stock.SelectMany(s => s.Parts).ToList();
            itemsUnNested = items.OrderByDescending(i => i).ToList();
            foreach (var p in placed) itemsUnNested.Remove(p);
        }
    }
}
