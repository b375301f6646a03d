/*
 * Hands out pieces of a requested length from a pool of nesting items. NestingLengthList groups
 * items by length and keeps a per-Id count of the quantity already handed out. It fills a request
 * from the items PhaseComparer ranks first and splits the request across items when one runs
 * short. NestingLengthStack instead keeps a last-in-first-out stack per length and hands out one
 * piece per call by raising the top item's cutQuan. Both remove exhausted items from their pools,
 * so later requests never see them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Documents;
using Calteto.Tools;

namespace Cards.Nesting
{
    public class NestingLengthList
    {
        /// <summary>
        /// Lists keyed by length. findandremove removes items from these lists in place, so an
        /// exhausted item stays gone across calls.
        /// </summary>
        private Dictionary<int, List<INestingItem>> items = new Dictionary<int, List<INestingItem>>();
        /// <summary>
        /// Quantity already handed out, keyed by item Id, so items that share an Id share one
        /// counter.
        /// </summary>
        Dictionary<string, int> usedQuan;
        bool nestNoPhaseLast;

        public NestingLengthList(bool NestNoPhaseLast = true)
        {
            nestNoPhaseLast = NestNoPhaseLast;
            usedQuan = new Dictionary<string, int>();
        }

        public void store(INestingItem item)
        {
            var l = item.length;
            if (!items.ContainsKey(l))
                items[l] = new List<INestingItem>();

            usedQuan.SafeAdd(item.Id, 0);
            items[l].Add(item);
        }

        public void store(IEnumerable<INestingItem> items)
        {
            foreach(var item in items)
            {
                store(item);
            }
        }

        public IEnumerable<INestingItem> findandremove(int length, int quan)
        {
            if (items.ContainsKey(length))
                return findandremove(items[length], quan);
            else
                return Enumerable.Empty<INestingItem>();
        }

        /// <summary>
        /// Fills quan from the given length list. Each pass takes the item ranked first by
        /// PhaseComparer; if its remaining uncut quantity covers the need, the need is taken from
        /// it, otherwise its whole remainder is taken and the loop continues. Example: uncutQuan 5,
        /// already used 3, request 4 gives totalUsed 7, which exceeds 5, so 2 are taken, the item
        /// is removed and 2 are sought from the next item. If the list empties first, a shorter
        /// result is returned, and a quan of zero or less yields an empty list.
        /// </summary>
        private IEnumerable<INestingItem> findandremove(List<INestingItem> items, int quan, List<INestingItem> results = null)
        {
            if(items.Count == 0)
            {
                return results ?? Enumerable.Empty<INestingItem>();
            }

            if (results == null)            
                results = new List<INestingItem>();
           
            var quanNeeded = quan;
            var phaseComparer = new Calteto.Tools.PhaseComparer(nestNoPhaseLast);
            

            while (quanNeeded > 0)
            {
                if (items.Count == 0)
                    return results.AsEnumerable();

                quan = quanNeeded;
                INestingItem itm = items.OrderBy(p=>p.phase, phaseComparer).First();
                var usedQ = usedQuan.SafeGet(itm.Id);
                var totalUsed = usedQ + quan;

                if (totalUsed <= itm.uncutQuan)
                {
                    usedQuan[itm.Id] += quan;
                    var resultItem = CreateItem(itm, quan);
                    results.Add(resultItem);
                    // Checks against uncutQuan when removing the item here.
                    if(totalUsed == itm.uncutQuan)
                    {
                        items.Remove(itm);
                        
                    }

                    quanNeeded = 0;
                }
                else
                {
                    var q = itm.uncutQuan - usedQ;
                    quanNeeded = quan - q;
                    usedQuan[itm.Id] += q;
                    var resultItem = CreateItem(itm, q);
                    results.Add(resultItem);
                    if (totalUsed >= itm.uncutQuan)
                    {
                        items.Remove(itm);
                    }

                    if (quanNeeded == 0)
                    {
                        return results.AsEnumerable();
                    }
                }
            }
            return results.AsEnumerable();
        }

        /// <summary>
        /// Returns a copy that carries the original's identity fields and the allocated quantity,
        /// with a null msizeId turned into an empty string.
        /// </summary>
        INestingItem CreateItem(INestingItem item, int quan)
        {
            return new NestingItem(item.length, quan, quan)
            { 
                mark = item.mark,
                Id = item.Id, 
                Tag = item.Tag, 
                type = item.type, 
                size = item.size, 
                grade = item.grade, 
                msizeId = item.msizeId ?? String.Empty,
                phase = item.phase,
                partId = item.partId
                };
        }

        /// <summary>
        /// Returns true when at least one piece was found, even if fewer than quan were available.
        /// </summary>
        public bool tryfindandremove(int length, int quan, out IEnumerable<INestingItem> items)
        {
            items = findandremove(length, quan);
            if (items != null && items.Any())
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// returns unused steel after cutting process is done
        /// </summary>
        public IEnumerable<INestingItem> unUsed
        {
            get
            {
                // Uses each item's quan and cutQuan fields, not the usedQuan counter that
                // findandremove updates.
                return items.SelectMany(d => d.Value).Where(d => d.quan > d.cutQuan);
            }
        }
        /// <summary>
        /// Lazily yields, for each item still stored, a new NestingItem for the uncut quantity not
        /// yet handed out. The result reflects usedQuan at the time of enumeration, not at the time
        /// of the call.
        /// </summary>
        public IEnumerable<INestingItem> GetUnUsedItems()
        {
            var itms = items.SelectMany(d => d.Value);
            
            foreach(var itm in itms)
            {
                var u = usedQuan[itm.Id];
                var uq = itm.uncutQuan - u;
                if (uq > 0)
                {
                    yield return new NestingItem(itm, uq);
                }
            }
            yield break;
        }
    }

    public class NestingLengthStack
    {
        private Dictionary<int, Stack<INestingItem>> items = new Dictionary<int, Stack<INestingItem>>();
        public void store(INestingItem item)
        {
            var l = item.length;
            if (!items.ContainsKey(l))
                items[l] = new Stack<INestingItem>();

            items[l].Push(item);
        }

        public INestingItem findandremove(int length)
        {
            if (items.ContainsKey(length))
                return findandremove(items[length]);
            else
                return null;
        }

        /// <summary>
        /// Marks one piece of the top item as cut by incrementing its cutQuan and returns that same
        /// instance. A fully cut top item is popped and the next one is tried; for example, an item
        /// with quan 2 is returned twice and popped on the third call. Returns null once the stack
        /// is empty.
        /// </summary>
        private INestingItem findandremove(Stack<INestingItem> items)
        {
            if (!items.Any())
                return null;

            INestingItem itm = items.Peek();
            
            if (itm.cutQuan < itm.quan)
            {
                itm.cutQuan += 1;
                return itm;
            }
            else
            {
                items.Pop();
                return findandremove(items);
            }
        }

        public bool tryfindandremove(int length, out INestingItem item)
        {
            item = findandremove(length);
            if (item != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns unused steel after cutting process is done
        /// </summary>
        public IEnumerable<INestingItem> unUsed
        {
            get
            {
                return items.SelectMany(d => d.Value).Where(d => d.quan > d.cutQuan);
            }
        }
    }
}
