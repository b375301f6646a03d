using Cards.Documents;
using Cards.Nesting;
using Cards.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Data;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Nesting
{
    /// <summary>
    /// Nests a stored nest's own parts: per material size and key, against the stock already keyed
    /// in the nest, or else against the purchasable lengths, and posts the results and stock back
    /// to the nest.
    /// </summary>
    public static class NestEngineEX
    {
        public static async Task DoNesting(Nest nest, IMTypeMSizeCache cache, double kerf = 0, bool overwriteResults = true)
        {
            var parts = nest.Parts.ToList();
            await FillMSizeId(parts, cache);

            var finalResults = new List<NestingResult>();
            var stock = new List<NestingItem>();
            foreach (var group in parts.GroupBy(t => (t.msizeId, t.key)).ToList())
            {
                // Groups without a key have nothing to be cut from.
                if (group.Key.key == null)
                    continue;
                var items = SplitPhases(UnLockedAndUnCut(group)).ToList();
                if (items.Count == 0)
                    continue;
                var keyed = nest.KeyedStock(group.Key.key).ToList();
                var purchasable = (await cache.GetPurchaseable(group.Key.msizeId, group.First().grade ?? string.Empty))
                    .Select(m => new NestingItem(m) { Purchase = true }).ToList();
                var used = keyed.Any() ? keyed : purchasable;
                if (!used.Any())
                    continue;
                finalResults.Add(OptimizingEngine.SimpleNest(items, used, kerf, true, true));
                stock.AddRange(used);
            }

            await nest.PostResults(finalResults, overwriteResults, cache);
            nest.PostStock(stock);
        }

        /// <summary>One size lookup per type and size, for the parts that have no size id yet.</summary>
        private static async Task FillMSizeId(IEnumerable<NestingItem> parts, IMTypeMSizeCache cache)
        {
            foreach (var items in parts.Where(t => t.msizeId == null).GroupBy(t => (t.type, t.size)).ToList())
            {
                var msize = await cache.FindMSize(items.Key.type, items.Key.size);
                if (msize != null)
                    items.Apply(p => p.msizeId = msize.Id);
            }
        }

        private static IEnumerable<INestingItem> UnLockedAndUnCut(IEnumerable<NestingItem> items)
        {
            foreach (var item in items)
                if (item.quan - item.cutQuan > 0 && !item.locked)
                    yield return new NestingItem(item);
        }

        /// <summary>
        /// A part whose phase quantities add up to no more than its quantity is split into one
        /// piece per phase plus the rest without a phase.
        /// </summary>
        private static IEnumerable<INestingItem> SplitPhases(IEnumerable<INestingItem> items)
        {
            var con = new StringToPhaseListConverter();
            foreach (var item in items)
            {
                var phases = con.Convert(item.phase, null, null, null) as IEnumerable<(int, string)>;
                var sum = 0;
                if (phases != null && (sum = phases.Sum(t => t.Item1)) <= item.quan)
                {
                    var left = item.quan - sum;
                    if (left > 0)
                        yield return new NestingItem(item, left) { phase = "" };
                    foreach (var phase in phases)
                        yield return new NestingItem(item, phase.Item1) { phase = phase.Item2 };
                }
                else
                    yield return item;
            }
        }
    }
}
