/*
 * Builds a schedule-of-values tree that mirrors a bid item tree, keeps it in step with that tree,
 * and walks it upward. RefreshSOV matches an SOV child to a bid item by bidItemId. It then either
 * updates the child in place or builds a new subtree. An in-place update recurses over the child's
 * children and deletes SOV children whose bid item is gone. New subtrees are built whole in memory
 * by AsISOV or CopyISOV, linked with SetParent, and only then stored, parent first. Upward walks
 * resolve parentId through the locator cache and recurse until a match or a missing parent.
 */
using Cards.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static class SOV_EX
{
    /// <summary>
    /// Creates the root SOV for a job and bid, copies the bid's rates and stores it at once.
    /// MakejobSOV builds a similar root without a jobId and without storing it.
    /// </summary>
    public static jobSOV MakeSOV(this IJob j, bid b, IRepository rep)
    {
        var soc = new jobSOV();
        soc.SetAsNew();
        soc.bidItemId = b.Id;
        soc.jobId = j.Id;
        soc.SOVName = "Schedule of Values";
        soc.Rates.UpdateRates(b);

        rep.StoreNew(soc);

        return soc;
    }

    /// <summary>
    /// Rates resolve in this order: the SOV's own rates when useDifferentRates is set; otherwise
    /// the parent SOV's resolved rates, falling back to the own rates if those are null; otherwise
    /// a new BidRates bound to this SOV. For example, a child without different rates under a
    /// parent that has them returns the parent's rates.
    /// </summary>
    public static BidRates GetRates(this ISOV sov, ILocator loc)
    {
        var rates = sov.Rates;
        if (rates?.useDifferentRates ?? false)
        {
            return rates;
        }

        if (sov.Parent(loc) is ISOV parentSov)
        {
            var parentRates = parentSov.GetRates(loc);
            return parentRates ?? rates;
        }

        return new BidRates(sov, "Rates");
    }

    /// <summary>
    /// RoundPrice rounds to whole units. A false flag or null Rates rounds to two decimals.
    /// </summary>
    public static decimal RoundedPrice(this IJobSOV sov)
    {
        if (sov.Rates?.RoundPrice ?? false)
        {
            return sov.price.RoundTo(0);
        }

        return sov.price.RoundTo(2);
    }

    public static object ParentVM(this IHaveParent sov, ILocator loc)
    {
        if (sov.Parent(loc) is IDocument d)
        {
            return loc.ResolveVM(d);
        }

        return null;
    }

    public static IBidItemVM ParentVM(this IBidItem item, ILocator loc)
    {
        if (item.Parent(loc) is IBidItem d)
        {
            return loc.ResolveVM(d) as IBidItemVM;
        }

        return null;
    }

    public static ISOVVM ParentVM(this ISOV item, ILocator loc)
    {
        if (item.Parent(loc) is ISOV d)
        {
            return loc.ResolveVM(d) as ISOVVM;
        }

        return null;
    }


    /// <summary>
    /// A null parentId gives null. When a document type can be read from the id, the typed cache
    /// lookup is tried first, and the untyped lookup is the fallback when it misses.
    /// </summary>
    public static object Parent(this IHaveParent sov, ILocator loc)
    {
        if (sov.parentId == null)
        {
            return null;
        }

        var type = GenericsService.DocumentTypeFromId(sov.parentId);
        if (type != null)
        {
            return loc.CacheItem(sov.parentId, type) ?? loc.CacheItem(sov.parentId);
        }

        return loc.CacheItem(sov.parentId);
    }

    /// <summary>
    /// Recurses up through parents until an IBasePrice is found. A parent that is missing or not an
    /// ICalculation becomes null through the cast, and the null check at the top then ends the walk
    /// with null.
    /// </summary>
    public static basePrice TopPrice(this ICalculation sov, ILocator loc)
    {
        if (sov == null)
        {
            return null;
        }

        if (sov is IBasePrice item)
        {
            return AsBasePrice(item, loc);
        }

        return (sov.Parent(loc) as ICalculation).TopPrice(loc);
    }

    /// <summary>
    /// Only bidPrice, sovPrice and view models wrapping a basePrice document convert; any other
    /// IBasePrice gives null.
    /// </summary>
    public static basePrice AsBasePrice(IBasePrice p, ILocator loc)
    {
        if (p is bidPrice b)
        {
            return b;
        }

        if (p is sovPrice s)
        {
            return s;
        }

        if (p is IBasePriceVM pm)
        {
            if (pm.Document is basePrice bp)
            {
                return bp;
            }
        }

        return null;
    }

    /// <summary>
    /// Same upward walk as TopPrice, stopping at the first ITopLevel, or null when the chain ends
    /// first.
    /// </summary>
    public static ITopLevel TopParent(this IHaveParent sov, ILocator loc)
    {
        if (sov == null)
        {
            return null;
        }

        if (sov is ITopLevel top)
        {
            return top;
        }

        return (sov.Parent(loc) as IHaveParent).TopParent(loc);
    }

    /// <summary>
    /// A set resale flag on an IResale returns true at once, but a clear one does not stop the
    /// walk. An ITopLevel ends the walk with its own flag, so nothing above it is checked. With no
    /// further parent the answer is false.
    /// </summary>
    public static bool IsResale(this IHaveParent sov, ILocator loc)
    {
        if (sov == null)
        {
            return false;
        }

        if (sov is IResale item)
        {
            if (item.resale)
            {
                return true;
            }
        }

        if (sov is ITopLevel item1)
        {
            return item1.resale;
        }

        return (sov.Parent(loc) as IHaveParent).IsResale(loc);
    }

    public static T Parent<T>(this IHaveParent sov, ILocator loc) where T : class
    {
        return sov.Parent(loc) as T;
    }

    public static T Parent<T>(this IHaveParent sov, IRepository loc) where T : class
    {
        return sov.Parent(loc.Locator) as T;
    }

    public static ISOV RefreshSOV(this ISOV j, IBidItem b, bool credit, IRepository loc)
    {
        return j.RefreshSOV(b, credit, loc.Locator);
    }

    public static ISOV RefreshSOV(this ISOV j, IBidItem b, bool credit, ILocator loc)
    {
        var exist = j.SOVChildren(loc).FirstOrDefault(c => c.bidItemId == b.Id);

        if (exist != null)
        {
            return UpdateExistingSOV(j, b, exist, credit, loc);
        }
        else
        {
            return AddNewSOV(j, b, credit, loc);
        }
    }

    /// <summary>
    /// Link fields are excluded from the copy so the child keeps its place in the SOV tree.
    /// bidItemId and the parent are then set again explicitly.
    /// </summary>
    static ISOV UpdateExistingSOV(ISOV parent, IBidItem b, ISOV child, bool credit, ILocator loc)
    {
        b.CopyDocTo<ICalculation>(child, true, "parentId", "jobId", "sovId", "bidItemId");
        child.bidItemId = b.Id;
        child.SetParent(parent);

        if (child is sovPrice bp)
        {
            bp.IsCredit = credit;
        }

        // When the bid item has a bidPrice, its rates are copied into the child and
        // useDifferentRates is set. GetRates then returns these rates instead of inheriting the
        // parent's.
        if (b.Price(loc) is bidPrice bpp)
        {
            if (child is sovPrice childp)
            {
                if (childp.Rates == null)
                {
                    childp.Rates = new BidRates(childp, "Rates");
                }
                childp.Rates.UpdateRates(bpp);
                childp.Rates.useDifferentRates = true;
            }

        }

        using var sovChildren = child.SOVChildren(loc);

        // Keyed by bidItemId, so ToDictionary throws if two children share one or one is null.
        // Each matched entry is removed. After the loop only SOV children with no bid item
        // counterpart remain, and those are deleted.
        var dict = sovChildren.ToDictionary(c => c.bidItemId);

        using var baseChildren = b.Children(loc);

        foreach (IBidItem c in baseChildren)
        {
            if (dict.ContainsKey(c.Id))
            {
                var copy = dict[c.Id];
                UpdateExistingSOV(child, c, copy, credit, loc);

                dict.Remove(c.Id);
            }
            else
            {
                AddNewSOV(child, c, credit, loc);
            }
        }

        foreach (var rem in dict.Values)
        {
            rem.Delete(loc);
        }

        return child;
    }

    /// <summary>
    /// Returns null for a null bid item or one that ConvertToSov cannot map. The subtree is
    /// converted first, then stored with the child before its descendants.
    /// </summary>
    static ISOV AddNewSOV(ISOV j, IBidItem b, bool credit, ILocator loc)
    {
        if (b == null)
        {
            return null;
        }

        var (child, childrenChildren) = b.AsISOV(loc);

        if (child == null)
        {
            return null;
        }

        child.SetParent(j);

        if (child is sovPrice bp)
        {
            bp.IsCredit = credit;
        }

        if (b.Price(loc) is bidPrice bpp)
        {
            if (child.Rates == null)
            {
                child.Rates = new BidRates(child, "Rates");

            }
            child.UpdateRates(bpp);
            if (child.Rates != null)
            {
                child.Rates.useDifferentRates = true;
            }
        }

        if (child is TDocument td)
        {
            j.StoreNew(td, loc);

            // AsISOV took each descendant's ids from the newly converted root, so SetJob copies
            // the target's sovId and jobId onto each one. A descendant that is not a TDocument
            // throws.
            foreach (var childchild in childrenChildren)
            {
                childchild.SetJob(j);

                if (childchild is TDocument child2)
                {
                    j.StoreNew(child2, loc);
                }
                else
                {
                    throw new Exception("not TDocument");
                }


            }
        }

        return child;
    }

    public static void SetParent(this ISOV item, ISOV parent)
    {
        item.SetMyParent(parent);
        item.SetJob(parent);
    }

    public static void SetJob(this ISOV item, ISOV parent)
    {
        item.sovId = parent?.sovId ?? string.Empty;
        item.jobId = parent?.jobId ?? string.Empty;
    }

    public static ISOV AddToSOV(this ISOV j, IMaterial b, ILocator loc)
    {
        sovPart sov = material.Create<sovPart>(b);

        sov.SetParent(j);

        j.StoreNew(sov, loc);

        return sov;
    }

    /// <summary>
    /// Deep-copies an existing SOV subtree under j. As in AddNewSOV, the copied descendants get j's
    /// sovId and jobId, and quantities are updated only after everything is stored.
    /// </summary>
    public static ISOV AddToSOV(this ISOV j, ISOV b, ILocator loc)
    {
        var (t, children) = b.CopyISOV(loc);

        t.SetParent(j);

        if (t is TDocument td)
        {
            j.StoreNew(td, loc);

            foreach (var csov in children)
            {
                csov.SetJob(j);
                if (csov is TDocument cd)
                {
                    j.StoreNew(cd, loc);
                }
            }

            t.UpdateQuantity(loc);
        }

        return t;

    }

    /// <summary>
    /// Children come back as a flat pre-order list. For A with children B (holding C) and D, the
    /// list is [B, C, D]. A child that ConvertToSov cannot map is dropped with its whole subtree.
    /// </summary>
    private static (ISOV sov, IEnumerable<ISOV> children) AsISOV(this IBidItem bi, ILocator loc)
    {
        var ret = bi.ConvertToSov(loc);

        var children = new List<ISOV>();

        foreach (var child in bi.Children(loc))
        {
            var (childsov, childchildren) = child.AsISOV(loc);

            if (childsov != null)
            {
                childsov.SetParent(ret);
                children.Add(childsov);
                children.AddRange(childchildren);
            }

        }


        return (ret, children);
    }

    private static (ISOV sov, IEnumerable<ISOV> children) CopyISOV(this ISOV bi, ILocator loc)
    {
        var ret = bi.CloneNew();

        var children = new List<ISOV>();

        foreach (var child in bi.SOVChildren(loc))
        {
            var (childsov, childchildren) = child.CopyISOV(loc);

            childsov.SetParent(ret);
            children.Add(childsov);
            children.AddRange(childchildren);
        }


        return (ret, children);
    }

    /// <summary>
    /// The first matching interface wins, so an item implementing several is converted by the
    /// earliest arm. An unmatched type gives null.
    /// </summary>
    public static ISOV ConvertToSov(this IBidItem bi, ILocator loc)
    {
        return bi switch
        {
            IBid b => MakejobSOV(b, loc.GetUser()),
            IBidPrice p => MakepriceSOV(p, loc.GetUser()),
            IBidGroup g => MakegroupSOV(g, loc.GetUser()),
            IBidPart pa => MakepartSOV(pa, loc.GetUser()),
            IBidNest n => MakenestSOV(n, loc.GetUser()),
            IBidItemLink bl => MakelinkSOV(bl, loc.GetUser()),
            _ => null,
        };
    }

    public static jobSOV MakejobSOV(IBid b, user u)
    {
        var soc = new jobSOV();
        soc.SetAsNew(u);
        soc.bidItemId = b.Id;
        soc.SOVName = "Base Schedule of Values";
        soc.Rates.UpdateRates(b);
        return soc;
    }

    public static sovPrice MakepriceSOV(IBidPrice p, user u)
    {
        var sov = p.Transform<IBidPrice, sovPrice>();
        sov.SetAsNew(u);
        sov.bidItemId = p.Id;

        return sov;
    }

    public static sovGroup MakegroupSOV(IBidGroup g, user u)
    {
        var sov = g.Transform<IBidGroup, sovGroup>();
        sov.SetAsNew(u, true);
        sov.bidItemId = g.Id;

        return sov;
    }

    public static sovNest MakenestSOV(IBidNest g, user u)
    {
        var sov = sovNest.CreateCopy(g);
        sov.SetAsNew(u);
        sov.bidItemId = g.Id;

        return sov;
    }

    public static sovLink MakelinkSOV(IBidItemLink l, user u)
    {
        var sov = l.Transform<IBidItemLink, sovLink>();
        sov.SetAsNew(u);
        sov.bidItemId = l.Id;

        return sov;
    }

    public static sovPart MakepartSOV(IBidPart bp, user u)
    {
        var sov = bp.Transform<IBidPart, sovPart>();
        sov.SetAsNew(u);
        sov.bidItemId = bp.Id;

        return sov;
    }

    /// <summary>
    /// The nest's price is the sovPrice whose id equals the nest's parentId, found in the sovPrice
    /// cache.
    /// </summary>
    public static sovPrice Price(this ISOVNest n, ILocator loc)
    {
        return n.GetCache<sovPrice>(loc).Find(n.parentId);

    }

    /// <summary>
    /// Null for a null nest or when no parent price is found; otherwise the result of that price's
    /// GetRates.
    /// </summary>
    public static BidRates GetRates(this ISOVNest n, ILocator loc)
    {
        if (n == null)
        {
            return null;
        }

        var p = n.Price(loc);

        if (p == null)
        {
            return null;
        }

        return p.GetRates(loc);
    }
}
