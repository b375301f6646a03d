/*
 * Extension methods that walk the bid hierarchy (bids, prices, groups, parts, links and nests)
 * through an ILocator, work out cumulative quantities and the enclosing price or bid, and
 * re-parent or deep-copy items. Upward lookups follow Parent until they reach a price, a bid or
 * something outside the hierarchy. Quantity changes cascade down: child parts update their
 * calculated values, subgroups update their total quantity, and then the changed item
 * recalculates. SetParentAsync sets the new parent, pushes bidId and priceId down the subtree with
 * FixIds, resets child parent links with FixHierarchyIds and then, if asked, updates quantity. Id
 * writes go through SetBidId and SetPriceId, which forward a view model to its Document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Schema;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public static class bidGroupEX
    {
        /// <summary>
        /// Queries bidParts whose parentId equals this item's Id, so only direct children come
        /// back, not parts nested in subgroups.
        /// </summary>
        public static DocumentSet<bidPart> Parts(this IBidItem grp, ILocator loc)
        {
            return grp.RefreshQuery<bidPart, string>(bp => bp.parentId, bp => bp.parentId == grp.Id, loc);
        }

        /// <summary>
        /// Casts the group to IBidItem and hands it to calculationEX.AllParts.
        /// </summary>
        public static IEnumerable<bidPart> AllParts(this IBidGroup grp, ILocator loc) => calculationEX.AllParts((IBidItem)grp, loc);

        /// <summary>
        /// Same parentId query as Parts, but for direct child bidGroups.
        /// </summary>
        public static DocumentSet<bidGroup> Groups(this IBidItem grp, ILocator loc)
        {
            return grp.RefreshQuery<bidGroup, string>(bp => bp.parentId, bp => bp.parentId == grp.Id, loc);
        }

        public static bid Bid(this IBidGroup grp, ILocator loc)
        {
            // Reads the bid from the locator cache by the group's bidId, so the result depends on
            // bidId having been kept current, for example by FixIds.
            return loc.CacheItem<bid>(grp.bidId); 
        }

        /// <summary>
        /// Multiplies quan up through every IBaseGroup ancestor; the first parent that is not an
        /// IBaseGroup, or no parent, counts as 1. Example: quan 3 inside a group with quan 2 that
        /// sits in a price gives 3 * 2 * 1 = 6.
        /// </summary>
        public static int TotalQuan(this IBaseGroup grp, ILocator loc)
        {
            var parent = grp.Parent(loc) as IBaseGroup;
            int parentQuan = parent != null ? parent.TotalQuan(loc) : 1; 
            return grp.quan * parentQuan; 
        }

        public static async Task OnquanChangedAsync(this IBaseGroup grp, ILocator loc)
        {
            // Skipped while deserializing, so loading a document does not start the cascade.
            if(grp.IsDeserializing)
                return; 
            var children = grp.CalcChildren(loc); 
            foreach(var kid in children)
            {
                if(kid is IBasePart part)
                    await part.UpdateCalculateValues(loc);
                else if (kid is IBaseGroup subgroup)
                    await subgroup.UpdateTotalQuan(loc);
            }
            // Runs only after every child has been updated.
            grp.Recalculate(loc); 
        }

        public static async Task OnquanChangedAsync(this IBasePart prt, ILocator loc)
        {
            if(prt.IsDeserializing)
                return; 
            // A part updates its own calculated values before its children's, unlike the group
            // version.
            await prt.UpdateCalculateValues(loc); 
            var children = prt.CalcChildren(loc); 
            foreach(var kid in children)
            {
                if(kid is IBasePart part)
                    await part.UpdateCalculateValues(loc);
                else if (kid is IBaseGroup subgroup)
                    await subgroup.UpdateTotalQuan(loc);
            }
            prt.Recalculate(loc); 
        }

        public static basePrice Price(this IBaseGroup grp, ILocator loc)
        {
            // Climbs one parent at a time; returns null as soon as a parent is neither a price nor
            // an IBaseGroup.
            object parent = grp.Parent(loc);
            basePrice pr = AsBasePrice(parent, loc); 
            if(pr != null)
                return pr;
            if(parent is IBaseGroup parentGroup)
                return parentGroup.Price(loc); 
            return null; 
        }

        private static basePrice AsBasePrice(object dwg, ILocator loc)
        {
            // Accepts a view model whose Document is a basePrice, or a basePrice itself; any other
            // object yields null.
            if(dwg is IBasePrice b0)
            {
                if(b0 is IBasePriceVM b1)
                {
                    if(b1.Document is basePrice basePr0)
                        return basePr0;
                }
                if(b0 is basePrice basePrice0)
                    return basePrice0;
            }
            return null; 
        }


        public static int ItemsWithDifferentBidId(this IBid b, ILocator loc)
        {
            // Counts only direct children whose bidId differs from this bid's Id; the child set is
            // disposed when the method returns.
            using var kids = b.Children(loc);
            return kids.Count(i => i.bidId != b.Id); 
        }

        public static string PriceId(this IBidItem item, ILocator loc)
        {
            return item.FindPrice(loc)?.Id;
        }


        /// <summary>
        /// Returns the item itself if it is a price, otherwise recurses up IBidItem parents; null
        /// once the chain reaches a non-IBidItem or no parent.
        /// </summary>
        public static IBidPrice FindPrice(this IBidItem item, ILocator loc)
        {
            if (item is IBidPrice bp)
                return bp;

            if ((item.Parent(loc) is not IBidItem parent))
                return null; 

            return parent.FindPrice(loc); 
        }

        public static string BidId(this IBidItem item, ILocator loc)
        {
            return item.FindBid(loc)?.Id;
        }


        /// <summary>
        /// Same upward search as FindPrice, stopping at the first IBid.
        /// </summary>
        public static IBid FindBid(this IBidItem item, ILocator loc)
        {
            if (item is IBid bp)
                return bp;

            if ((item.Parent(loc) is not IBidItem parent))
                return null; 

            return parent.FindBid(loc); 
        }

        public static IBidItem Parent(this IBidGroup g, ILocator loc)
        {
            if (g == null)
                return null;
            // A bidPrice cached under parentId is preferred; only if none is found is a bidGroup
            // looked up under the same id.
            return g.PriceParent(loc) ??
                (IBidItem)g.Group(loc);
        }

        private static bidGroup Group(this IBidGroup g, ILocator loc)
        {
            return loc.CacheItem<bidGroup>(g.parentId); 
        }

        private static bidPrice PriceParent(this IBidGroup g, ILocator locator)
        {
            return locator.CacheItem<bidPrice>(g.parentId); 
        }

        public static IBidRates GetBidRates(this IBidItem item, ILocator loc)
        {
            // The rates are the enclosing basePrice returned by Price.
            return item.Price(loc); 
        }

        public static basePrice Price(this IBidItem item, ILocator loc)
        {
            // Order matters: a view model is unwrapped first, a price is its own answer, groups
            // climb their parents, and parts start from their parent's price.
            if (item is IBidItemVM vm)
                return (vm.Document as IBidItem)?.Price(loc);
            if (item is basePrice basePrice)
                return basePrice;
            if (item is baseGroup baseGroup)
                return baseGroup.Price(loc);
            if (item is bidPart bidPart)
                return bidPart.Parent(loc)?.Price(loc);
            return null;
        }

        public static bool IsInAutoScope(this IBaseGroupVM g)
        {
            // True only when the enclosing price is an IJobScope with AutoCombineScope set.
            if (g.Price(g.Locator) is IJobScope jScope && jScope.AutoCombineScope)
                return true;

            return false;
        }

        /// <summary>
        /// Actually calls SetParentAsync but doesn't wait for it to finish.
        /// </summary>
        public static void SetParent( this IBidItem kid, IBidItem parent, ILocator loc, bool updateQuantity = true)
        {
            // The returned Task is dropped, so the caller carries on before any quantity update
            // has finished.
            SetParentAsync(kid, parent, loc, updateQuantity);
        }

        /// <summary>
        /// Changes a bid item's parent
        /// fixes the id's based on the parent
        /// updates the quantity
        /// </summary>
        public static Task SetParentAsync( this IBidItem kid, IBidItem parent, ILocator loc, bool updateQuantity = true)
        {
            // The parent is set first so the later id and quantity steps work against the new
            // parent.
            kid.SetMyParent( parent);
            // A plain bid that is not a price contributes no priceId; null makes SetPriceId leave
            // existing priceIds alone, while any other parent passes its own priceId down.
            string priceId = parent is IBid bid && bid is not IBidPrice ? null : parent.priceId; 
            kid.FixIds( parent.bidId, priceId, loc); //update its hierarchy ids
            kid.FixHierarchyIds( loc); //update its hierarchy ids

            // If we changed a price's parent to a bid
            // update its number to reflect the bid's number
            if(kid is IBidPrice bp && parent is IBid bid2)
                bp.number = bid2.number; 

            // With updateQuantity false only the parent and id changes are made.
            if(!updateQuantity)
                return Task.CompletedTask;
            return kid.UpdateQuantity(loc); 
        }

        /// <summary>
        /// Updates children's ids based on the parents (including the children's children. and its children.... you know). 
        /// </summary>
        private static void FixHierarchyIds(this IBidItem parent, ILocator loc)
        {
            using var kids = parent.Children(loc);
            // Each child's parent reference is reset before recursing, so the whole subtree points
            // at its current parent objects.
            foreach(var kid in kids)
            {
                if(kid is IHaveParent par)
                {
                    par.SetMyParent(parent); 
                }
                kid.FixHierarchyIds(loc); 
            }
        }





        /// <summary>
        ///  Updates an object and its hierarchical chain of children with the following parent ids
        ///  sets the bidId, and the priceId if the item isn't a price. 
        /// </summary>
        public static void FixIds( this IBidItem bi, string bidId, string priceId, ILocator loc )
        {
            // An empty or null bidId leaves the item's bidId unchanged.
            if( bidId.NotEmpty())
                bi.SetBidId( bidId); 
            string newPriceId = priceId;
            // A price keeps its own priceId and hands that down instead of the incoming one.
            // Example: FixIds("B", null) on a group gives it bidId B; under a nested price P, P's
            // children receive bidId B and P's priceId.
            if ((bi is IBidPrice bp))
                newPriceId = bi.priceId;
            else if(priceId.NotEmpty())
                bi.SetPriceId( priceId); 

            // When there is neither a bidId nor a priceId to pass on, the recursion stops here.
            if (bidId.IsEmpty() && newPriceId.IsEmpty())
                return;
            using var kids = bi.Children( loc);
            foreach( var kid in kids)
            {
                kid.FixIds(bidId, newPriceId, loc);
            }
        }


        /// <summary>
        /// Updates an object and its hierarchical chain of children with the following bidId
        /// sets the bidId. 
        /// </summary>
        public static void FixBidIds(this IBidItem bi, string bidId, ILocator loc)
        {
            // Unlike FixIds there is no emptiness check; SetBidId ignores only null, so an empty
            // string is written through the whole subtree.
            bi.SetBidId(bidId);
            using (var kids = bi.Children(loc))
            {
                foreach (var kid in kids)
                {
                    kid.FixBidIds(bidId, loc);
                }
            }
        }



        /// <summary>
        /// Updates an object and its hierarchical chain of children with the following priceId
        /// sets the priceId.
        /// </summary>
        public static void FixPriceIds(this IBidItem bi, string priceId, ILocator loc)
        {
            // Prices are not handled in SetPriceId, so a price keeps its priceId while all its
            // descendants are overwritten.
            bi.SetPriceId(priceId);
            using (var kids = bi.Children(loc))
            {
                foreach (var kid in kids)
                {
                    kid.FixPriceIds(priceId, loc);
                }
            }
        }

        /// <summary>
        /// Changes an object's bidId
        /// </summary>
        public static void SetBidId( this IBidItem item, string bidId)
        {
            // Null means leave unchanged. A view model forwards to its Document, and any type not
            // listed below is silently left alone.
            if (bidId == null)
                return; 
            switch (item)
            {
                case IBidItemVM ivm:
                    if (ivm.Document is IBidItem i)
                    {
                        i.SetBidId(bidId); 
                    }
                    break; 
                case bidPart bp:
                    bp.bidId = bidId;
                    break;
                case bidGroup bg:
                    bg.bidId = bidId;
                    break;
                case bidPrice bp:
                    bp.bidId = bidId;
                    break;
                case bidItemLink bp:
                    bp.bidId = bidId;
                    break;
                case bidNest bp:
                    bp.bidId = bidId;
                    break;
            }
        }

        /// <summary>
        /// Changes an object's priceId
        /// </summary>
        public static void SetPriceId(this IBidItem item, string priceId)
        {
            if(priceId == null)
                return;
            // There is no bidPrice case, so a price's own priceId never changes through this
            // method.
            switch (item)
            {
                case IBidItemVM ivm:
                    if (ivm.Document is IBidItem i)
                    {
                        i.SetPriceId(priceId);
                    }
                    break;
                case bidPart bp:
                    bp.priceId = priceId;
                    break;
                case bidGroup bg:
                    bg.priceId = priceId;
                    break;
                case bidItemLink bp:
                    bp.priceId = priceId;
                    break;
                case bidNest bp:
                    bp.priceId = priceId;
                    break;
            }
        }


        /// <summary>
        /// Adds a deep clone of child to parent with cloned ids. (returns the new and the clones of its children). 
        /// </summary>
        public static (IBidItem Item, IEnumerable<IBidItem>) AddCopy(this IBidItem parent, IBidItem child, ILocator loc, IUser u)
        {
            // Collects the clones of all descendants, depth first, not including the top clone
            // itself.
            List<IBidItem> kids = new List<IBidItem>(); 
            IBidItem clone = child.MakeNewCopy(u);
            if (clone != null)
                clone.SetParent(parent, loc); 
            using var cks = child.Children(loc); 
            foreach( var kid in cks)
            {
                (IBidItem Item, IEnumerable<IBidItem>)? couple = clone?.AddCopy(kid, loc, u); 
                if (couple != null)
                {
                    (IBidItem i, IEnumerable<IBidItem> c) = (ValueTuple < IBidItem, IEnumerable<IBidItem>>)couple;
                    kids.Add(i);
                    kids.AddRange(c);
                }
            }
            return (clone, kids); 
        }


        /// <summary>
        /// Only IMainDocument items are cloned; any other item, or a clone that is not an IBidItem,
        /// gives null.
        /// </summary>
        public static IBidItem MakeNewCopy(this IBidItem item, IUser u)
        {
            if (item is IMainDocument mainDoc)
            {
                var item2 = DocumentCopier.CloneMainNew(mainDoc, u); 
                return item2 as IBidItem;
            }
            return null;
        }
    }
}
