/*
 * Keeps a live one-dimensional nest: candidate columns keyed by hash code, part and stock lists,
 * and for both parts and stock a pair of dictionaries keyed by length that hold the used and
 * unused quantities. Callers add columns, parts and stock first, then call SealNest, which freezes
 * further additions, groups the lists and seeds the unused dictionaries. The Use methods then
 * consume columns, each pairing an Increase on a used dictionary and on UsedColumns with a Deduct
 * on the matching unused one. The Remove and optimize methods reverse or regroup those counts, and
 * Clone, Stats and ToResult read the state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Nesting
{
    public class LiveNest
    {
        /// <summary>
        /// Every candidate column, keyed by its GetHashCode; lookups by hash elsewhere depend on
        /// the column producing the same code each time.
        /// </summary>
        Dictionary<int, NestColumn> Columns;
        /// <summary>
        /// Columns currently placed, keyed by hash code, with a quantity per entry; UsedStockCount
        /// sums those quantities.
        /// </summary>
        Dictionary<int, GroupedNestColumn> UsedColumns;
        List<NestPart> Parts;
        /// <summary>
        /// Keyed by part length, so two parts are told apart only by their length value.
        /// </summary>
        Dictionary<double, NestPart> UsedParts;
        Dictionary<double, NestPart> UnUsedParts;
        List<NestPart> Stock;
        Dictionary<double, NestPart> UsedStock;
        Dictionary<double, NestPart> UnUsedStock;
        /// <summary>
        /// Once set by SealNest, AddColumn, AddColumns, RemoveColumn, AddPart, AddParts and both
        /// AddStock overloads do nothing.
        /// </summary>
        bool isSealed;

        public LiveNest()
        {
            Columns = new Dictionary<int, NestColumn>();
            UsedColumns = new Dictionary<int, GroupedNestColumn>();
            Parts = new List<NestPart>();
            UsedParts = new Dictionary<double, NestPart>();
            UnUsedParts = new Dictionary<double, NestPart>();
            Stock = new List<NestPart>();
            UsedStock = new Dictionary<double, NestPart>();
            UnUsedStock = new Dictionary<double, NestPart>();
        }

        /// <summary>
        /// Walks the used columns from largest rem to smallest and collects, for each, the
        /// candidate columns that share a part length and can still be used. The ToList keeps the
        /// ordering fixed while the loop runs.
        /// </summary>
        public void MixupColumnQuantity()
        {
            foreach(GroupedNestColumn used in UsedColumns.Values.OrderByDescending(c=> c.rem).ToList())
            {
                var parts = used.GetPartLengths();
           
                var available = GetAvailableColumnsWithParts(parts);

                foreach(NestColumn av in available)
                {
                    var availableparts = av.GetPartLengths();
                }
            }
        }


        public void Turn2Into1()
        {
            
        }

        public void Turn3Into2()
        {

            // Grouped used columns are sorted by descending rem.
            var used = UsedColumns.Values.OrderByDescending(c => c.rem).ToList();
            var used2 = used.Count - 1;

            foreach (GroupedNestColumn g in used)
            {
                for (int d = used2; d < 0; d--)
                {
                }
            }


        }
        /// <summary>
        /// A column passes when removing its part lengths from parts leaves fewer lengths than
        /// parts had, and it can still be used at least once. Example: parts {10, 20, 30}, column
        /// {20, 50}: Except leaves {10, 30}, 2 &lt; 3, so it passes.
        /// </summary>
        private IEnumerable<NestColumn> GetAvailableColumnsWithParts(IEnumerable<double> parts)
        {

            var p1 = parts;
            int count = p1.Count();

            return Columns.Values.Where(c => p1.Except(c.GetPartLengths()).Count() < count).Where(c=> c.GetMaximumToUse(UnUsedParts, UnUsedStock) > 0);

        }

        /// <summary>
        /// Tries to free stock by breaking up the first unit of the used column with the largest
        /// rem and spreading its parts into other used columns of the same lengths.
        /// </summary>
        public void OptimizeColumnQuantity()
        {
            var used = UsedColumns.Values.OrderByDescending(c => c.rem).ToList();


            // GetReplacementCount indexes used[0], so this runs only with at least one used
            // column.
            int replacelimit = GetReplacementCount(used);


            // Proceeds only when more than one column unit is needed to gather a full stock length
            // of rem, and that count is below the number of grouped used columns.
            if (replacelimit - 1 > 0  && replacelimit < used.Count)
            {
                //get the nest column(s) that when broken up into items of known length can be replaced
                NestColumn toBeReplaced = GetFirstQuantity(used, 1).FirstOrDefault();


                if (toBeReplaced != null)
                {
                    // Each part is handled one unit at a time, so a part of quantity 3 gives three
                    // lookups.
                    var singles = toBeReplaced.Parts.AsSingles();
                    bool changed = false;
                    List<NestColumn> replacements = new List<NestColumn>();
                    foreach (NestPart p in singles)
                    {
                        // The same used column can be found for several parts, so replacements may
                        // hold it more than once.
                        NestColumn column = BestColumn(p.length);
                        if (column != null)
                        {
                            replacements.Add(column);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        int before = UsedStockCount;
                        // Replacements are gathered first and then applied tightest rem first;
                        // ReplaceColumn changes UsedColumns, which the BestColumn queries read.
                        foreach (NestColumn column in replacements.OrderBy(c => c.rem))
                        {
                            ReplaceColumn(column);
                        }

                        // Recurses after a round of replacements that lowers the used stock
                        // count. It stops once GetReplacementCount no longer meets the bounds
                        // above, or no column is found to replace.
                        if (UsedStockCount < before)
                            OptimizeColumnQuantity();
                    }

                }
            }
        
        }

        


        /// <summary>
        /// For each single part of item, takes one unit of the used column with the largest rem
        /// holding that length and strips the part from it. If parts remain, the reduced column is
        /// placed once. Then item is placed as often as the unused parts and stock allow, so its
        /// parts come from the ones just freed.
        /// </summary>
        private void ReplaceColumn(NestColumn item)
        {
            foreach(NestPart part in item.Parts.AsSingles())
            {
                var column = LargestRemWithPart(part.length);
                if(column != null)
                {

                    // col has static type NestColumn, so the NestColumn overload of
                    // RemoveUsedColumn runs and returns exactly one stock unit, not the grouped
                    // quantity.
                    NestColumn col = column.Clone();
                    RemoveUsedColumn(col);

                    col.Remove(part);
                    if(col.PartCount > 0)
                    {
                        UseColumn(col, 1);
                    }
                }
            }

            UseColumn(item, int.MaxValue);
        }

        private GroupedNestColumn LargestRemWithPart(double length)
        {


            // When several used columns hold the length, the one with the largest rem is taken;
            // null when none holds it.
            return UsedColumns.Values.Where(c => c.Parts.ContainsOneOfLength(length)).OrderByDescending(c => c.rem).FirstOrDefault();


        }

        private NestColumn BestColumn(double length)
        {
            // Tightest fit: among used columns holding the length whose stock is still available,
            // the smallest rem wins; null when none.
            return GetUsedColumnsWithPart(length).OrderBy(c => c.rem).FirstOrDefault();
        }
        private IEnumerable<NestColumn> GetUsedColumnsWithPart(double length)
        {
            // Deferred query: it reads UsedColumns and UnUsedStock when enumerated, not when
            // called.
            return UsedColumns.Values.Where(col => col.GetMaximumStock(UnUsedStock) > 0).Where(col => col.Parts.Select(p => p.length).Contains(length)).Cast<NestColumn>();
        }


        private void RemoveUsedColumns(IEnumerable< NestColumn> columns)
        {
            foreach(var col in columns)
            {
                RemoveUsedColumn(col);
            }
        }

        /// <summary>
        /// Lazy iterator that yields one clone per unit of quantity, walking used in order, and
        /// stops after goal clones. Example: goal 1 with the first column at quan 4 yields one
        /// clone of that column.
        /// </summary>
        private IEnumerable<NestColumn> GetFirstQuantity(List<GroupedNestColumn> used, int goal)
        {
            int rep = 0;
            for (int i = 0; i < used.Count; i++)
            {
                var item = used[i];
                for (int q = 0; q < item.quan; q++)
                {
                    rep += 1;
                    yield return item.Clone();
                    if (rep >= goal)
                        yield break;
                }
            }
        }



        /// <summary>
        /// Counts column units, in used order, until their summed rem passes the stock length of
        /// used[0]; returns that count, or 0 if all units together never pass it. Example:
        /// used[0].length 240 and rems 100 (quan 2) then 50: sums 100, 200, 250, so it returns 3.
        /// </summary>
        private int GetReplacementCount(List<GroupedNestColumn> used)
        {
            double total = used[0].length;
            double len = 0;
            int rep = 0;
            for (int i = 0; i < used.Count; i++)
            {
                var item = used[i];
                for (int q = 0; q < item.quan; q++)
                {
                    rep += 1;
                    len += item.rem;
                    if (len > total)
                        return rep;
                }
            }


            return 0;

        }

        /// <summary>
        /// Tries each triple of used columns i &lt; x &lt; y: their parts are nested again by a
        /// fresh NestEngine over the unused stock plus the three columns' stock lengths.
        /// </summary>
        public void OptimizeColumnQuantityold()
        {
            var used = UsedColumns.Values.OrderByDescending(c => c.rem).ToList();



            for (int i = 0; i < used.Count; i++)
            {
                var col = used[i];


                for (int x = i + 1; x < used.Count; x++)
                {
                    var col2 = used[x];
                    bool foundnext = false;
                    for (int y = x + 1; y < used.Count; y++)
                    {
                        var col3 = used[y];
                        var stock = UnUsedStock.Values.ToList();
                        // The three columns' own stock lengths and quantities are put back into
                        // the pool the engine may cut from.
                        stock.Add(new NestPart { quan = col.quan, length = col.length });
                        stock.Add(new NestPart { quan = col2.quan, length = col2.length });
                        stock.Add(new NestPart { quan = col3.quan, length = col3.length });

                        var engine = new NestEngine();

                        engine.AddParts(col.AllParts());
                        engine.AddParts(col2.AllParts());
                        engine.AddParts(col3.AllParts());

                        engine.AddStock(stock);

                        var columns = new Dictionary<int, NestColumn>(Columns);

                        columns.Remove(col.GetHashCode());
                        columns.Remove(col2.GetHashCode());
                        columns.Remove(col3.GetHashCode());




                        var result = engine.NestLargestFirstSimple();


                        double total = col.TotalLength + col2.TotalLength + col3.TotalLength;
                        // goal is the part length inside the three columns, since each column's
                        // total minus its rem is what its parts fill.
                        double goal = total - (col.rem + col2.rem + col3.rem);

                        // The swap happens only when the new nest needs less stock length and
                        // still places at least as much part length.
                        if (result.UsedStockTotal < total && result.UsedPartTotal >=goal)
                        {
                            RemoveUsedColumn(col);
                            RemoveUsedColumn(col2);
                            RemoveUsedColumn(col3);
                            // The three columns are removed through the grouped overload, which
                            // returns their full quantity of stock before the engine's columns are
                            // placed.
                            UseGroupedColumns(result.UsedColumns.Values);
                            // UsedColumns has changed, so the sorted list is rebuilt before the
                            // loops continue.
                            used = UsedColumns.Values.OrderByDescending(c => c.rem).ToList();
                            i = 0;
                            foundnext = true;
                            break;
                        }


                    }
                    if (foundnext)
                        break;
                }
            }


        }


        /// <summary>
        /// Number of stock pieces placed, counting each unit of a grouped column.
        /// </summary>
        public int UsedStockCount => UsedColumns.Sum(c => c.Value.quan);
        public int UsedPartCount => UsedColumns.Sum(c => c.Value.PartCount);

        public double UsedPartTotal => UsedColumns.Sum(c => c.Value.ItemTotalLength);
        public double UsedStockTotal => UsedColumns.Sum(c => c.Value.TotalLength);



        private void UseGroupedColumns(IEnumerable<GroupedNestColumn> results)
        {
            foreach (GroupedNestColumn col in results)
            {

                UseGroupedColumn(col);
            }
        }

        /// <summary>
        /// Unlike UseColumn, this places the full col.quan without checking the quantities still
        /// available.
        /// </summary>
        private void UseGroupedColumn(GroupedNestColumn col)
        {
            int hashcode = col.GetHashCode();

            UseParts(col, col.quan);
            UseStock(col, col.quan);
            UsedColumns.Increase(col);

        }

        /// <summary>
        /// Returns all of col's quantity: its parts from AllParts and col.quan stock units of its
        /// length go back to the unused dictionaries.
        /// </summary>
        public void RemoveUsedColumn(GroupedNestColumn col)
        {
            var col2 = col.Clone();
            UsedColumns.Deduct(col);
            RemoveUsedParts(col.AllParts());
            RemoveUsedStock(col);


        }

        /// <summary>
        /// Single-unit removal: parts come from Parts and one stock unit of col.length is returned.
        /// </summary>
        public void RemoveUsedColumn(NestColumn col)
        {
            UsedColumns.Deduct(col);
            RemoveUsedParts(col.Parts);
            RemoveUsedStock(col);


        }

        private void RemoveUsedParts(IEnumerable<NestPart> items)
        {
            foreach (var item in items)
            {
                UsedParts.Deduct(item);
                UnUsedParts.Increase(item);
            }
        }

        /// <summary>
        /// Builds a stock entry of col.quan units at col.length, so the used and unused stock move
        /// by the same amount.
        /// </summary>
        private void RemoveUsedStock(GroupedNestColumn col)
        {
            var stock = new NestPart { quan = col.quan, length = col.length };
            UsedStock.Deduct(stock);
            UnUsedStock.Increase(stock);

        }

        private void RemoveUsedStock(NestColumn col)
        {
            var stock = new NestPart { quan = 1, length = col.length };
            UsedStock.Deduct(stock);
            UnUsedStock.Increase(stock);

        }




        /// <summary>
        /// Nested and unnested lengths multiply each entry's quantity by its key, the length.
        /// Example: 4 parts of 12.5 add 50.
        /// </summary>
        public LiveStats Stats()
        {
            LiveStats stats = new LiveStats
            {

                AvailableUnNestedColumnsRemAverage = AvailableUnNestedColumnsRemAverage(),
                NestedPartCount = UsedParts.Sum(p => p.Value.quan),
                NestedPartTotalLength = UsedParts.Sum(p => p.Value.quan * p.Key),
                NestedStockTotalLength = UsedStock.Sum(p => p.Value.quan * p.Key),
                UnNestedPartCount = UnUsedPartCount,
                UnNestedPartTotalLength = UnUsedParts.Sum(p => p.Value.quan * p.Key)
            };

            return stats;
        }

        public IEnumerable<NestColumn> GetAvailableColumnsWithRemLessThan(double length)
        {

            // Strict bound: a column whose rem equals length is excluded.
            return Columns.Values.Where(c => c.rem < length).Where(c => c.GetMaximumToUse(UnUsedParts, UnUsedStock) > 0);
        }

        public IEnumerable<NestColumn> GetAvailableColumns()
        {
            return GetAvailableColumns(UnUsedParts, UnUsedStock);
        }



        /// <summary>
        /// Deferred query; GetMaximumToUse is evaluated against the given dictionaries each time
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<NestColumn> GetAvailableColumns(Dictionary<double, NestPart> parts, Dictionary<double, NestPart> stock)
        {
            return Columns.Values.Where(c => c.GetMaximumToUse(parts, stock) > 0);
        }


        public double SmallestAvailablePart()
        {
            // Includes lengths whose quantity has fallen to 0, and throws
            // InvalidOperationException when UnUsedParts is empty.
            return UnUsedParts.Keys.Min();
        }

        public double LargestAvailablePart()
        {
            return UnUsedParts.Keys.Max();
        }



        public IEnumerable<GroupedNestColumn> SmallestUsedColumnOrderByRemGreaterThan(double totalFeetUsed)
        {
            // The bound is inclusive (rem >= totalFeetUsed) and results are ordered by stock
            // length, shortest first.
            return UsedColumns.Values.Where(g => g.rem >= totalFeetUsed).OrderBy(g => g.length);
        }

        /// <summary>
        /// Moves the parts of col onto combineInto's stock length when they fit its rem, for as
        /// many units as both columns have.
        /// </summary>
        public void MergeColumnInto(GroupedNestColumn col, GroupedNestColumn combineInto)
        {
            if (col.TotalFeetUsed() <= 0)
                return;
            if (col.TotalFeetUsed() <= combineInto.rem)
            {

                // The merged column keeps combineInto's stock length and carries both part lists.
                var nc = new NestColumn(combineInto.length, col.Parts.Concat(combineInto.Parts));



                if (nc.rem < 0)
                    return;


                int hashcode = nc.GetHashCode();
                if (!Columns.ContainsKey(hashcode))
                {
                    Columns.Add(hashcode, nc);
                }
                int quan = 0;

                // quan is the smaller of the two quantities. Example: col quan 3, combineInto quan
                // 2: two units merge and one unit of col stays.
                if (col.quan <= combineInto.quan)
                {
                    quan = col.quan;
                }
                else if (col.quan > combineInto.quan)
                {
                    quan = combineInto.quan;
                }

                UsedColumns.Deduct(col.Clone(), quan);
                UsedColumns.Deduct(combineInto.Clone(), quan);
                UsedColumns.Increase(nc, quan);

                // Only col's stock is freed; parts stay used because they move between columns, so
                // the part dictionaries are not touched.
                var freed = new NestPart { quan = quan, length = col.length };
                UsedStock.Deduct(freed);
                UnUsedStock.Increase(freed);
            }
        }

        public IEnumerable<GroupedNestColumn> UsedColumnsOrderByLargestRem()
        {
            // Largest rem first; equal rems are ordered by shorter stock length.
            return UsedColumns.Values.OrderByDescending(g => g.rem).ThenBy(g => g.length);
        }

        public bool FitPart(double p)
        {
            // Tightest fit: the used column with the smallest rem that still holds p.
            var col = UsedColumns.Values.Where(c => c.rem >= p).OrderBy(c => c.rem).FirstOrDefault();

            if (col != null)
            {
                var np = new NestPart { quan = 1, length = p };
                // One part of length p is marked used before the column is split.
                UsePart(np);

                AddPartAndSplitColumn(col, p);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Averages rem over columns whose GetMaximumQuantity against the unused parts is above 0;
        /// stock is not checked here. Returns 0 when no column qualifies.
        /// </summary>
        public double AvailableUnNestedColumnsRemAverage()
        {
            if (Columns.Count == 0)
                return 0;

            var q = Columns.Values.Where(c => c.GetMaximumQuantity(UnUsedParts) > 0);
            return q.Count() == 0 ? 0 : q.Average(c => c.rem);
        }

        public bool IsSealed => isSealed;
        public bool HasUnNestedParts => UnUsedParts.Count > 0;
        public bool HasUnNestedStock => UnUsedStock.Count > 0;

        /// <summary>
        /// Runs only once; later calls do nothing. Sealing resets all used state, so placements
        /// made before it are dropped.
        /// </summary>
        public void SealNest()
        {

            if (!isSealed)
            {
                isSealed = true;
                ReGroup();
                // ToDictionary throws if two grouped entries share a length.
                UnUsedParts = Parts.ToDictionary(p => p.length);
                UnUsedStock = Stock.ToDictionary(p => p.length);

                UsedParts = new Dictionary<double, NestPart>();
                UsedStock = new Dictionary<double, NestPart>();
                UsedColumns = new Dictionary<int, GroupedNestColumn>();
            }

        }

        private void ReGroup()
        {
            Parts = Parts.GroupParts().ToList();
            Stock = Stock.GroupParts().ToList();
            // Columns becomes a new dictionary, so a deferred query built before sealing keeps
            // reading the old one.
            Columns = new Dictionary<int, NestColumn>(Columns);
        }

        public void AddColumn(NestColumn col)
        {
            // Dictionary.Add throws if a column with the same hash code is already present;
            // AddColumns skips duplicates instead.
            if (!isSealed)
                Columns.Add(col.GetHashCode(), col);
        }


        public void AddColumns(IEnumerable<NestColumn> col)
        {
            if (!isSealed)
                foreach (NestColumn c in col)
                {
                    int hashcode = c.GetHashCode();

                    if (!Columns.ContainsKey(hashcode))
                    {
                        Columns.Add(hashcode, c);
                    }
                }


        }


        public void RemoveColumn(NestColumn col)
        {
            if (!isSealed)
            {
                int hashcode = col.GetHashCode();
                if (Columns.ContainsKey(hashcode))
                {
                    Columns.Remove(hashcode);
                }
            }
        }


        public void AddPart(NestPart part)
        {
            if (!isSealed)
                Parts.Add(part);
        }

        public void AddParts(IEnumerable<NestPart> parts)
        {
            if (!isSealed)
                Parts.AddRange(parts);
        }



        public void AddStock(NestPart stock)
        {
            if (!isSealed)
                Stock.Add(stock);
        }
        public void AddStock(IEnumerable<NestPart> stock)
        {
            if (!isSealed)
                Stock.AddRange(stock);
        }







        /// <summary>
        /// Generates a fresh column rather than picking one from Columns.
        /// </summary>
        public NestColumn LargestUnUsedColumn()
        {
            double maxPart = LargestUnusedPart();

            return GenerateLargestColumnForPart(maxPart);
        }

        private NestColumn GenerateLargestColumnForPart(double maxPart)
        {
            List<NestColumn> cols = new List<NestColumn>();
            var parts = UnUsedParts.Values.OrderByDescending(p => p.length).ToList();


            // One candidate per stock length that still has quantity, each built from the unused
            // parts sorted longest first.
            foreach (var s in UnUsedStock.Where(s => s.Value.quan > 0))
            {
                ColumnGenerator col = new ColumnGenerator(s.Key, parts);

                cols.Add(col.GenerateBest());

            }




            // Max uses the columns' own comparison; on an empty list it returns null, which
            // UseLargestAvailableColumn checks for.
            return cols.Max();
        }

        private bool ColumnAvailable(NestColumn col)
        {
            var count = col.GetMaximumToUse(UnUsedParts, UnUsedStock);

            return count > 0;
        }

        /// <summary>
        /// Despite the name, filters all of Columns by ItemsByLength without checking the unused
        /// quantities.
        /// </summary>
        public IEnumerable<NestColumn> UnUsedColumnsWithPart(double length)
        {
            if (Columns.Count == 0)
                return new List<NestColumn>();

            return Columns.Values.Where(t => t.ItemsByLength.ContainsKey(length));
        }

        public double LargestUnusedPart()
        {

            if (UnUsedParts.Count > 0)
            {
                // Only lengths with a quantity above 0 count; 0 is returned when none remain.
                var n = UnUsedParts.Where(p => p.Value.quan > 0).Select(p => p.Key).ToList();
                if (n.Count > 0)
                {
                    return n.Max();
                }
            }

            return 0;
        }

        public double LargestUnusedPartLessThan(double length)
        {
            if (UnUsedParts.Count > 0)
            {
                // Strictly shorter than length; returns 0 when no such part has quantity left.
                var n = UnUsedParts.Where(p => p.Value.quan > 0).Where(p => p.Value.length < length).Select(p => p.Key).ToList();

                if (n.Count > 0)
                {
                    return n.Max();
                }
            }

            return 0;
        }

        public bool UseLargestAvailableColumn()
        {
            // A result of 0 means no unused part has quantity left, so nothing is placed.
            if (LargestUnusedPart() == 0)
                return false;

            NestColumn col = LargestUnUsedColumn();
            if (col == null || col.PartCount == 0)
                return false;

            return UseColumnMax(col);


        }

        public bool UseColumnMax(NestColumn c)
        {
            if (c == null)
                return false;

            return UseColumn(c, int.MaxValue);


        }

        public bool UseSmallestRem()
        {
            NestColumn col = SmallestRemAvailableColumn();
            if (col == null)
                return false;

            return UseColumn(col, int.MaxValue);
        }

        private NestColumn SmallestRemAvailableColumn()
        {




            // Materialized once so the minimum and the filter see the same set.
            var list = AvailableColumns.ToList();
            if (list.Count == 0)
                return null;
            double min = list.Min(c => c.rem);

            var columns = list.Where(t => t.rem == min).ToList();
            if (columns.Count > 0)
            {
                // Ties on the smallest rem are settled by the columns' own comparison.
                return columns.Min();
            }

            return null;
        }

        private IEnumerable<NestColumn> AvailableColumns => Columns.Values.Where(c => c.GetMaximumToUse(UnUsedParts, UnUsedStock) > 0);


        /// <summary>
        /// Tries every quantity from 1 up to the maximum usable, each on a separate Clone, and
        /// keeps whichever nest LiveNestComparer rates better. This nest is never changed; the
        /// caller must use the returned nest, which may be this one. Example: q 3 compares this
        /// against clones using 1, 2 and 3 units in turn.
        /// </summary>
        public LiveNest UseColumnSmart(NestColumn c)
        {
            int q = c.GetMaximumToUse(UnUsedParts, UnUsedStock);
            LiveNest result = this;
            for (int i = 1; i <= q; i++)
            {
                LiveNest nu = Clone();
                nu.UseColumn(c, i);
                result = LiveNestComparer.GetBetterNest(result, nu);

            }


            return result;


        }
        private bool UseColumn(NestColumn col, int quan = int.MaxValue)
        {

            int hashcode = col.GetHashCode();
            // Caps the request at what the unused parts and stock allow. Example: int.MaxValue
            // with a maximum of 4 uses 4; a maximum of 0 returns false.
            int q = Math.Min(quan, col.GetMaximumToUse(UnUsedParts, UnUsedStock));
            if (q <= 0)
                return false;
            UseParts(col, q);
            UseStock(col, q);
            
            UsedColumns.Increase(col, q);



            return true;




        }

        /// <summary>
        /// The used and unused stock move by the same quantity at col.length.
        /// </summary>
        private void UseStock(NestColumn col, int quan)
        {
            var stock = new NestPart { quan = quan, length = col.length };
            UsedStock.Increase(stock);
            UnUsedStock.Deduct(stock);

        }

        private void UseParts(NestColumn col, int quan)
        {
            foreach (var part in col.Parts)
            {
                // Each part of the column is consumed quan times, once per placed unit.
                UsePart(part, quan);

            }
        }

        private void UsePart(NestPart part, int quan = 1)
        {

            UsedParts.Increase(part, quan);
            UnUsedParts.Deduct(part, quan);

        }

        /// <summary>
        /// Sum of remaining quantities, counting entries that have reached 0 as nothing.
        /// </summary>
        public int UnUsedPartCount => UnUsedParts.Sum(p => p.Value.quan);



        private void AddPartAndSplitColumn(GroupedNestColumn col, double partToAdd)
        {
            // Needs at least one unit and enough rem; otherwise nothing changes.
            if (col.rem >= partToAdd && col.quan >= 1)
            {


                // The copy is taken from the grouped column before its quantity is reduced.
                var nc = col.Clone() as NestColumn;
                nc.AddPart(partToAdd);

                // The hash is taken after the part is added, so the split column gets its own
                // entry in Columns and UsedColumns.
                int hashcode = nc.GetHashCode();

                if (!Columns.ContainsKey(hashcode))
                {
                    Columns.Add(hashcode, nc);
                }

                UsedColumns.Increase(nc, 1);
                UsedColumns.Deduct(col, 1);
            }
        }

        /// <summary>
        /// Lists and the Columns dictionary are new, but the NestPart and NestColumn objects inside
        /// them are shared with this nest.
        /// </summary>
        public LiveNest Clone()
        {
            var ret = new LiveNest();
            ret.Parts = Parts.ToList();
            ret.Stock = Stock.ToList();
            ret.Columns = new Dictionary<int, NestColumn>(Columns);

            // An unsealed nest's used and unused dictionaries are left as the empty ones from the
            // constructor, as sealing will rebuild them anyway.
            if (isSealed)
            {
                // Part and stock entries are cloned here, so using columns on the copy does not
                // change this nest's counts.
                ret.UsedParts = UsedParts.Values.Select(p => p.Clone()).ToDictionary(p => p.length);

                ret.UnUsedParts = UnUsedParts.Values.Select(p => p.Clone()).ToDictionary(p => p.length);
                ret.UsedColumns = new Dictionary<int, GroupedNestColumn>();
                ret.UsedColumns.Add(UsedColumns.Values);

                ret.UsedStock = UsedStock.Values.Select(p => p.Clone()).ToDictionary(p => p.length);
                ret.UnUsedStock = UnUsedStock.Values.Select(p => p.Clone()).ToDictionary(p => p.length);
                ret.isSealed = true;
            }
            return ret;
        }

        /// <summary>
        /// Only entries with quantity above 0 are reported; Results holds the used column objects
        /// themselves.
        /// </summary>
        public LiveResult ToResult() => new LiveResult { UnUsedParts = UnUsedParts.Where(p => p.Value.quan > 0).Select(p => p.Value).ToList(), UnUsedStock = UnUsedStock.Where(p => p.Value.quan > 0).Select(p => p.Value).ToList(), Results = UsedColumns.Values.ToList() };
    }
}
