/*
 * Runs one cut-nesting pass: parts and stock are gathered into double-keyed dictionaries, loaded
 * into a GeneratedNest, sealed, and then columns are filled until none remain. After that, cleanup
 * passes fit leftover parts, merge columns and trim stock. The static entry points build a fresh
 * engine for each call, so runs share no state. The Best variants repeat the run for percentages
 * 0, 0.05, 0.10 and so on up to 1.0 and keep the winner. AddParts and AddStock must be called
 * before DoNest or DoNestByQuan, because Setup reads the dictionaries at that point.
 */
using System.Collections.Generic;
using System.Linq;



namespace Calteto.Nesting
{
    public class GeneratedEngine
    {
        IDictionary<double, NestPart> Parts;
         IDictionary<double, NestPart> Stock;
        IDictionary<double, NestPart> UnNestedParts;
        IDictionary<double, NestPart> UnUsedStock;
        /// <summary>
        /// Defaults kept by the parameterless constructor; _percentage is handed to the nest as
        /// PercentageOfItemToTake.
        /// </summary>
        private double _percentage = 1.0;
        private int _step = 1;

        public GeneratedEngine()
        {
            this.Parts = new Dictionary<double, NestPart>();
            this.Stock = new Dictionary<double, NestPart>();
            this.UnNestedParts = new Dictionary<double, NestPart>();
            this.UnUsedStock = new Dictionary<double, NestPart>();
        }

        public GeneratedEngine(double percentage, int step) : this()
        {
            this._percentage = percentage;
            this._step = step;
        }



        public static GeneratedNest Nest(IEnumerable<NestPart> parts, IEnumerable<NestPart> stock, IEnumerable<NestPart>? purchaseable = null, double percentage = 1.0, int step = 2)
        {
            GeneratedEngine engine = new GeneratedEngine(percentage, step);
            engine.AddParts(parts);
            engine.AddStock(stock);

            return engine.DoNest();
        }

        public static LiveResult NestByQuan(IEnumerable<NestPart> parts, IEnumerable<NestPart> stock, IEnumerable<NestPart>? purchaseable = null, double percentage = 1.0, int step = 2)
        {
            GeneratedEngine engine = new GeneratedEngine(percentage, step);
            engine.AddParts(parts);
            engine.AddStock(stock);


            return engine.DoNestByQuan().ToResult();
        }


        public static LiveResult BestNest(IEnumerable<NestPart> parts, IEnumerable<NestPart> stock, bool squeeze = false)
        {
            GeneratedNest resultNest = null;
            LiveResult best = null;

            for (double i = 0.0; i <= 1.0; i += .05)
            {
                GeneratedNest nest = GeneratedEngine.Nest(parts, stock, null, i, 2);
                LiveResult result = nest.ToResult();

                // Replaces the current best only if the new result nests at least as many parts
                // and uses strictly less stock length. For example, with a best of 10 parts on
                // 120, a result of 10 parts on 100 wins, but 11 parts on 130 does not.
                if (best == null || (best.NestedPartCount() <= result.NestedPartCount() && best.UsedStockTotalLength() > result.UsedStockTotalLength()))
                {
                    best = result;
                    resultNest = nest;
                }
            }

            if (resultNest == null)
            {
                return best ?? new LiveResult();
            }
            // Only the winning nest gets the quantity pass and the optional squeeze, so the sweep
            // itself stays cheaper.
            resultNest.OptimizeQuantity();
            if (squeeze)
            {
                resultNest.OptimizeBySqueeze(1000);
            }
            return resultNest.ToResult();
        }

        public static LiveResult BestNestByQuan(IEnumerable<NestPart> parts, IEnumerable<NestPart> stock)
        {
            LiveResult best = null;

            for (double i = 0.0; i <= 1.0; i += .05)
            {
                LiveResult result = GeneratedEngine.NestByQuan(parts, stock, null, i, 2);

                // Uses the same rule as BestNest, applied to results from the quantity-driven
                // fill.
                if (best == null || (best.NestedPartCount() <= result.NestedPartCount() && best.UsedStockTotalLength() > result.UsedStockTotalLength()))
                {
                    best = result;
                }
            }
            return best;
        }

        public static LiveResult BestOverallNest(IEnumerable<NestPart> parts, IEnumerable<NestPart> stock)
        {
            LiveResult quick = GeneratedEngine.BestNestByQuan(parts, stock);
            LiveResult long_ = GeneratedEngine.BestNest(parts, stock);

            if (quick == null && long_ == null)
            {
                return new LiveResult();
            }
            else if (quick == null)
            {
                return long_;
            }
            else if (long_ == null)
            {
                return quick;
            }
            else
            {
                // Quick wins only when it nests at least as many parts and uses less stock; in
                // every other case, ties included, long_ is returned.
                if (long_.NestedPartCount() <= quick.NestedPartCount() && long_.UsedStockTotalLength() > quick.UsedStockTotalLength())
                {
                    return quick;
                }
                else
                {
                    return long_;
                }
            }
        }

        public GeneratedNest DoNest()
        {
            GeneratedNest nest = Setup();
            nest.SealNest();
            

            return Optimize(nest);

        }
        public GeneratedNest DoNestByQuan()
        {
            GeneratedNest nest = Setup();
            nest.SealNest();


            return OptimizeByQuan(nest);

        }

        GeneratedNest Setup()
        {
            GeneratedNest nest = new GeneratedNest();
            nest.AddParts(Parts.Values);
            nest.AddStock(Stock.Values);

            // Copying means Parts and Stock stay untouched, so each Setup starts the leftover
            // tracking from the full inputs.
            UnNestedParts = new Dictionary<double, NestPart>(Parts);
            UnUsedStock = new Dictionary<double, NestPart>(Stock);
            return nest;
        }


        GeneratedNest Optimize(GeneratedNest nest, bool optimizeQuan = true)
        {
            nest.PercentageOfItemToTake = _percentage;
            // Each call claims one more column; the loop ends when UseNextColumn reports that
            // nothing more can be placed.
            while (nest.UseNextColumn()){ }

            OptimizeLiveNest(nest, optimizeQuan);
            return nest;

        }

        GeneratedNest OptimizeByQuan(GeneratedNest nest, bool optimizeQuan = true)
        {
            nest.PercentageOfItemToTake = _percentage;
            while (nest.UseNextColumnByQuan()) { }

            OptimizeLiveNest(nest, optimizeQuan);
            return nest;

        }


        void OptimizeLiveNest(GeneratedNest n, bool optimizeQuan = true)
        {
            // Fitting leftovers is only attempted when there are both unnested parts and unnested
            // stock.
            if (n.HasUnNestedParts && n.HasUnNestedStock)
            {
                NestRems(n);

            }
            CombineLargeRems(n);
            n.ReduceTotalStockUsed();

            if (optimizeQuan)
            {
                n.OptimizeColumnQuantity();
            }
            
        }

        /// <summary>
        /// Tries parts from largest to smallest. After a part fits, the search restarts at the
        /// largest remaining part; after a miss, it moves to the next smaller one. A zero from the
        /// nest ends the loop. With parts 8 and 5 where only 5 fits: 8 misses, 5 fits, 8 misses
        /// again, and the next smaller lookup returns 0.
        /// </summary>
        void NestRems(GeneratedNest n)
        {
           var lg =  n.LargestUnusedPart();
            while (lg != 0)
            {
                if (n.FitPart(lg))
                {
                    lg = n.LargestUnusedPart();
                }
                else
                {
                    lg = n.LargestUnusedPartLessThan(lg);
                }
            }
        }

        /// <summary>
        /// Columns are walked from the largest remainder down. Each one is merged into the smallest
        /// other used column whose remainder is larger than this column's used feet. A null entry
        /// stops the walk.
        /// </summary>
        void CombineLargeRems(GeneratedNest n)
        {
            List<GroupedNestColumn> columnsByRem = n.UsedColumnsOrderByLargestRem().ToList();

            for (int i = 0; i < columnsByRem.Count; i++)
            {
                var stock = columnsByRem[i];
                if (stock == null)
                {
                    break;
                }
                // The target must differ from the source; otherwise a column could be chosen to
                // merge into itself.
                var copySpot = n.SmallestUsedColumnOrderByRemGreaterThan(stock.TotalFeetUsed()).FirstOrDefault(c => c != stock);

                if (copySpot != null)
                {
                    n.MergeColumnInto(stock, copySpot);
                }
            }
        }

        /// <summary>
        /// Stock must be added before DoNest, because Setup loads the nest from this dictionary.
        /// </summary>
        public void AddStock(IEnumerable<NestPart> stock)
        {
            this.Stock.Increase(stock);
        }

        public void AddParts(IEnumerable<NestPart> parts)
        {
            this.Parts.Increase(parts);
        }

        
    }
}
