/*
 * Drives cutting-stock nesting: required parts and available stock lengths are gathered into two
 * NestColumn containers, regrouped, and then laid out by one of several strategies. One path
 * builds a set of candidate columns and searches how many copies of each to place, working on a
 * NestResult. The others load a LiveNest and repeatedly commit columns chosen largest-first, by
 * smallest remnant, or by a greedy best-of comparison. AddParts and AddStock must be called before
 * any strategy, since setup dereferences both containers. The LiveNest strategies finish by
 * fitting leftover parts into remnants and merging columns whose remnant can take another column's
 * usage.
 */
using System.Collections.Generic;
using System.Linq;


namespace Calteto.Nesting
{
    public class NestEngine
    {

        /// <summary>
        /// Candidate columns; duplicates are filtered by NestColumn equality, which
        /// ProcessBetterColumns also checks with Equals.
        /// </summary>
        HashSet<NestColumn> Columns;
        List<NestColumn> CurrentColumns;
        NestColumn Parts;
        Dictionary<double, NestPart> PartsByLength;
        NestColumn Stock;
        List<NestColumn> Results;
        NestColumn UnUsedStock;
        NestColumn UnNestedParts;


        


        public bool ColumnExists(NestColumn col)
        {
            return Columns.Contains(col);
        }

        /// <summary>
        /// Static entry point: a fresh engine per call, loaded with parts then stock, nested
        /// largest-first and converted to a LiveResult.
        /// </summary>
        public static LiveResult Nest(IEnumerable<NestPart> parts, IEnumerable<NestPart> stock,
            IEnumerable<NestPart> purchaseable = null)
        {
            NestEngine engine = new NestEngine();
            engine.AddParts(parts);
            engine.AddStock(stock);
            return engine.NestLargestFirst().ToResult();
        }
        public NestResult SetupNest()
        {
            Results = new List<NestColumn>();
            // Regrouping happens before cloning, so UnNestedParts and UnUsedStock start from the
            // regrouped lists.
            Stock.ReGroupParts();
            Parts.ReGroupParts();
            UnNestedParts = Parts.Clone();
            UnUsedStock = Stock.Clone();
            PartsByLength = Parts.ItemsByLength;
            Columns = new HashSet<NestColumn>();
            // Results is not filled between its creation and the return, so the returned
            // NestResult starts with nothing placed; placement happens in OptimizeQuantity.
            GenerateColumns();
            return new NestResult()
            {
                Results = new HashSet<GroupedNestColumn>(Results.GroupedColumns()),
                UnNestedParts = UnNestedParts.Clone(),
                UnUsedStock = UnUsedStock.Clone()
            };
        }

        public NestResult Nest()
        {
            NestResult Result = SetupNest();
            // Columns with the smallest remnant are tried first in the recursive count search.
            return OptimizeQuantity(Result, ColumnsSortedByRem());
        }

        public LiveNest NestLargestFirst()
        {
            var res = SetupLiveNest();
            res.SealNest();
            return OptimizeLargest(res);
        }

        public LiveNest NestLargestFirstSimple()
        {
            var res = SetupLiveNest();
            res.SealNest();
            var availableColumns = res.GetAvailableColumns();
            // Adds better variants of the LiveNest's available columns to this engine's Columns
            // and CurrentColumns; the largest-first pass below works on res.
            ProcessBetterColumns(availableColumns);
            OptimizeLargest(res, false);
            return res;
        }

        private LiveResult GetDynamicResult(LiveResult[][] results, IEnumerable<double> parts, IEnumerable<double> stock, int stockCount, int partCount)
        {
            var sp = stock.ToList();
            var pp = parts.ToList();
            var result = new LiveResult();
            if (stockCount == 1)
            {

            }

            return result;
        }

        public LiveResult SmartNest()
        {
            var w = SetupLiveNest();
            w.SealNest();
            LiveNest initialResult = OptimizeSmart(w);
            OptimizeLiveNest(initialResult, true);
            return initialResult.ToResult();
        }
        

        /// <summary>
        /// Greedy step search: every available column is tried on its own clone of res, and the
        /// comparer keeps the better of the running best and each trial. If no trial beats res, the
        /// comparer hands back res itself and recursion stops; otherwise the search restarts from
        /// the winning nest, so the depth equals the number of improving steps.
        /// </summary>
        private LiveNest OptimizeSmart(LiveNest res)
        {

            List<NestColumn> columns = res.GetAvailableColumns().ToList();

            LiveNest currentResult = res; ;
            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                // Each trial clones res, not currentResult, so the trials compare single-step
                // extensions of the same starting nest.
                LiveNest temp = res.Clone();
                var r = temp.UseColumnSmart(column);
                currentResult = LiveNestComparer.GetBetterNest(currentResult, r);
            }

            if (ReferenceEquals(currentResult, res))
            {
                return res;
            }

            return OptimizeSmart(currentResult);
        }

        public LiveResult NestSmallestRemFirst()
        {
            var res = SetupLiveNest();
            res.SealNest();
            return OptimizeSmallestRem(res);
        }

        private LiveNest SetupLiveNest()
        {
            // Unlike SetupNest, this creates neither Columns nor Results; it loads the regrouped
            // parts and stock into a new LiveNest.
            var res = new LiveNest();
            Parts.ReGroupParts();
            Stock.ReGroupParts();
            res.AddParts(Parts.Parts);
            res.AddStock(Stock.Parts);
            UnNestedParts = Parts.Clone();
            UnUsedStock = Stock.Clone();
            PartsByLength = Parts.ItemsByLength;
            return res;
        }

        private LiveNest OptimizeLargest(LiveNest res, bool optimizeQuan = true)
        {
            // UseLargestAvailableColumn returns false once nothing more can be placed, which ends
            // the loop.
            while (res.UseLargestAvailableColumn())
            {
            }

            OptimizeLiveNest(res, optimizeQuan);
            return res;
        }

        private LiveResult OptimizeSmallestRem(LiveNest res)
        {
            while (res.UseSmallestRem())
            {
            }
            OptimizeLiveNest(res, true);
            return res.ToResult();
        }

        //Optimize the resulting nest. Fill in any remnants created from the nest.
        private void OptimizeLiveNest(LiveNest n, bool optimizeQuan = true)
        {
            // Remnant filling is only attempted when both parts and stock are left; merging runs
            // regardless.
            if (n.HasUnNestedParts && n.HasUnNestedStock)
            {
                NestRems(n);
            }
            
            CombineLargeRems(n);
        }

        private void CombineLargeRems(LiveNest n)
        {
            // Columns are visited from the largest remnant down; a null entry ends the walk.
            var remList = n.UsedColumnsOrderByLargestRem().ToList();
            for (int i = 0; i < remList.Count; i++)
            {
                var rem = remList[i];
                if (rem == null) break;
                // Looks for another used column whose remnant exceeds this column's used length,
                // smallest such remnant first, and never the column itself.
                var part = n.SmallestUsedColumnOrderByRemGreaterThan(rem.TotalFeetUsed()).FirstOrDefault(c => c != rem);
                if (part != null)
                {
                    n.MergeColumnInto(rem, part);
                }

            }


        }

        private void NestRems(LiveNest n)
        {
            // Zero acts as the no-part-left value for both queries.
            double lu = n.LargestUnusedPart();
            while (lu != 0)
            {
                if (n.FitPart(lu))
                {
                    // After a fit the largest length is asked for again, since the fit may have
                    // used up parts and changed what remains.
                    lu = n.LargestUnusedPart();
                }
                else
                {
                    // A length that does not fit is skipped by moving to the next shorter unused
                    // length.
                    lu = n.LargestUnusedPartLessThan(lu);
                }
            }
            
        }

        public IEnumerable<NestColumn> ColumnsContainingLength(double length)
        {
            return from n in Columns where n.length == length select n;
        }

        /// <summary>
        /// Depth-first search over how many copies of each column to place, in list order. The
        /// first column is placed as many times as stock and parts allow and the rest of the list
        /// is searched; then each smaller count down to 1 is tried on a fresh clone. Example: if 3
        /// copies fit, branches with 3, 2 and 1 copies follow. Skipping the column is searched only
        /// when not even one copy fits. The best result by IsBetterThan is kept.
        /// </summary>
        private NestResult OptimizeQuantity(NestResult result, IList<NestColumn> columns)
        {
            // Stops when every part is nested or no columns remain.
            if (result.UnNestedParts.ItemCount == 0 || columns.Count == 0)
            {
                return result;
            }

            NestResult best = result;

            List<NestColumn> remainingColumns = columns.ToList();
            NestResult nextResult = result.Clone();
            NestColumn nextColumn = columns[0];
            int amountAdded = nextResult.AddColumn(nextColumn);
            remainingColumns.RemoveAt(0);

            if (amountAdded > 0)
            {
                NestResult temp = OptimizeQuantity(nextResult, remainingColumns);
                if (temp.IsBetterThan(best))
                {
                    best = temp;
                }

                for (int i = amountAdded - 1; i > 0; i--)
                {
                    // Starts again from result, not nextResult, so each count branch is
                    // independent.
                    NestResult temp2 = result.Clone();
                    temp2.AddColumn(nextColumn, i);
                    temp = OptimizeQuantity(temp2, remainingColumns);
                    if (temp.IsBetterThan(best))
                    {
                        best = temp;
                    }
                }
            }
            else
            {
                best = OptimizeQuantity(result, remainingColumns);
            }



            return best;
        }

        public IList<NestColumn> ColumnsSortedByRem()
        {
            return Columns.OrderBy(c => c.rem).ToList();
        }

        public IList<NestColumn> ColumnsSortedByRemDescending()
        {
            return Columns.OrderByDescending(c => c.rem).ToList();
        }


        /// <summary>
        /// Asks each column for a better variant using each still-unnested part; variants not
        /// already in Columns are added and then processed themselves, so the recursion ends on a
        /// round that finds nothing new.
        /// </summary>
        internal void ProcessBetterColumns(IEnumerable<NestColumn> columns)
        {
            int originalCount = columns.Count();
            
            // Snapshot taken before AddColumn changes Columns, which is the argument when called
            // from GenerateColumns; adding to a HashSet while iterating it would throw.
            var list = columns.ToList();
            List<NestColumn> collected = new List<NestColumn>();
            foreach (var column in list)
            {
                foreach (var part in UnNestedParts.Parts)
                {
                    NestColumn better = column.BetterColumn(part);
                    if (better != null)
                    {
                        bool alreadyExists = Columns.Any(c => c.Equals(better));
                        if (!alreadyExists)
                        {
                            collected.Add(better);
                            AddColumn(better);
                        }

                    }
                }
            }

            if (collected.Count > 0)
            {
                ProcessBetterColumns(collected);
            }
            

        }

        public void GenerateColumns()
        {
            GenerateDefaultColumns();
            ProcessBetterColumns(Columns);
        }

        private void GenerateDefaultColumns()
        {
            if (Columns == null)
            {
                Columns = new HashSet<NestColumn>();
            }

            CurrentColumns = new List<NestColumn>();
            foreach (var part in Parts.Parts)
            {
                foreach (var stock in Stock.Parts)
                { 
                    // One candidate per possible count: a part that fits three times on this stock
                    // gives columns with 1, 2 and 3 pieces.
                    foreach (NestColumn column in part.DefaultColumns(stock.length))
                    {
                        AddColumn(column);
                    }
                }

            }

        }


        double TotalStockUsed => Results.Sum(s => s.length);

        private void AddColumn(NestColumn col)
        {
            CurrentColumns.Add(col);
            Columns.Add(col);
        }

        public void AddStock(IEnumerable<NestPart> stock)
        {
            if (Stock == null)
            {
                // The first call creates a zero-length NestColumn used only as a container; later
                // calls append to it.
                Stock = new NestColumn(0, stock.ToList());
            }
            else
            {
                Stock.AddItems(stock.ToList());
            }
        }

        public void AddParts(IEnumerable<NestPart> parts)
        {
            if (Parts == null)
            {
                Parts = new NestColumn(0, parts);
            }
            else
            {
                Parts.AddItems(parts.ToList());
            }
        }
    }
}
