/*
 * Extension helpers for bid pricing: they copy rate sets between calculations, make custom or
 * linked rate copies, sum or combine BidCalculation values, and resolve FOB, galvanized state and
 * galvanize rate by walking up the Parent(loc) chain. The non-forced rate copy skips any target
 * whose rates are marked useDifferentRates. The inherited lookups stop at the first item that
 * answers for itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Documents
{
    public static class BidCalculationEX
    {

        /// <summary>
        /// Copies the listed rates, percents and pricing flags from copyFrom onto copyTo.
        /// useDifferentRates is not copied, so the target keeps its own custom-rates marker. A null
        /// on either side does nothing.
        /// </summary>
        public static void UpdateRates(this IBidRates copyTo, IBidRates copyFrom)
        {
            var f = copyFrom;
            if (f == null || copyTo == null)
                return;

            copyTo.shopRate = f.shopRate;
            copyTo.shopOTRate = f.shopOTRate;
            copyTo.shopDTRate = f.shopDTRate;
            copyTo.fieldRate = f.fieldRate ;
            copyTo.fieldOTRate = f.fieldOTRate;
            copyTo.fieldDTRate = f.fieldDTRate;
            copyTo.fieldNightRate = f.fieldNightRate;
            copyTo.detailingPercent = f.detailingPercent ;
            copyTo.bondPercent = f.bondPercent;
            copyTo.detailingRate = f.detailingRate ;
            copyTo.taxRate = f.taxRate;
            copyTo.galvRate = f.galvRate;
            copyTo.profitPercent = f.profitPercent;
            copyTo.TaxInstallProfit = f.TaxInstallProfit;
            copyTo.ProfitOnTax = f.ProfitOnTax;
            copyTo.RoundPrice = f.RoundPrice;

        }

        public static void UpdateRates(this ICalculation copyTo, ICalculation copyFrom)
        {
            try
            {
                if (copyTo != null && copyFrom != null)
                {
                    // A null Rates makes this comparison false. So only a target whose rate set
                    // exists and is not marked for custom rates takes the source's values.
                    if (copyTo.Rates?.useDifferentRates == false)
                    {
                        copyTo.ForceUpdateRates(copyFrom);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to the error service instead of being thrown.
                ErrorServiceFactory.Current.SendAsync(ex);
            }
        }

        public static void ForceUpdateRates(this ICalculation copyTo, ICalculation copyFrom)
        {
            try
            {
                // Copies regardless of useDifferentRates. A null copyTo or copyFrom is caught and
                // reported below, while a null Rates on either side just makes the IBidRates copy
                // return without change.
                copyTo.Rates.UpdateRates(copyFrom.Rates);
            }
            catch (Exception ex)
            {
                ErrorServiceFactory.Current.SendAsync(ex);
            }
        }

        public static BidRates GetCustomRatesCopy(this IBidRates rates, IDocument parent, string property)
        {
            var r = new BidRates(parent,property);
            r.UpdateRates(rates);
            // Flagging the copy as custom keeps the non-forced UpdateRates from later overwriting
            // it with another calculation's rates.
            r.useDifferentRates = true;
            return r;
        }
        public static BidRates GetLinkedRates(this IBidRates rates)
        {
            return new LinkRates(rates);
        }

        /// <summary>
        /// Picks the rate source by type, in this order: a bid or base price copies its own rates,
        /// and a group or part copies the rates of its price found through loc, returning null when
        /// that price is missing. Any other item gets a fresh BidRates with nothing copied.
        /// </summary>
        public static BidRates CopyRates(this ICalculation item, IDocument parent, string property, ILocator loc)
        {
            if (item is IBid bid)
                return bid.GetCustomRatesCopy(parent, property);
            if (item is IBasePrice bp)
                return bp.GetCustomRatesCopy(parent, property);
            if (item is IBaseGroup g)
            {
                var price = g.Price(loc);
                if(price == null)
                    return null;
                return price.GetCustomRatesCopy(parent, property);
            }
            if (item is IBidPart part)
            {
                var price = part.Price(loc);
                if (price == null)
                    return null;
                return price.GetCustomRatesCopy(parent, property);
            }
            return new BidRates(parent,property);
        }
        public static BidCalculation Sum(this IEnumerable<BidCalculation> calcs, bidPrice alt)
        {
            var calc = new BidCalculation();
            foreach (var c in calcs)
                calc += c;
            return calc;
        }

        public static void UpdateAcceptedPrice(this IBid b, ILocator loc)
        {
            decimal p = b.Prices(loc).Where(a => a.PriceAccepted).Sum(a => a.price);
            b.AcceptedPrice = p.RoundTo(0);
        }

        public static BidCalculation Sum(this IEnumerable<BidCalculation> calcs)
        {
            // Starts from null rather than a new BidCalculation, so an empty sequence yields null,
            // unlike the overload above.
            BidCalculation calc = null;
            foreach (var c in calcs)
                calc += c;
            return calc;
        }

        public static BidCalculation Combine(this IEnumerable<BidCalculation> calcs)
        {
            BidCalculation calc = null;
            // Merges with the &= operator instead of +=; an empty sequence yields null.
            foreach (var c in calcs)
                calc &= c;
            return calc;
        }

        public static bool IsFob(this IFob bi, ILocator loc)
        {
            if (bi == null) return false;
            // An item's own fob flag wins. Otherwise the answer comes from the nearest IFob
            // parent, and a parent that is not IFob ends the walk with false.
            if (bi.fob) return true;

            if (bi.Parent(loc) is IFob parent)
                return parent.IsFob(loc);

            return false;
        }

        public static bool IsGalvanized(this IGalvanized p, ILocator loc)
        {
            switch(p.Galvanized)
            {
                case AUTO.YES:
                    return true;
                case AUTO.NO:
                    return false;
                // AUTO defers to the parent's setting, recursing until a YES or NO is found. No
                // IGalvanized parent means not galvanized.
                case AUTO.AUTO:
                    var par = (p.Parent(loc) as IGalvanized);
                    if (par == null)                   
                        return false;                    
                    return par.IsGalvanized(loc);
            }
            return false;
        }

        public static decimal GalvanizeRate(this IGalvanized item, ILocator loc)
        {
            // Precedence: the item's own custom rates, then the parent's galvanize rate, then the
            // item's own rates, then 0. For example, a child without custom rates whose parent has
            // custom rates with galvRate 0.35 gets 0.35, even if its own galvRate is 0.30.
            if(item is ICalculation calc)
            {
                if (calc.Rates?.useDifferentRates == true)
                    return calc.Rates.galvRate;
                if (item.Parent(loc) is IGalvanized i)
                    return i.GalvanizeRate(loc);
                if (calc.Rates != null)
                    return calc.Rates.galvRate;
            }
            else if (item != null && item.Parent(loc) is IGalvanized parent)
                return parent.GalvanizeRate(loc);
            return 0.0M;
        }

        public static void UpdateFOB(this NestedStock s, ILocator loc)
        {
            foreach (var p in s.Parts)
                p.UpdateFOB(loc);
        }

        public static void UpdateFOB(this NestingItem p, ILocator loc)
        {
            // An IFob material resolves its flag through its parent chain, and a plain material
            // supplies its own fob value. A missing material leaves p.fob unchanged.
            var mat = p.GetMaterial(loc);
            if (mat is IFob fob)
                p.fob = fob.IsFob(loc);
            else if (mat != null)
                p.fob = mat.fob;
        }
        public static IMaterial GetMaterial(this NestingItem p, ILocator loc)
        {
            // Looks the part up in the locator's cache by partId. An empty id, or a cached item
            // that is not an IMaterial, gives null.
            if (p.partId.NotEmpty())
            {
                if (loc.CacheItem(p.partId) is IMaterial i)
                    return i;
            }
            return null;
        }

    }
}
