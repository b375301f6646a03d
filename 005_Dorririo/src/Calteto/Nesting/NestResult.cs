/*
 * Holds one nesting outcome: placed patterns with their repeat counts, parts still to nest, and
 * stock still free. AddColumn and RemoveColumn move quantities between these three, taking parts
 * and stock out when a pattern is placed and putting them back when one copy is removed.
 * BestResult ranks two outcomes by least unnested length, then least stock length used, then most
 * remnant, and NestEngine's count search uses IsBetterThan to keep the winner.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Nesting
{
    public class NestResult
    {
        public HashSet<GroupedNestColumn> Results { get; set; }

        public NestColumn UnNestedParts { get; set; }

        public NestColumn UnUsedStock { get; set; }

        public int UsedStockCount => Results.Sum(s => s.quan);

        public int UsedPartCount => Results.Sum(c => c.PartCount);

        public NestResult Clone()
        {
            // A new set is built, but it holds the same GroupedNestColumn objects, so a quan
            // change on a group, as RemoveColumn makes, shows in every clone sharing it.
            return new NestResult()
            {
                Results = new HashSet<GroupedNestColumn>(Results),
                UnNestedParts = UnNestedParts.Clone(),
                UnUsedStock = UnUsedStock.Clone()
            };
        }

        public double RemnantTotalLength()
        {
            // Each group's rem counts once, not multiplied by its quan.
            return Results.Sum(n => n.rem);
        }

        public int AddColumn(NestColumn column, int? maxConstraint = null)
        {
            if (UnUsedStock.ContainsLength(column.length))
            {
                // An explicit maxConstraint replaces the available stock count as the cap.
                int max = maxConstraint ?? UnUsedStock.AvailableQuatityOf(column.length);
                GroupedNestColumn group = GetMaxAmount(column, max);
                if (group.quan > 0)
                {
                    Results.Add(group);
                    RemoveUnUsedStock(group);
                    // Returns the number of copies placed; 0 when the stock length is missing or
                    // no copy could be filled.
                    return group.quan;
                }
            }

            return 0;
        }

        public bool RemoveColumn(NestColumn column)
        {
            var group = Results.Where(c => c.Equals(column)).FirstOrDefault();
            if (group != null)
            {
                // Removes one copy: the group disappears at zero, and one stock piece plus the
                // column's parts go back to the free pools.
                group.quan--;
                if (group.quan == 0)
                {
                    Results.Remove(group);
                }
                UnUsedStock.AddPart(new NestPart()
                {
                    quan = 1,
                    length = column.length
                });
                UnNestedParts.AddItems(column.Parts);
                return true;

            }
            return false;
        }

        private void RemoveUnUsedStock(GroupedNestColumn group)
        {
            UnUsedStock.Remove(group);

        }

        private GroupedNestColumn GetMaxAmount(NestColumn column, int maxQuan)
        {
            int added = 0;
            // Each pass fills the pattern from the remaining parts and deducts them; the loop
            // stops when no parts are left, the pattern can no longer be filled, or the cap is
            // reached.
            while (UnNestedParts.PartCount > 0 && maxQuan > added)
            {
                NestColumn newColumn = column.Fullfill(UnNestedParts.Parts);
                if (newColumn == null) break;

                DeductFromUnNested(newColumn);
                added++;

            }
            // The group records the pattern's own parts, not the filled column that Fullfill
            // returned.
            return new GroupedNestColumn(added, column.length, column.Parts);
        }
        public NestPart LargestUnNested()
        {
            // Null when nothing is left; among parts of the extreme length the first is returned.
            if (UnNestedParts.ItemCount == 0) return null;
            double max = UnNestedParts.Parts.Max(n => n.length);
            return UnNestedParts.Parts.Where(n => n.length == max).FirstOrDefault();
        }

        public NestPart SmallestUnNested()
        {
            if (UnNestedParts.ItemCount == 0) return null;
            double min = UnNestedParts.Parts.Min(n => n.length);
            return UnNestedParts.Parts.Where(n => n.length == min).FirstOrDefault();

        }
        private void DeductFromUnNested(NestColumn column)
        {
            foreach (var part in column.Parts)
            {
                UnNestedParts.Remove(part);
            }
        }

        public bool IsBetterThan(NestResult res)
        {
            // this goes in second, and a tie on every criterion falls to the first argument, so
            // this must strictly win one criterion to count as better.
            if (BestResult(res, this) == this)
            {
                return true;
            }
            return false;
        }

        public static NestResult BestResult(NestResult res1, NestResult res2)
        {
            
            // Each step returns null on a tie, handing over to the next criterion.
            return
                LeastUnNested(res1, res2)
                ?? LeastStockUsed(res1, res2)
                ?? BiggestRem(res1, res2);
        }

        private static NestResult BiggestRem(NestResult res1, NestResult res2)
        {
            if (res1.RemnantTotalLength() >= res2.RemnantTotalLength())
                return res1;
            return res2;
        }

        private static NestResult LeastStockUsed(NestResult res1, NestResult res2)
        {
            if (res2.UsedStockTotalLength() < res1.UsedStockTotalLength())
            {
                return res2;
            }
            else if (res1.UsedStockTotalLength() < res2.UsedStockTotalLength())
            {
                return res1;
            }

            return null;
        }

        private static NestResult LeastUnNested(NestResult res1, NestResult res2)
        {
            if (res1.UnNestedParts.ItemTotalLength < res2.UnNestedParts.ItemTotalLength)
            {
                return res1;
            }
            else if (res2.UnNestedParts.ItemTotalLength < res1.UnNestedParts.ItemTotalLength)
            {
                return res2;
            }

            return null;
        }

        public double UsedStockTotalLength()
        {
            
            // Each group counts its stock length times quan.
            return Results.Sum(c => c.TotalLength);
        }

        public IEnumerable<NestPart> Summary()
        {
            // Number of stock pieces used per stock length.
            return Results.GroupBy(t => t.length).Select(g => new NestPart()
            {
                quan = g.Sum(b => b.quan),
                length = g.Key

            });
        }




    }
}
