/*
 * Nest for a job that collects parts and stock to be nested and then records the results. Parts
 * are converted with NestingItem.Create and null conversions are dropped, stock is deduplicated
 * before reaching the base class, and result groups are flattened into one item list for
 * CreateResults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Calteto.Repository;

namespace Cards.Documents
{
    public class jobNest : Nest

    {
        string _jobId;
        public string jobId { get => _jobId; set { Set(ref _jobId, value); } }
        string _name;

        public string Name { get => _name; set { Set(ref _name, value); } }
        public void AddParts(IEnumerable<partdef> parts)
        {
            // ToList runs every conversion before any part is added; items that come back null are
            // skipped by SafeAddPart.
            foreach (var p in parts.Select(p => NestingItem.Create(p)).ToList())
            {
                SafeAddPart(p);
            }
        }
        public void SafeAddPart(NestingItem part)
        {
            if (part == null)
                return;
            AddUpdatePart(part);
        }
        public void AddStock(IEnumerable<NestingItem> stock)
        {
            foreach (var s in stock)
            {
                SafeAddStock(s);
            }
        }
        public void SafeAddStock(NestingItem item)
        {
            // Skips an item when existing stock matches its material type, length and Purchase, or
            // shares its partId; for example, a second entry of length 240 with the same mtypeId
            // and Purchase is ignored.
            if (Stock.Where(s => s.mtypeId == item.mtypeId && s.length == item.length && s.Purchase == item.Purchase).Any())
                return;
            if (Stock.Where(s => s.partId == item.partId).Any())
                return;
            // Calls the base single-item overload explicitly, because this class's own AddStock
            // takes a sequence.
            base.AddStock(item);
        }
        public void SetResults(IEnumerable<NestingResultGroup> res)
        {
            // Group boundaries are dropped; only the items of all groups, in order, reach
            // CreateResults.
            var items = res.SelectMany(g => g.Items);
            // then create the detaild children
            CreateResults(items);
        }
    }
}
