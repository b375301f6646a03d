/*
 * Solves a one-dimensional cutting problem: parts and stock become length and quantity pairs for
 * GeneratedEngine.BestNest, and each returned column is mapped back onto concrete stock and part
 * items drawn from two NestingLengthList pools. Items drawn from a pool are removed from it, so
 * whatever remains in the part pool afterwards is reported as unnested.
 */
#nullable enable

using Cards.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Nesting;

namespace Cards.Nesting
{
    public class OptimizingEngine
    {
        public static NestingResult SimpleNest(IEnumerable<INestingItem>? Parts, IEnumerable<INestingItem>? Stock,
            double sawThickness = 0.0, bool Purchase = false, bool NestEmptyPhaseLast = true)
        {
            List<IUsedStock> UsedStock = new List<IUsedStock>();
            // Both pools use the same NestEmptyPhaseLast setting, and a null input leaves its pool
            // empty.
            NestingLengthList StockList = new NestingLengthList(NestEmptyPhaseLast);
            NestingLengthList PartList = new NestingLengthList(NestEmptyPhaseLast);
            if (Stock != null)
            {
                StockList.store(Stock);
            }
            if (Parts != null)
            {
                PartList.store(Parts);
            }


            NestingResult NestRes = new();
            // Quantities come from uncutQuan, so only the still-uncut count of each item is
            // offered to the solver.
            var nestparts = (Parts ?? Enumerable.Empty<INestingItem>())
                .Select(t => new NestPart { quan = t.uncutQuan, length = t.length })
                .ToList();
            var neststock = (Stock ?? Enumerable.Empty<INestingItem>())
                .Select(t => new NestPart { quan = t.uncutQuan, length = t.length })
                .ToList();
            var solutions = GeneratedEngine.BestNest( nestparts, neststock, false);
            foreach (var column in solutions.Results)
            {
                // Lengths are rounded to whole numbers before lookup, so a column of 2499.6 is
                // looked up as 2500; Convert.ToInt32 rounds halves to even.
                int length = Convert.ToInt32(column.length);
                int quan = column.quan;
                if (StockList.tryfindandremove(length, quan, out IEnumerable<INestingItem> foundstocks))
                {
                    foreach (var csitem in foundstocks)
                    {
                        // Each found stock item is split into single units, and every unit repeats
                        // the column's part lookups, taking its own parts from the pool.
                        for (int i = 0; i < csitem.quan; i++)
                        {

                            NestedStock stockitem = new NestedStock(csitem,1);
                            if (Purchase)
                                stockitem.Purchase = true;
                            foreach (var part in column.Parts)
                            {

                                length = Convert.ToInt32(part.length);
                                quan = part.quan;
                                if (PartList.tryfindandremove(length, quan, out IEnumerable<INestingItem> foundParts))
                                {

                                    foreach (var founditem in foundParts)
                                    {
                                        if(stockitem!= null && founditem != null) {
                                        stockitem.Parts.Add(new NestingItem(founditem));
                                        }
                                    }
                                }
                            }
                            // Units are kept only when their partCount is above zero.
                            if (stockitem != null && stockitem.partCount > 0)
                            UsedStock.Add(stockitem);


                        }
                    }
                }
                
            }
            NestRes.StockUsed = UsedStock.ToList();
            // Parts that no successful lookup removed from the pool become the unnested parts.
            var unusedparts = PartList.GetUnUsedItems().ToList();
            NestRes.UnNestedParts.AddRange(unusedparts);
            return NestRes;
        }

    }

}
