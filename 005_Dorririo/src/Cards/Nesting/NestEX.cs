/*
 * Writes nesting output back onto a Nest and edits its stock list. The PostResults overloads turn
 * each used stock entry into a NestedStock and await its weight update against the cache, one
 * entry at a time. They then pass that list to CreateResults and replace UnNestedParts with a
 * fresh collection of NestingItem copies. PostStock replaces the whole stock list, while
 * PostPurchase swaps out only the purchase entries through ClearPurchase; both raise the
 * grouped-stock notification once, after all edits.
 */
using Cards.Nesting;
using Cards.Documents;
using Cards.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using System.Runtime.Intrinsics.X86;

namespace Cards.Nesting
{
    public static class NestEX
    {
        public static async Task PostResults(this Nest n, NestingResult results, IMTypeMSizeCache cache)
        {
            var res = new List<NestedStock>();
            foreach (var o in results.StockUsed)
            {
                var stock = material.CreateStock<NestedStock>(o);
                await stock.UpdateWeightSf(cache);                
                res.Add(stock);
            }

            n.CreateResults(res);
            ObservableDocumentCollection<NestingItem> p = n.NewUnNestedPartsCollection;

            foreach (var u in results.UnNestedParts)
            {
                var rsltPart = NestingItem.Create(u);
                p.Add(rsltPart);
            }
            n.UnNestedParts = p;
        }

        public static async Task PostResults(this Nest n, IEnumerable<NestingResult> results,  bool overwriteAll, IMTypeMSizeCache cache)
        {
            // When overwriteAll is false nothing is posted, so neither the results nor the
            // unnested parts change.
            if (overwriteAll)
            {
                var un = n.NewUnNestedPartsCollection;
                var res = new List<NestedStock>();

                // Stock and unnested parts from every result are merged into one list each, so
                // several nesting runs become a single set of results.
                foreach (var r in results)
                {


                    foreach (var o in r.StockUsed)
                    {
                        var stock = new NestedStock(o);
                        await stock.UpdateWeightSf(cache);
                        res.Add(stock);
                    }

                    foreach (var u in r.UnNestedParts)
                    {
                        var rsltPart = new NestingItem(u);
                        un.Add(rsltPart);
                    }
                }
                if (overwriteAll) n.CreateResults(res);
                else
                {
                    foreach(var r in res)
                    {
                        n.Results.Add(r);
                    }
                }
                

                n.UnNestedParts = un;
            }
        }

        public static void PostStock(this Nest n, IEnumerable<NestingItem> stock)
        {
            n.Stock.Clear();
            foreach(var v in stock)
            {
                n.Stock.Add(v);
            }
            n.RaiseGroupedStockChanged();
        }
        public static void ClearPurchase(this Nest n)
        {
            // The stock is copied to a list first so that removing entries does not disturb the
            // enumeration. No change notification is raised here; PostPurchase raises it after
            // adding the new entries.
            var items = n.Stock.ToList();
            foreach (var i in items)
            {
                if (i.Purchase)
                {
                    n.Stock.Remove(i);
                }
            }

        }
        public static void PostPurchase(this Nest n, IEnumerable<NestingItem> purchase)
        {
            ClearPurchase(n);

            // Only entries flagged Purchase are added; other items in the input are dropped.
            foreach (var p in purchase)
            {
                if (p.Purchase)
                    n.Stock.Add(p);
            }
            n.RaiseGroupedStockChanged();
        }
    }
}
