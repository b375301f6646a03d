/*
 * Extension methods that compute and cache each node's BidCalculation over a tree of calculation
 * documents. Children are found through type caches filtered by parentId. RecalculateChildren
 * recurses down the tree: each child first gets the parent's rates and synced quantities, then
 * only active, included children are summed. FastRecalculateUp walks upward instead and re-sums
 * each ancestor from the Calculation values already stored on its children. So the children's
 * stored Calculation must be current before it runs. Groups also receive the summed child shop and
 * field hours.
 */
using DynamicData;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Documents;

public static class calculationEX
{
    public static BidCalculation Round(this BidCalculation c)
    {
        // Only RoundAmount is set, and UnRoundedTotal is kept. For example, 12.5 rounds to 13 for
        // a RoundAmount of 0.5, and -12.5 rounds to -13 for -0.5.
        var rounded = Math.Round(c.UnRoundedTotal, 0, MidpointRounding.AwayFromZero);
        c.RoundAmount = rounded - c.UnRoundedTotal;
        return c;
    }

    /// <summary>
    /// A node counts as active only if it and every ancestor reachable through Parent are active.
    /// The walk stops at the first parent that is not an ICalculation.
    /// </summary>
    public static bool ActiveNow(this ICalculation calc, ILocator loc)
    {
        if (calc.IsActive)
        {
            var parent = calc.Parent(loc) as ICalculation;
            return parent == null || parent.ActiveNow(loc);
        }
        return false;
    }
    /// <summary>
    /// Groups repair totalquan themselves: a zero quan clears it, and a nonzero quan over a zero
    /// total recomputes it. Otherwise they recompute only when full is set. Parts refresh only when
    /// full is set.
    /// </summary>
    public static async Task VerifyQuantity(this ICalculation calc, ILocator loc, bool full = false)
    {
        if (calc is IBaseGroup group)
        {
            if (group.quan == 0 && group.totalquan != 0)
            {
                group.totalquan = 0;
            }
            else if (group.quan != 0 && group.totalquan == 0)
            {
                await group.UpdateTotalQuan(loc);
            }
            else if (full)
            {
                await group.UpdateTotalQuan(loc);
            }
        }
        else if (calc is IBasePart part)
        {
            if (full)
            {
                await part.UpdateFullCalculation(loc);
            }
        }
    }
    /// <summary>
    /// Returns the direct parts followed by the parts of each child group, gathered recursively
    /// through that group's AllParts.
    /// </summary>
    public static IEnumerable<basePart> AllParts(this ICalculation calc, ILocator loc)
    {
        var parts = calc.Parts(loc);
        var groupParts = calc.Groups(loc).SelectMany(g => g.AllParts(loc));
        return parts.Concat(groupParts);
    }
    public static IEnumerable<bidPart> AllParts(this IBidItem calc, ILocator loc)
    {
        using var parts = calc.Parts(loc);
        using var groups = calc.Groups(loc);
        // ToList runs while both sets are still undisposed, since the using declarations dispose
        // them when the method returns.
        return parts.Concat(groups.SelectMany(g => g.AllParts(loc))).ToList();
    }
    public static IEnumerable<sovPart> AllParts(this ISOV calc, ILocator loc)
    {
        var parts = calc.Parts(loc);
        var groupParts = calc.Groups(loc).SelectMany(g => g.AllParts(loc));
        return parts.Concat(groupParts);
    }
    public static async Task<BidCalculation> OldRecalculateAsync(this ICalculationVM calc, bool full = false) => await calc.OldRecalculateAsync(calc.Locator, full);
    /// <summary>
    /// Nests and links return early without a quantity check. For other nodes, quantities are
    /// verified before the children are recursed with the same full flag. The credit sign flip runs
    /// before the price type and rounding are applied. UpdateJobType runs only after Calculation
    /// has been assigned.
    /// </summary>
    public static async Task<BidCalculation> OldRecalculateAsync(this ICalculation calc, ILocator loc, bool full = false)
    {
        if (calc is ICalcNest nest)
        {
            return nest.Recalculate(loc);
        }
        if (calc is IBaseLink link)
        {
            return link.Recalculate(loc);
        }

        await calc.VerifyQuantity(loc, full);

        BidCalculation cal = new();
        cal += await calc.OldRecalculateChildrenAsync(loc, full);
        var sum = calc.GetSummary(loc);
        cal += sum;
        
        if (calc is IMaybeCredit { IsCredit: true } && cal.Total > 0.0M)
        {
            cal *= -1;
        }

        if (calc is IBasePrice price)
        {
            if (price.PriceType is { } priceType)
            {
                cal *= priceType;
            }
            if (price.RoundPrice)
            {
                cal.Round();
            }
        }
        calc.Calculation = cal;
        
        if (calc is IBasePrice basePrice)
        {
            basePrice.UpdateJobType(loc);
        }
        
        return cal;
    }
    /// <summary>
    /// Recalculates this node's whole subtree, then refreshes only the ancestors from stored child
    /// totals, without recursing into siblings.
    /// </summary>
    public static BidCalculation FastRecalculate(this ICalculation calc, ILocator loc)
    {
        calc.Recalculate(loc);
        calc.FastRecalculateUp(loc);
        return calc.Calculation;
    }
    /// <summary>
    /// Each ancestor is re-summed, then given its own summary, credit flip and rounding, and
    /// stored. The recursion ends at the first parent that is not an ICalculation.
    /// </summary>
    public static void FastRecalculateUp(this ICalculation calc, ILocator loc)
    {
        if (calc.Parent(loc) is ICalculation par)
        {
            var cal = par.ReAddCalculations(loc);
            cal += par.GetSummary(loc);
            
            if (par is IMaybeCredit { IsCredit: true } && cal.Total > 0.0M)
            {
                cal *= -1;
            }

            if (par is IBasePrice { RoundPrice: true } price)
            {
                cal.Round();
            }
            par.Calculation = cal;
            par.FastRecalculateUp(loc);
        }
    }
    /// <summary>
    /// Sums the children's stored Calculation without recomputing them. It skips inactive children
    /// and, under a bid, prices excluded from the base. Children that round prices are rounded
    /// before they are added.
    /// </summary>
    private static BidCalculation ReAddCalculations(this ICalculation calc, ILocator loc)
    {
        var children = calc.CalcChildren(loc);
        BidCalculation cal = new();
        for (var index = 0; index < children.Count; index++)
        {
            var child = children[index];
            var calculation = child.Calculation;
            if (!child.IsActive) continue;
            if (calc is IBid)
            {
                if (child is IBidPrice { IncludeInBase: false }) continue;
            }
            if (child is IRoundPrice { RoundPrice: true })
            {
                calculation.Round();
            }
            cal += calculation;
        }
        if (calc is IBaseGroup group)
        {
            group.childFieldHours = cal.FieldTotalHours;
            group.childShopHours = cal.ShopTotalHours;
        }
        // The set comes from CalcChildren, and this method disposes it.
        children.Dispose();
        return cal;
    }
    /// <summary>
    /// Any exception is passed to the error service. The sum gathered up to that point is still
    /// returned.
    /// </summary>
    public static BidCalculation RecalculateChildren(this ICalculation calc, ILocator loc)
    {
        BidCalculation cal = new();
        try
        {
            if (calc != null)
            {
                var children = calc.CalcChildren(loc);
                for (var index = 0; index < children.Count; index++)
                {
                    var child = children[index];
                    // Rates and quantities are pushed down before the child recalculates, so the
                    // child's own totals use the parent's values.
                    child.UpdateRates(calc);
                    child.SyncChildQuantities(calc, loc);
                    var calculation = child.Recalculate(loc);
                    // Inactive children are still recalculated, so their stored Calculation stays
                    // current, but they add nothing to the parent's total.
                    if (!child.IsActive)
                    {
                        continue;
                    }
                    if (calc is IBid)
                    {
                        if (child is IBidPrice { IncludeInBase: false }) continue;
                    }
                    if (child is IRoundPrice { RoundPrice: true })
                    {
                        calculation.Round();
                    }
                    cal += calculation;
                }
                if (calc is IBaseGroup group)
                {
                    group.childFieldHours = cal.FieldTotalHours;
                    group.childShopHours = cal.ShopTotalHours;
                }
                children.Dispose();
            }
        }
        catch (Exception e)
        {
            ErrorServiceFactory.Current.SendAsync(e);
        }
        return cal;
    }
    /// <summary>
    /// Child groups refresh totalquan from TotalQuan. An editable part under a group takes quan =
    /// group totalquan × quanPer; for example, a totalquan of 4 and a quanPer of 3 give 12.
    /// </summary>
    private static void SyncChildQuantities(this ICalculation child, ICalculation parent, ILocator loc)
    {
        if (child is IBaseGroup childGroup)
        {
            childGroup.totalquan = childGroup.TotalQuan(loc);
            return;
        }

        if (child is not IBasePart part) return;
        if (!part.IsEditable) return;
        if (parent is not IBaseGroup parentGroup) return;

        var calculatedQty = parentGroup.totalquan * part.quanPer;
        if (part.quan != calculatedQty)
        {
            var oldQty = part.quan;
            var oldCalcCost = part.CalcCost;
            // CalcCost is forced true while quan is assigned, and the finally block restores the
            // old value even if the setter throws.
            part.CalcCost = true;
            try
            {
                part.quan = calculatedQty;
            }
            finally
            {
                part.CalcCost = oldCalcCost;
            }
            if (part is IManualSubtotal manualSubtotal)
            {
                manualSubtotal.manualSubtotal = false;
            }
            // Square feet and weight scale by the quantity ratio unless the weight is manual. For
            // example, going from 6 to 12 doubles a weight of 50 to 100. The oldQty > 0 check
            // keeps the ratio from dividing by zero.
            if (!part.manualWeight && oldQty > 0)
            {
                var ratio = (decimal)calculatedQty / (decimal)oldQty;
                if (part.squarefeet is > 0)
                {
                    part.squarefeet = part.squarefeet.Value * ratio;
                }
                if (part.weight > 0)
                {
                    part.weight = part.weight * ratio;
                }
            }
        }
        // These steps run for every editable part under a group, whether or not its quantity
        // changed.
        part.UpdateShopHours(part.minPer);
        part.UpdateFieldHours(part.fieldMinPer);
        part.UpdateGalvTotal(loc);
        part.CalculateTotalCost();
    }
    /// <summary>
    /// The children are recursed asynchronously with the full flag, without the quantity sync that
    /// RecalculateChildren does. The using declaration disposes the child set.
    /// </summary>
    public static async Task<BidCalculation> OldRecalculateChildrenAsync(this ICalculation calc, ILocator loc, bool full)
    {
        BidCalculation calculation = new();
        try
        {
            if (calc != null)
            {
                using var children = calc.CalcChildren(loc);
                for (var index = 0; index < children.Count; index++)
                {
                    var child = children[index];
                    child.UpdateRates(calc);
                    var cal = await child.OldRecalculateAsync(loc, full);
                    if (!child.IsActive)
                    {
                        continue;
                    }
                    if (calc is IBid)
                    {
                        if (child is IBidPrice { IncludeInBase: false }) continue;
                    }
                    if (child is IRoundPrice { RoundPrice: true })
                    {
                        cal.Round();
                    }
                    calculation += cal;
                }
                if (calc is IBaseGroup group)
                {
                    group.childFieldHours = calculation.FieldTotalHours;
                    group.childShopHours = calculation.ShopTotalHours;
                }
            }
        }
        catch (Exception e)
        {
            await ErrorServiceFactory.Current.SendAsync(e);
        }
        return calculation;
    }
    public static void RedoCalculation(this ICalculation calc, ILocator loc) => calc.FastRecalculate(loc);
    public static void CaclulateUp(this ICalculation calc, ILocator loc) => calc.FastRecalculateUp(loc);
    /// <summary>
    /// A node with useDifferentRates uses its own rates. Otherwise it inherits the resolved rates
    /// of its nearest ICalculation parent. A root falls back to its own rates, then to a new
    /// BidRates, so the result is never null.
    /// </summary>
    public static BidRates GetRates(this ICalculation calc, ILocator loc)
    {
        if (calc == null)
        {
            return new BidRates();
        }
        var rates = calc.Rates;
        if (rates is { useDifferentRates: true })
        {
            return rates;
        }

        if (calc.Parent(loc) is ICalculation parent)
        {
            return ProcessRates(parent.GetRates(loc));
        }
        return ProcessRates(null);

        BidRates ProcessRates(BidRates rates)
        {
            return rates ?? calc.Rates ?? new BidRates();
        }
    }
    /// <summary>
    /// Parts and groups each add their contribution. A node that is neither gets an empty summary.
    /// </summary>
    public static RecalcSummary Summary(this ICalculation calc, BidRates rates, ILocator loc)
    {
        RecalcSummary sum = new();
        if (calc is IBasePart part)
        {
            part.ProcessSummary(sum, rates, loc);
        }
        if (calc is IBaseGroup group)
        {
            group.ProcessSummary(sum, rates, loc);
        }
        return sum;
    }
    /// <summary>
    /// Lists the caches that can hold a node's children. Prices and groups can hold parts, groups,
    /// nests and links. A bid holds prices.
    /// </summary>
    public static List<ITypeCache> CalcChildrenCaches(this IBidItem calc, ILocator loc)
    {
        List<ITypeCache> calcs = [];
        if (calc is IBidPrice or IBidGroup)
        {
            calcs.Add(loc.Cache<bidPart>());
            calcs.Add(loc.Cache<bidGroup>());
            calcs.Add(loc.Cache<bidNest>());
            calcs.Add(loc.Cache<bidItemLink>());
        }
        if (calc is IBid)
        {
            calcs.Add(loc.Cache<bidPrice>());
        }
        return calcs;
    }
    /// <summary>
    /// The same idea holds on the SOV side: a job holds jobSOV entries, and a jobSOV holds SOV
    /// prices.
    /// </summary>
    public static List<ITypeCache> CalcChildrenCaches(this ISOV calc, ILocator loc)
    {
        List<ITypeCache> calcs = [];
        if (calc is ISOVPrice or ISOVGroup)
        {
            calcs.Add(loc.Cache<sovPart>());
            calcs.Add(loc.Cache<sovGroup>());
            calcs.Add(loc.Cache<sovNest>());
            calcs.Add(loc.Cache<sovLink>());
        }
        if (calc is IJob)
        {
            calcs.Add(loc.Cache<jobSOV>());
        }
        if (calc is IJobSOV)
        {
            calcs.Add(loc.Cache<sovPrice>());
        }
        return calcs;
    }
    /// <summary>
    /// Merges the child caches into one live set. AutoRefresh on parentId lets items that change
    /// parent enter or leave the filter. When there are no caches or the transform gives null, the
    /// result is an empty set. Callers dispose the result.
    /// </summary>
    public static DocumentSet<ICalculation> CalcChildren(this ICalculation calc, ILocator loc)
    {
        List<ITypeCache> caches = [];
        if (calc is IBidItem bidCalc)
        {
            caches.AddRange(bidCalc.CalcChildrenCaches(loc));
        }
        else if (calc is ISOV sovCalc)
        {
            caches.AddRange(sovCalc.CalcChildrenCaches(loc));
        }

        if (caches.Count > 0)
        {
            var result = loc.CacheTransform<ICalculation>(caches.ToArray());
            if (result != null)
                return result
                    .AutoRefresh(i => i.parentId)
                    .Filter(i => i.parentId == calc.Id)
                    .DocumentSet();
        }
        return DocumentSet<ICalculation>.Empty();
    }
    /// <summary>
    /// A single-type version that watches one cache under the same parentId filter.
    /// </summary>
    public static DocumentSet<T> CalcChildren<T>(this ICalculation calc, ILocator loc) where T : class, ICalculation =>
        loc.Cache<T>()
            .Connect()
            .DynamicSet()
            .AutoRefresh(i => i.parentId)
            .Filter(i => i.parentId == calc.Id)
            .DocumentSet();
    public static IEnumerable<basePart> Parts(this ICalculationVM calc)
    {
        using var docs = calc.CalcChildren(calc.Locator);
        return docs.OfType<basePart>().ToList();
    }
    /// <summary>
    /// The snapshot is taken with ToList before the child set is disposed.
    /// </summary>
    public static IEnumerable<basePart> Parts(this ICalculation calc, ILocator loc)
    {
        using var docs = calc.CalcChildren(loc);
        return docs.OfType<basePart>().ToList();
    }
    public static IEnumerable<sovPart> Parts(this ISOV calc, ILocator loc)
    {
        using var docs = calc.CalcChildren(loc);
        return docs.OfType<sovPart>().ToList();
    }
    public static IEnumerable<baseGroup> Groups(this ICalculation calc, ILocator loc)
    {
        using var docs = calc.CalcChildren(loc);
        var list = docs.OfType<baseGroup>().ToList();
        return list;
    }
    public static IEnumerable<sovGroup> Groups(this ISOV calc, ILocator loc)
    {
        using var docs = calc.CalcChildren(loc);
        var list = docs.OfType<sovGroup>().ToList();
        return list;
    }
    /// <summary>
    /// An inactive nest stores and returns a zero calculation. An active one adds each result's FOB
    /// and install material and weight into the nested fields.
    /// </summary>
    public static BidCalculation Recalculate(this ICalcNest nest)
    {
        BidCalculation cal = new();
        if (nest.IsActive)
        {
            // Each result adds its price and weight to the nest's total.
            foreach (var mat in nest.Results)
            {
                cal.Fob.NestedMaterial += mat.FobPrice();
                cal.Install.NestedMaterial += mat.InstallPrice();

                cal.Fob.NestedWeight += mat.FobWeight();
                cal.Install.NestedWeight += mat.InstallWeight();
            }
        }
        nest.Calculation = cal;
        return cal;
    }
    /// <summary>
    /// The linked item, looked up by linkId, is recalculated and scaled by multiplier; a multiplier
    /// of 3 triples its totals. An inactive link, or a missing item, scales a new empty calculation
    /// instead.
    /// </summary>
    public static BidCalculation Recalculate(this IBaseLink link, ILocator loc)
    {
        var cal = link.IsActive ? link.GetLinkedItem(loc)?.Recalculate(loc) ?? new BidCalculation() : new BidCalculation();
        link.Calculation = cal * link.multiplier;
        return link.Calculation;
    }

    public static ICalculation GetLinkedItem(this IBaseLink link, ILocator loc) => loc.CacheItem(link.linkId) as ICalculation;
    /// <summary>
    /// The resolved shop and field hours are multiplied by totalquan before they are added. For
    /// example, 2 shop hours with a totalquan of 5 add 10 hours of the resolved type.
    /// </summary>
    public static void ProcessSummary(this IBaseGroup grp, RecalcSummary sum, BidRates rates, ILocator loc)
    {
        sum.IsFob = grp.IsFob(loc);
        (decimal shopHours, HoursType shopType) = grp.ResolveShopHours();
        (decimal fieldHours, HoursType fieldType) = grp.ResolveFieldHours();
        sum.AddShopHours(shopHours * grp.totalquan, shopType, rates);
        sum.AddFieldHours(fieldHours * grp.totalquan, fieldType, rates);
    }
}
