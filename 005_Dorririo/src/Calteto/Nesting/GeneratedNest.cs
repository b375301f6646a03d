/*
 * Tracks the parts to be placed and the stock lengths to place them in, keyed by length, and the
 * columns built from them as the run goes on. Callers add parts and stock first, then call
 * SealNest, which copies them into unused tallies and clears the used ones. Column generation asks
 * ColumnGenerator for a layout per stock length and commits the best one, moving counts from the
 * unused tallies to the used ones. Optimisation passes then swap, squeeze, merge, transfer or
 * replace parts between used columns. Each of these edits keeps UsedColumns, the part tallies and
 * the stock tallies in step. Clone copies the state so alternatives can be tried, and Stats and
 * ToResult report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Services;

namespace Calteto.Nesting
{
    public class GeneratedNest
    {
        /// <summary>
        /// Committed columns, each carrying a quan count of identical copies; every method that
        /// edits this map also adjusts the part or stock tallies that match it.
        /// </summary>
        IDictionary<int, GroupedNestColumn> UsedColumns;
        /// <summary>
        /// Every part added before sealing, keyed by length; SealNest rebuilds it sorted by length
        /// and copies it into UnUsedParts.
        /// </summary>
        IDictionary<double, NestPart> Parts;
        /// <summary>
        /// UsedParts and UnUsedParts are tallies keyed by part length; a part moves from one to the
        /// other whenever a column is used, edited or removed.
        /// </summary>
        IDictionary<double, NestPart> UsedParts;
        IDictionary<double, NestPart> UnUsedParts;
        /// <summary>
        /// Stock lengths added before sealing; SealNest copies them into UnUsedStock, and used
        /// columns draw on that copy, not on this map.
        /// </summary>
        IDictionary<double, NestPart> Stock;
        IDictionary<double, NestPart> UsedStock;
        IDictionary<double, NestPart> UnUsedStock;
        /// <summary>
        /// Shortest part length, set only by SealNest and only when Parts is non-empty; otherwise
        /// it stays 0, so the `rem &gt;= smallestPart` filters accept every column.
        /// </summary>
        double smallestPart;
        /// <summary>
        /// Once true, the AddPart and AddStock overloads ignore their input, and SealNest does
        /// nothing on a second call.
        /// </summary>
        bool isSealed = false;
        /// <summary>
        /// Fraction of the unused-part list that GenerateNextColumn uses to choose the part each
        /// new column is built around; the default of 1 picks the last entry.
        /// </summary>
        double percentageOfItemToTake = 1;
        public GeneratedNest()
        {
            // All maps start empty, so the Add methods and properties can run before sealing.
            UsedColumns = new Dictionary<int, GroupedNestColumn>();
            Parts = new Dictionary<double, NestPart>();
            Stock = new Dictionary<double, NestPart>();
            UsedParts = new Dictionary<double, NestPart>();
            UnUsedParts = new Dictionary<double, NestPart>();
            UsedStock = new Dictionary<double, NestPart>();
            UnUsedStock = new Dictionary<double, NestPart>();
        }
        public void ArrangeUnNested()
        {
            if (HasUnNestedParts)
            {
                // Swaps are done first, so the longer unused parts have already taken any place
                // they can fit by displacing a shorter one.
                SwapUnUsedSmaller();
                var mids = UnUsedParts.Values.OrderByDescending(p => p.length);
                foreach (var item in mids)
                {
                    // For each unused part, longest first, this keeps the used columns whose parts
                    // shorter than it, summed with the column's rem, exceed its length, so
                    // removing those parts would free enough room for it.
                    var col = UsedColumns.Values.Select(c => new { c, small = c.Parts.Where(p => p.length < item.length).Select(p => p.length) }).Select(a => new { a, sum = a.small.Sum() + a.c.rem })
                        .Where(a => a.sum > item.length).Select(a => new { a.a.small, rem = a.a.c.length, sum = a.sum, a.a.c }).ToList();

                    foreach (var row in col)
                    {
                    }
                }
            }
        }
        private void SwapUnUsedSmaller()
        {
            // Each call pairs every unused part with every part of every used column and returns
            // the first pair where the column part is shorter and the unused part fits into that
            // part's length plus the column rem.
            Func<Swap> Move = () =>
            {
                var Parts = UnUsedParts.Values.ToList();
                var usedColumns = UsedColumns.Values.ToList();
                // Example: column rem 3 holding a part of 5, unused part 7: 5 < 7 and 7 < 5 + 3 =
                // 8, so they swap; with rem 2 the goal is exactly 7, and the strict test skips the
                // swap.
                return Parts.SelectMany(p => usedColumns, (p, c) => new { p, c }).SelectMany(a => a.c.Parts, (a, cp) => new { a, cp })
                    .Select(a => new { a, len = a.cp.length }).Select(a => new { a, goal = a.len + a.a.a.c.rem })
                    .Where(a => a.a.len < a.a.a.a.p.length && a.a.a.a.p.length < a.goal)
                    .Select(a => new Swap() { swapPart = a.a.a.cp, unUsedPart = a.a.a.a.p, column = a.a.a.a.c }).FirstOrDefault();
            };
            var swap = Move();
            // The lists are rebuilt on every call because DoSwap replaces the column entry and
            // changes both part tallies.
            while (swap != null)
            {
                DoSwap(swap);
                swap = Move();
            }
        }
        /// <summary>
        /// Puts the unused part in the column in place of swapPart and returns the displaced part.
        /// </summary>
        NestPart DoSwap(Swap swap)
        {
            // The edit is done on a group clone so the original column stays usable as the key
            // that SwapSingleColumn deducts; only one copy of a grouped column changes.
            var col = (GroupedNestColumn)swap.column;
            var newCol = col.CloneGroup();
            var tranferSmaller = swap.swapPart.CloneSingle();
            newCol.Remove(tranferSmaller);
            var tranferParts = swap.unUsedPart.CloneSingle();
            newCol.AddPart(tranferParts);

            SwapSingleColumn(col, newCol);

            // The inserted part goes from unused to used, and the displaced part goes back from
            // used to unused, so both part tallies stay matched to the columns.
            UnUsedParts.Deduct(tranferParts, 1);
            UnUsedParts.Increase(tranferSmaller, 1);
            UsedParts.Increase(tranferParts, 1);
            UsedParts.Deduct(tranferSmaller, 1);
            // The displaced part is returned so a squeeze pass can try to place it in a later
            // column.
            return tranferSmaller;
        }
        /// <summary>
        /// One candidate exchange: the column part to take out, the unused part to put in, and the
        /// column holding it.
        /// </summary>
        class Swap
        {
            public NestPart swapPart { get; set; }
            public NestPart unUsedPart { get; set; }
            public NestColumn column { get; set; }
        }
        public void OptimizeQuantity()
        {
            // Rounds that move nothing still count, so the loop always ends after at most 5000
            // rounds, or earlier once UsedParts is empty.
            int count = 0;
            while (count < 5000)
            {
                if (UsedParts.Count == 0)
                    return;
                count++;
                // The shortest used part length is the least rem that can take any part, so
                // columns with less rem are left out as receivers.
                var smallest = UsedParts.OrderBy(p => p.Key).First().Key;
                if (UsedColumns.Count(c => c.Value.rem >= smallest) > 1)
                {
                    // Pairs each column with rem at least the shortest part (receiver) with every
                    // other column that has a part fitting that rem (donor).
                    var doable = UsedColumns.Values.Select(t => new { t, t.rem }).Where(a => a.rem >= smallest)
                        .SelectMany(a => UsedColumns.Values, (a, c) => new { a, c })
                        .Where(a => a.a.t != a.c && a.c.Parts.Where(p => p.length <= a.a.rem).Any())
                        .Select(a => new { colRem = a.a.t, colParts = a.c });

                    foreach (var row in doable)
                    {
                        // Best chooses a set of the donor's parts that fits the receiver's rem;
                        // diff is the donor's stock length less those parts' total, and it must
                        // not exceed the receiver rem.
                        var col = ColumnGenerator.Best(row.colRem.rem, row.colParts.Parts);
                        var diff = row.colParts.length - col.TotalPartLength();
                        var colParts = row.colParts;
                        if (diff <= row.colRem.rem)
                        {
                            var colRem = row.colRem;
                            if (colRem != null)
                            {
                                TranferParts(colParts, colRem, col.Parts);
                                // After one transfer the pairs are stale, so the round ends and
                                // the next round builds them again from the changed columns.
                                break;
                            }
                        }
                    }
                }
            }
        }
        public void OptimizeQuantity2(int count = 0)
        {
            // Needs at least one used part, because First throws on an empty sequence.
            var smallest = UsedParts.OrderBy(p => p.Key).First().Key;
            if (UsedColumns.Count(c => c.Value.rem >= smallest) > 1)
            {
                var doable = UsedColumns.Values.Select(t => new { t, t.rem }).Where(a => a.rem >= smallest)
                    .SelectMany(a => UsedColumns.Values, (a, c) => new { a, c })
                    .Where(a => a.a.t != a.c && a.c.Parts.Where(p => p.length <= a.a.rem).Any())
                    .Select(a => new { colRem = a.a.t, colParts = a.c });

                foreach (var row in doable)
                {
                    var col = ColumnGenerator.Best(row.colRem.rem, row.colParts.Parts);
                    var diff = row.colParts.length - col.TotalPartLength();
                    var colParts = row.colParts;
                    if (diff <= row.colRem.rem)
                    {
                        var colRem = row.colRem;
                        if (colRem != null)
                        {
                            TranferParts(colParts, colRem, col.Parts);
                            // After the first transfer, work continues in the bounded loop of
                            // OptimizeQuantity.
                            OptimizeQuantity();
                            return;
                        }
                    }
                }
            }
        }
        public void OptimizeBySqueeze(int iterations)
        {
            // Runs iterations + 1 rounds, so 0 still gives one round; each pass re-reads the
            // columns the previous pass changed.
            for (int i = 0; i < iterations + 1; i++)
            {
                SqueezeLarge();
                SqueezeSmall();
                SqueezeDouble();
            }
        }
        private void SqueezeLarge()
        {
            // For each unused part, longest first, the used columns are walked from the largest
            // rem; move is the part still looking for a place and may change as swaps happen.
            var used = UsedColumns.Values.OrderByDescending(s => s.rem).ToList();

            foreach (var unused in UnUsedParts.Values.OrderByDescending(s => s.length).ToList())
            {
                var move = unused;
                // The column list is rebuilt for each unused part because earlier placements
                // replaced column entries.
                used = UsedColumns.Values.OrderByDescending(s => s.rem).ToList();
                foreach (var col in used)
                {
                    // A column where LargestPartNotEqualTo returns null is skipped, even when its
                    // rem alone could take the part.
                    var smaller = col.LargestPartNotEqualTo(move.length);
                    if (smaller != null)
                    {
                        // Example: rem 2, chosen part 6, move 7: rem is too small, but 2 + 6 = 8 >
                        // 7, so 7 goes in and 6 becomes move for the next columns.
                        var fit = col.rem + smaller.length;
                        // When the rem alone fits, the part is added to one copy of the column
                        // without removing anything, and the search for this part ends.
                        if (col.rem >= move.length)
                        {
                            var newCol = col.CloneGroup();
                            var movePart = move.CloneSingle();
                            newCol.AddPart(movePart);

                            SwapSingleColumn(col, newCol);
                            UnUsedParts.Deduct(movePart, 1);
                            UsedParts.Increase(movePart, 1);

                            break;
                        }
                        // The test is strict, so a swap that would leave exactly zero rem is not
                        // made.
                        if (fit > move.length)
                        {
                            move = DoSwap(new Swap() { swapPart = smaller, unUsedPart = move, column = col });
                        }
                    }
                }
            }
        }
        private void SqueezeSmall()
        {
            var used = UsedColumns.Values.OrderByDescending(s => s.rem).ToList();
            foreach (var unused in UnUsedParts.Values.OrderByDescending(s => s.length).ToList())
            {
                var move = unused;
                used = UsedColumns.Values.OrderByDescending(s => s.rem).ToList();
                foreach (var col in used)
                {
                    // required is the extra length that must be freed beyond the rem; it is zero
                    // or negative when the rem already fits.
                    var required = move.length - col.rem;
                    // Example: move 7, rem 2 gives required 5, so SmallestPart is asked for a part
                    // with both 7 and 5 in mind.
                    var smaller = col.SmallestPart(move.length, required);
                    if (smaller != null)
                    {
                        var fit = col.rem + smaller.length;
                        if (col.rem >= move.length)
                        {
                            var newCol = col.CloneGroup();
                            var movePart = move.CloneSingle();
                            newCol.AddPart(movePart);

                            SwapSingleColumn(col, newCol);
                            UnUsedParts.Deduct(movePart, 1);
                            UsedParts.Increase(movePart, 1);

                            break;
                        }
                        if (fit > move.length)
                        {
                            move = DoSwap(new Swap() { swapPart = smaller, unUsedPart = move, column = col });
                        }
                    }
                }
            }
        }
        private void SqueezeDouble()
        {
            var used = UsedColumns.Values.OrderByDescending(s => s.rem).ToList();
            foreach (var unused in UnUsedParts.Values.OrderByDescending(s => s.length).ToList())
            {
                var move = unused;
                used = UsedColumns.Values.OrderByDescending(s => s.rem).ToList();
                foreach (var col in used)
                {
                    // Like SqueezeSmall, but TwoSmallestPart may offer two parts whose combined
                    // length, two.length, is added to the rem.
                    var required = move.length - col.rem;
                    var two = col.TwoSmallestPart(move.length, required);
                    var (one, smaller) = two.Parts;
                    // The block runs when at least one of the two parts was found.
                    if (one != null || smaller != null)
                    {
                        var fit = col.rem + two.length;
                        if (col.rem >= move.length)
                        {
                            var newCol = col.CloneGroup();
                            var movePart = move.CloneSingle();
                            newCol.AddPart(movePart);
                            SwapSingleColumn(col, newCol);
                            UnUsedParts.Deduct(movePart, 1);
                            UsedParts.Increase(movePart, 1);
                            break;
                        }
                        if (fit > move.length)
                        {
                            // Both parts leave the column and go back to unused while move goes
                            // in, and move then becomes two.Smaller, so the next columns may
                            // absorb it.
                            var newCol = col.CloneGroup();
                            var tranferOne = two.Parts.Item1.CloneSingle();
                            var tranferTwo = two.Parts.Item2.CloneSingle();
                            newCol.Remove(tranferOne);
                            newCol.Remove(tranferTwo);
                            var tranferParts = move.CloneSingle();
                            newCol.AddPart(tranferParts);

                            SwapSingleColumn(col, newCol);

                            UnUsedParts.Deduct(tranferParts, 1);
                            UnUsedParts.Increase(tranferOne, 1);
                            UnUsedParts.Increase(tranferTwo, 1);
                            UsedParts.Increase(tranferParts, 1);
                            UsedParts.Deduct(tranferOne, 1);
                            UsedParts.Deduct(tranferTwo, 1);

                            move = two.Smaller;
                        }
                    }
                }
            }
        }
        private void SwapSingleColumn(GroupedNestColumn oldCol, GroupedNestColumn newCol)
        {
            // One copy of the old group is replaced by one copy of the new one; the other copies
            // and the stock tallies are left as they are.
            UsedColumns.Deduct(oldCol, 1);
            UsedColumns.Increase(newCol, 1);
        }
        public void ReduceTotalStockUsed()
        {
            // Columns with room for at least the shortest part, ordered by rem ascending, so Last
            // gives the largest rem and FirstOrDefault below gives the tightest fit.
            var columUsed = UsedColumns.Values.Where(c => c.rem >= smallestPart).OrderBy(c => c.rem).ToList();
            if (columUsed.Any())
            {
                var biggestRem = columUsed.Last().rem;
                var usedCols = UsedColumns.Where(t => t.Value.Parts.Any(p => p.length < biggestRem));
                // A pair qualifies when the unused stock length is shorter than the column's stock
                // length but longer than that length less biggestRem. Example: column 20,
                // biggestRem 6, stock 16: 16 < 20 and 14 < 16.
                var set = usedCols.SelectMany(t => UnUsedStock.Where(s => s.Value.quan > 0), (t, c) => new { t, c }).Where(a => a.c.Key < a.t.Value.length).Where(a => a.t.Value.length - biggestRem < a.c.Key)
                    .Select(a => new { col = a.t.Value, goalstock = a.c.Value });

                foreach (var go in set)
                {
                    // Best picks parts from the donor that fit biggestRem, and diff is the donor
                    // length less their total; in the example, parts totalling 5 give diff 15,
                    // which is not more than 16.
                    var col = ColumnGenerator.Best(biggestRem, go.col.Parts);
                    var diff = go.col.length - col.TotalPartLength();
                    var colParts = go.col;
                    if (diff <= go.goalstock.length)
                    {
                        // Moved parts go to the tightest column whose rem still holds them.
                        var colRem = columUsed.FirstOrDefault(r => r.rem >= col.TotalPartLength());
                        if (colRem != null)
                        {
                            // The donor is then rebuilt on the shorter stock length if its
                            // remaining parts fit.
                            TranferPartsAndShrink(colParts, colRem, col.Parts, go.goalstock.length);
                            // Each success starts the search again from the changed state, and
                            // recursion ends when no pair passes.
                            ReduceTotalStockUsed();
                            return;
                        }
                    }
                }
            }
        }


        void TranferParts(GroupedNestColumn colTakePartsFrom, GroupedNestColumn colAddPartsTo, IEnumerable<NestPart> parts)
        {
            // Same as TranferPartsAndShrink with a shrink length of 0, so the donor keeps its
            // stock length.
            TranferPartsAndShrink(colTakePartsFrom, colAddPartsTo, parts);
        }
        void TranferPartsAndShrink(GroupedNestColumn colTakePartsFrom, GroupedNestColumn colAddPartsTo, IEnumerable<NestPart> parts, double shrinkTo = 0)
        {
            // Parts are removed from the donor before they are added to the receiver.
            RemovePartsAndSplitColumn(colTakePartsFrom, parts, shrinkTo);
            AddPartsAndSplitColumn(colAddPartsTo, parts);
        }
        public void SwapOptimization()
        {
            var used = UsedColumns.Where(c => c.Value.rem >= smallestPart).OrderByDescending(r => r.Value.rem).ToList().First();

            foreach (var un in UnUsedParts.Clone())
            {
                var unLen = un.Key;
            }
        }
        public void OptimizeColumnQuantity()
        {
            try
            {
                int count = 0;
                // At most 10000 rounds; each round rebuilds the column list ordered by rem
                // descending.
                do
                {
                    List<GroupedNestColumn> used = UsedColumns.Values.OrderByDescending(c => c.rem).ToList();
                    // The number of column copies, taken from the largest rem down, whose combined
                    // rem first exceeds one stock length.
                    int maxReplacements = GetReplacementCount(used);
                    // Stops when that count is 1 or less, or not below the number of grouped
                    // entries. Example: rems 8, 5, 4 with quan 1 and stock 12: 8 + 5 = 13 > 12
                    // gives 2, below 3 entries, so the round goes on.
                    if (maxReplacements - 1 <= 0 || maxReplacements >= used.Count)
                        break;
                    // Takes a single copy of the column with the largest rem, then breaks it into
                    // single parts.
                    var first = GetFirstQuantity(used, 1).FirstOrDefault();
                    if (first == null)
                        break;
                    var sing = first.Parts.AsSingles();
                    var cols = new List<NestColumn>();
                    foreach (var item in sing)
                    {
                        // For each of its parts, looks for the used column that has that length
                        // and stock available, with the smallest rem.
                        var replacedCol = BestColumn(item.length);
                        if (replacedCol != null)
                        {
                            cols.Add(replacedCol);
                        }
                    }
                    // The found columns are replayed from the smallest rem up.
                    var ones = cols.OrderBy(c => c.rem);
                    foreach (var col in ones)
                    {
                        ReplaceColumn(col);
                    }
                    count++;
                }
                while (count < 10000);
            }
            catch (Exception e)
            {
                // Any exception ends the method, and it is passed to the error service instead of
                // being thrown to the caller.
                ErrorServiceFactory.Current.SendAsync(e);
            }
        }
        void ReplaceColumn(NestColumn item)
        {
            // For each single part of the column, the used column with the largest rem that holds
            // that length gives the part up.
            foreach (var part in item.Parts.AsSingles())
            {
                var best = LargestRemWithPart(part.length);
                if (best != null)
                {
                    // That column is removed as a whole, which returns its parts and stock to
                    // unused, and a copy without the part is committed again with quan 1 if it
                    // still has parts.
                    var mod = best.Clone();
                    RemoveUsedColumn(mod);
                    mod.Remove(part);
                    if (mod.PartCount > 0)
                        UseColumn(mod, 1);
                }
            }
            // Last, the column itself is committed, its count set by what the unused parts and
            // stock allow.
            UseColumn(item);
        }
        GroupedNestColumn LargestRemWithPart(double length)
        {
            return UsedColumns.Values.Where(c => c.Parts.ContainsOneOfLength(length)).OrderByDescending(c => c.rem).FirstOrDefault();
        }
        NestColumn BestColumn(double length)
        {
            // Only columns with GetMaximumStock(UnUsedStock) above zero are considered, so the
            // chosen column can be built again from the remaining stock.
            return GetUsedColumnsWithPart(length).OrderBy(c => c.rem).FirstOrDefault();
        }
        IEnumerable<NestColumn> GetUsedColumnsWithPart(double length)
        {
            return UsedColumns.Values.Where(col => col.GetMaximumStock(UnUsedStock) > 0)
                .Where(col => col.Parts.Select(p => p.length).Contains(length));
        }
        IEnumerable<NestColumn> GetFirstQuantity(List<GroupedNestColumn> used, int goal)
        {
            // Expands grouped columns into single copies by quan, yielding clones; groups with
            // quan 0 yield nothing. With goal 1 it yields only the first copy.
            int rep = 0;
            for (int i = 0; i < used.Count; i++)
            {
                GroupedNestColumn item = used[i];
                for (int q = 0; q < item.quan; q++)
                {
                    rep++;
                    yield return item.Clone();
                    if (rep >= goal)
                        yield break;
                }
            }
        }
        int GetReplacementCount(List<GroupedNestColumn> used)
        {
            if (used.Count == 0)
                return 0;
            // The stock length of the first column in the given order is the length the summed rem
            // must exceed.
            double fileSizeStock = used.First().length;
            double totalAvailableRem = 0;
            int count = 0;
            for (int i = 0; i < used.Count; i++)
            {
                GroupedNestColumn item = used[i];
                for (int q = 0; q < item.quan; q++)
                {
                    count++;
                    totalAvailableRem += item.rem;
                    if (totalAvailableRem > fileSizeStock)
                        return count;
                }
            }
            // Returns 0 when the rem of all copies together never exceeds that length.
            return 0;
        }
        public int UsedStockCount
        {
            get
            {
                // Counts column copies, not grouped entries.
                return UsedColumns.Sum(c => c.Value.quan);
            }
        }
        public int UsedPartCount
        {
            get
            {
                return UsedColumns.Sum(c => c.Value.PartCount);
            }
        }
        public double UsedPartTotal
        {
            get
            {
                return UsedColumns.Sum(c => c.Value.ItemTotalLength);
            }
        }
        public double UsedStockTotal
        {
            get
            {
                return UsedColumns.Sum(c => c.Value.TotalLength);
            }
        }
        public void RemoveUsedColumn(GroupedNestColumn col)
        {
            // The grouped overload returns all the group's parts and col.quan stock pieces to
            // unused; the NestColumn overload below counts one piece of stock.
            UsedColumns.Deduct(col);

            RemoveUsedParts(col.AllParts());
            RemoveUsedStock(col);
        }
        public void RemoveUsedColumn(NestColumn col)
        {
            UsedColumns.Deduct(col);

            RemoveUsedParts(col.Parts);
            RemoveUsedStock(col);
        }
        void RemoveUsedParts(IEnumerable<NestPart> items)
        {
            foreach (var item in items)
            {
                UsedParts.Deduct(item);
                UnUsedParts.Increase(item);
            }
        }
        void RemoveUsedStock(GroupedNestColumn col)
        {
            // The count travels in the quan of the NestPart built here, which acts as the tally
            // entry for the stock length.
            NestPart stock = new NestPart() { quan = col.quan, length = col.length };
            UsedStock.Deduct(stock);
            UnUsedStock.Increase(stock);
        }
        void RemoveUsedStock(NestColumn col)
        {
            NestPart stock = new NestPart() { quan = 1, length = col.length };
            UsedStock.Deduct(stock);
            UnUsedStock.Increase(stock);
        }
        public LiveStats Stats()
        {
            // Length totals multiply each entry's quan by its key, the length.
            return new LiveStats()
            {
                NestedPartCount = UsedParts.Sum(p => p.Value.quan),
                NestedPartTotalLength = UsedParts.Sum(p => p.Value.quan * p.Key),
                NestedStockTotalLength = UsedStock.Sum(p => p.Value.quan * p.Key),

                UnNestedPartCount = this.UnUsedPartCount,
                UnNestedPartTotalLength = UnUsedParts.Sum(p => p.Value.quan * p.Key),
            };
        }
        public void MergeColumnInto(GroupedNestColumn col, GroupedNestColumn combineInto)
        {
            // The merge happens only if the parts of col fit into the rem of combineInto; the
            // merged column uses combineInto's stock length.
            if (col.TotalFeetUsed() <= combineInto.rem)
            {
                IEnumerable<NestPart> ps = col.Parts.Concat(combineInto.Parts);
                NestColumn merged = new(combineInto.length, ps);
                var opps = merged.GetHashCode();//for debug
                int count = 0;
                // count is the smaller quan. Example: col quan 3 and combineInto quan 2 give 2
                // merged copies, and one copy of col stays as it was.
                if (col.quan <= combineInto.quan)
                {
                    count = col.quan;
                }
                else if (col.quan > combineInto.quan)
                {
                    count = combineInto.quan;
                }
                UsedColumns.Deduct(col.Clone(), count);
                UsedColumns.Deduct(combineInto.Clone(), count);
                UsedColumns.Increase(merged, count);

                // Since merged.length equals combineInto.length, those stock changes cancel out,
                // and the net effect is releasing col.length count times.
                UsedStock.Deduct(col.length, count);
                UsedStock.Deduct(combineInto.length, count);
                UsedStock.Increase(merged.length, count);

                UnUsedStock.Increase(col.length, count);
                UnUsedStock.Increase(combineInto.length, count);
                UnUsedStock.Deduct(merged.length, count);
            }
        }
        public IEnumerable<GroupedNestColumn> UsedColumnsOrderByLargestRem()
        {
            // Largest rem first; ties go to the shorter stock length.
            return UsedColumns.Values.OrderByDescending(g => g.rem).ThenBy(g => g.length);
        }
        public bool IsSealed { get { return isSealed; } }
        public bool HasUnNestedParts { get { return UnUsedParts.Count > 0; } }
        public bool HasUnNestedStock { get { return UnUsedStock.Count > 0; } }
        public void SealNest()
        {
            // Sealing happens once; it starts the run from empty used tallies, with unused copies
            // of the parts and stock added so far.
            if (!isSealed)
            {
                isSealed = true;
                if (Parts.Any())
                {
                    // The map is rebuilt in length order so its first key can be read as the
                    // smallest part.
                    Parts = Parts.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value);
                    smallestPart = Parts.Keys.First();
                }
                UnUsedParts = Parts.Clone();
                UnUsedStock = Stock.Clone();

                UsedParts = new Dictionary<double, NestPart>();
                UsedStock = new Dictionary<double, NestPart>();
                UsedColumns = new Dictionary<int, GroupedNestColumn>();
            }
        }
        public void AddPart(NestPart part)
        {
            // After SealNest the part and stock additions are ignored without error.
            if (!isSealed)
            {
                Parts.Increase(part, 1);
            }
        }
        public void AddParts(IEnumerable<NestPart> parts)
        {
            if (!isSealed)
            {
                Parts.Increase(parts, 1);
            }
        }
        public void AddStock(NestPart stock)
        {
            if (!isSealed)
            {
                Stock.Increase(stock, 1);
            }
        }
        public void AddStock(IEnumerable<NestPart> stock)
        {
            if (!isSealed)
            {
                Stock.Increase(stock, 1);
            }
        }
        public double PercentageOfItemToTake { get => percentageOfItemToTake; set => percentageOfItemToTake = value; }
        public NestColumn GenerateNextColumn()
        {
            // Returns null when no parts remain; UseNextColumn then returns false.
            if (UnUsedParts.Count == 0)
                return null;
            List<NestColumn> cols = new List<NestColumn>();
            // Example: 4 unused lengths with the fraction at 1 give ceil(4) - 1 = 3, the last
            // entry; 0.5 gives 1; a fraction of 0 gives -1, which Math.Max turns into 0.
            int index = UnUsedParts.Count <= 1 ? 0 : (int)Math.Ceiling(UnUsedParts.Count * percentageOfItemToTake) - 1;
            index = Math.Max(0, index);
            var key = UnUsedParts.ElementAt(index).Key;

            foreach (var row in UnUsedStock.Where(s => s.Value.quan > 0))
            {
                // One candidate is built around the chosen part length for each stock length still
                // available.
                NestColumn col = ColumnGenerator.Best(row.Key, UnUsedParts.Values, key);
                cols.Add(col);
            }
            // The winner is decided by NestColumn's own comparison; with no stock left the list is
            // empty, and LINQ Max returns null for reference types.
            return cols.Max();
        }
        public NestColumn GenerateNextColumnByQuan()
        {
            if (UnUsedParts.Count == 0)
                return null;
            List<NestColumn> cols = new List<NestColumn>();
            // Builds around the part length with the most unused copies; on a tie the stable
            // ordering keeps the first one in enumeration order.
            double first = UnUsedParts.OrderByDescending(p => p.Value.quan).Select(v => v.Value).First().length;
            foreach (var row in UnUsedStock.Where(s => s.Value.quan > 0))
            {
                NestColumn col = ColumnGenerator.Best(row.Key, UnUsedParts.Values, first);
                cols.Add(col);
            }
            return cols.Max();
        }
        public double LargestUnusedPart()
        {
            if (UnUsedParts.Count > 0)
            {
                // Entries with quan 0 are ignored; the result is 0 when none remain.
                var unused = UnUsedParts.Where(p => p.Value.quan > 0).Select(p => p.Key).ToList();
                if (unused.Count > 0)
                {
                    return unused.Max();
                }
            }
            return 0;
        }
        public NestColumn UsedStockWithLargestRem()
        {
            var items = UsedColumns.Values;
            // Needs at least one used column, because Max throws on an empty sequence of double.
            var max = items.Max(c => c.rem);
            return items.First(c => c.rem == max);
        }
        public NestPart UsedBiggestPartLessThan(double len)
        {
            var items = UsedColumns.Values;
            NestPart biggest = null;
            foreach (var col in items)
            {
                // The running best carries across columns, so the result is the longest part
                // strictly shorter than len over all columns; ties keep the first one found, and
                // null means none.
                double length = biggest == null ? 0 : biggest.length;
                foreach (var p in col.Parts)
                {
                    if (p.length > length && p.length < len)
                    {
                        biggest = p;
                        length = p.length;
                    }
                }
            }
            return biggest;
        }
        public double LargestUnusedPartLessThan(double length)
        {
            if (UnUsedParts.Count > 0)
            {
                // Filters on the part's own length, and returns 0 when nothing shorter with quan
                // above 0 remains.
                var unused = UnUsedParts.Where(p => p.Value.quan > 0 && p.Value.length < length).Select(p => p.Key).ToList();
                if (unused.Count > 0)
                {
                    return unused.Max();
                }
            }
            return 0;
        }
        public bool UseNextColumn()
        {
            NestColumn col = GenerateNextColumn();
            if (col != null)
            {
                return UseColumnMax(col);
            }
            return false;
        }
        public bool UseNextColumnByQuan()
        {
            NestColumn col = GenerateNextColumnByQuan();
            if (col != null)
            {
                // Columns chosen by quantity are committed at 80 percent of their maximum count.
                return UseColumnPercentage(col, .8);
            }
            return false;
        }
        public bool UseColumnMax(NestColumn c)
        {
            // A null column, a non-positive length or a negative rem is refused before any tally
            // changes.
            if (c == null || c.length <= 0 || c.rem < 0)
                return false;
            return UseColumn(c);
        }
        public bool UseColumnPercentage(NestColumn c, double percentage)
        {
            if (c == null || c.length <= 0 || c.rem < 0)
                return false;
            return UseColumn(c, null, percentage);
        }
        public bool FitPart(double p)
        {
            // The tightest column that still has room for p takes it.
            var best = UsedColumns.Values.Where(c => c.rem >= p).OrderBy(c => c.rem).FirstOrDefault();
            if (best != null)
            {
                // A single part of length p is moved to used before one copy of the column is
                // split off with it.
                NestPart part = new NestPart() { quan = 1, length = p };
                UsePart(part);
                AddPartAndSplitColumn(best, p);
                return true;
            }
            return false;
        }
        bool UseColumn(NestColumn col, int? quan = null, double percentage = 1)
        {
            var code = col.GetHashCode(); //for debug
            // With no count given, the count is the most copies the unused parts and stock allow;
            // zero or less commits nothing.
            int max = quan ?? col.GetMaximumToUse(UnUsedParts, UnUsedStock);
            if (max <= 0)
                return false;
            // The percentage is applied only above 4 copies, and the cast truncates. Example: 7 ×
            // 0.8 = 5.6 gives 5; a count of 4 stays 4.
            if (max > 4)
            {
                max = (int)(max * percentage);
            }
            // Parts, stock and columns all take the same count, so the three stay matched.
            UseParts(col, max);
            UseStock(col, max);
            UsedColumns.Increase(col, max);
            return true;
        }
        void UseStock(NestColumn col, int quan)
        {
            // The count travels in quan, while Increase and Deduct are called with 1.
            NestPart stock = new NestPart() { quan = quan, length = col.length };
            UsedStock.Increase(stock, 1);
            UnUsedStock.Deduct(stock, 1);
        }
        void UseParts(NestColumn col, int quan)
        {
            foreach (var item in col.Parts)
            {
                UsePart(item, quan);
            }
        }
        void UsePart(NestPart part, int quan = 1)
        {
            UsedParts.Increase(part, quan);
            UnUsedParts.Deduct(part, quan);
        }
        public int UnUsedPartCount
        {
            get
            {
                return UnUsedParts.Sum(p => p.Value.quan);
            }
        }
        void AddPartAndSplitColumn(GroupedNestColumn col, double partToAdd)
        {
            // Splits one copy off a group: the copy with the part added becomes its own entry, and
            // the group loses one copy; it does nothing if the rem is too small or no copies
            // exist.
            if (col.rem >= partToAdd && col.quan >= 1) //if we are adding a part to a single column
            {
                var single = col.Clone();
                single.AddPart(partToAdd);
                UsedColumns.Increase(single, 1);
                UsedColumns.Deduct(col, 1);
            }
        }
        bool AddPartsAndSplitColumn(GroupedNestColumn col, IEnumerable<NestPart> partsToAdd)
        {
            // Lengths are multiplied by quan, so an entry of several copies counts in full against
            // the rem.
            double length = partsToAdd.Sum(p => p.quan * p.length);
            if (col.rem >= length && col.quan >= 1) //if we are adding a part to a single column
            {
                var single = col.Clone();
                single.AddItems(partsToAdd);
                UsedColumns.Increase(single, 1);
                UsedColumns.Deduct(col, 1);
                return true;
            }
            return false;
        }
        bool RemovePartsAndSplitColumn(GroupedNestColumn col, IEnumerable<NestPart> partsToRemove, double tryShrinkTo = 0)
        {
            if (col.quan >= 1)
            {
                double length = col.length;
                // The parts that stay on the single copy after the given parts are taken off.
                var onSingle = col.Parts.Deduct(partsToRemove);
                var total = onSingle.Sum(p => p.quan * p.length);
                // Example: column 20 with 15 remaining and shrink length 16 is rebuilt at 16; with
                // 17 remaining it stays at 20. A shrink length of 0 never shrinks.
                if (tryShrinkTo > 0 && total <= tryShrinkTo)
                {
                    length = tryShrinkTo;
                }
                var single = new NestColumn(length, onSingle);
                UsedColumns.Increase(single, 1);
                UsedColumns.Deduct(col, 1);
                // The original piece goes back to unused stock before UseStock takes the new
                // length, which may be shorter.
                UsedStock.Deduct(col.length, 1);
                UnUsedStock.Increase(col.length, 1);
                UseStock(single, 1);
                return true;
            }
            return false;
        }
        public IEnumerable<GroupedNestColumn> SmallestUsedColumnOrderByRemGreaterThan(double totalFeetUsed)
        {
            // Columns with rem at least the given length, shortest stock length first.
            return UsedColumns.Values.Where(g => g.rem >= totalFeetUsed).OrderBy(g => g.length);
        }
        public GeneratedNest Clone()
        {
            var nest = new GeneratedNest();
            // Parts and Stock are copied into new dictionaries that share their NestPart values;
            // the used and unused part tallies below get cloned values, keyed by length.
            nest.Parts = new Dictionary<double, NestPart>(Parts);
            nest.Stock = new Dictionary<double, NestPart>(Stock);
            // An unsealed source gives a clone with empty used state, smallestPart 0 and the
            // fraction back at 1.
            if (isSealed)
            {
                nest.UsedParts = UsedParts.Values.Select(p => p.Clone()).ToDictionary(p => p.length);
                nest.UnUsedParts = UnUsedParts.Values.Select(p => p.Clone()).ToDictionary(p => p.length);
                nest.UsedColumns = new Dictionary<int, GroupedNestColumn>();
                nest.UsedColumns.Add(UsedColumns.Values);
                nest.UsedStock = UsedStock.Clone();
                nest.UnUsedStock = UnUsedStock.Clone();
                nest.smallestPart = smallestPart;
                nest.percentageOfItemToTake = percentageOfItemToTake;
                nest.isSealed = true;
            }
            return nest;
        }
        public LiveResult ToResult()
        {
            // Only entries with quan above 0 are reported as unused.
            return new LiveResult()
            {
                UnUsedParts = UnUsedParts.Where(p => p.Value.quan > 0).Select(p => p.Value).ToList(),
                UnUsedStock = UnUsedStock.Where(p => p.Value.quan > 0).Select(p => p.Value).ToList(),
                Results = UsedColumns.Values.ToList(),
            };
        }
    }
}
