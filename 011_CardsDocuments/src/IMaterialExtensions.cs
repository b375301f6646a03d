/*
 * Extension methods that price, weigh and size a material line. Cost comes from the line's cost
 * designation applied to its quantity, length, weight or area. CalculateCostPer runs that same
 * formula in reverse, which lets TransferDesig switch designation while keeping the total. Weight
 * and square feet come from an msize looked up through IMTypeMSizeCache, and UpdateWeightSf sets
 * square feet before weight because the SF weight case reads them. The UpdateWeightSFCost entry
 * points look up the msize only when type and size are both non-empty, then pass the result,
 * possibly null, to UpdateWeightSfCost.
 */
using JetBrains.Annotations;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[PublicAPI]
public static class IMaterialExtensions
{
    /// <summary>
    /// Prices with the line's own designation but a rate the caller chooses; CalculateCostPer
    /// passes 1 here to get the multiplier for one unit of rate.
    /// </summary>
    public static decimal CalculateCost(this IMaterial mat, decimal per)
        => mat.CalculateTotalCost(mat.costdesig, per);

    /// <summary>
    /// Example: FT with quan 4, length 10 ft and costper 2.5 gives 4 × 10 × 2.5 = 100, and CWT with
    /// weight 500 and costper 30 gives 500 × 0.30 = 150. LOT ignores quantity, a missing
    /// square-feet value counts as zero, and an unlisted designation prices at zero.
    /// </summary>
    public static decimal CalculateTotalCost(this IMaterial mat, costdesig costdesig, decimal costper) =>
        costdesig switch
        {
            costdesig.EA => mat.quan * costper,
            costdesig.FT => mat.quan * (Calteto.Tools.Length.New(mat.length).DecimalFeet *
                            costper),
            costdesig.LB => mat.weight * costper,
            costdesig.LOT => costper,
            costdesig.SF => (mat.squarefeet ?? 0.0m) * costper,
            costdesig.CWT => mat.weight * (costper / 100.0m),
            costdesig.CFT => mat.quan * (Calteto.Tools.Length.New(mat.length).DecimalFeet * (costper / 100.0m)),
            costdesig.C => mat.quan * (costper / 100.0m),
            _ => 0.0m
        };

    public static string? GetId(this IMaterial mat)
    {
        // Documents supply their Id directly; other materials fall back to a property named Id,
        // and a value that is not a string yields null.
        if (mat is IDocument d) return d.Id;
        return mat.GetProperty("Id") as string;
    }

    public static string? GetMark(this IMaterial mat)
    {
        return mat.GetProperty("mark") as string;
    }

    public static void CalculateTotalCost(this IMaterial mat)
    {
        // Ancillary lines may be priced on hours rather than quantity, so they take a separate
        // path.
        if (mat.IsAncillary)
        {
            CalculateAncillaryTotalCost(mat);
            return;
        }

        var amt = CalculateCost(mat, mat.costper).RoundTo(2);
        mat.SetTotalCost(amt);
    }

    public static void CalculateAncillaryTotalCost(this IMaterial p)
    {
        // Field labor is checked first and prices field hours, shop labor prices shop hours, and
        // any other ancillary line is priced like ordinary material.
        if (p.IsFieldLabor)
        {
            var cost = p.fieldhours * p.costper;
            p.SetTotalCost (cost.RoundTo(2));
        }
        else if(p.IsShopLabor)
        {
            var cost = p.hours * p.costper;
            p.SetTotalCost (cost.RoundTo(2));
        }
        else
        {
            var amt = CalculateCost(p, p.costper).RoundTo(2);
            p.SetTotalCost (amt);
        }
    }

    /// <summary>
    /// Sets the desig and adjusts the costper so that the totalcost stays the same.
    /// </summary>
    public static void TransferDesig(this IMaterial mat, costdesig desig)
    {
        // Order matters: the total is fixed under the old designation, the designation then
        // changes, and the rate is solved back from that total.
        mat.CalculateTotalCost();
        mat.SetCostDesig(desig);
        mat.CalculateCostPer();
    }

    public static async Task ValidateSize(this IMaterial mat, IMTypeMSizeCache cache)
    {
        // Ancillary lines skip the size check and have their errors cleared instead.
        if (AncillaryFieldsExtensions.IsAncillary(mat))
        {
            mat.ClearErrors();
            return;
        }

        await cache.ValidateSize(mat);
    }

    /// <summary>
    /// Sets the new costper but keep the totalcost the same.
    /// </summary>
    public static void CalculateCostPer(this IMaterial mat)
    {
        // The cost at a rate of 1 is the divisor. With FT, quan 4 and 10 ft it is 40, so a total
        // of 100 gives a rate of 2.5. A zero divisor is replaced by 1, so the rate then equals the
        // total.
        var pertm = CalculateCost(mat, 1.0m);
        if (pertm == 0) pertm = 1.0m;
        var per = (mat.totalcost / pertm).RoundTo(MaterialMoney.CostPerDecimals);
        mat.SetCostPer(per);
    }

    public static async Task UpdateWeightSf(this IEnumerable<IMaterial> mat,
        IMTypeMSizeCache cache)
    {
        // Items are awaited one at a time, not concurrently.
        foreach (var item in mat)
        {
            await UpdateWeightSf(item, cache);
        }
    }

    public static materialKey Key(this IMaterial mat)
    {
        // Type is upper-cased and size lower-cased so that keys match regardless of case; null
        // parts become empty strings.
        if (mat == null) return new materialKey("", "");
        var key = new materialKey(mat.type?.ToUpper() ?? "", mat.size?.ToLower() ?? "");
        return key;
    }

    public static materialFullKey FullKey(this IMaterial mat)
    {
        if (mat == null) return new materialFullKey("", "", "");
        // Stored ids take precedence over the typed text; the text fallback is normalized as in
        // Key and may end up null.
        var mtyp = mat.mtypeId ?? mat.type?.ToUpper().TrimNull();
        var size = mat.msizeId ?? mat.size?.ToLower().TrimNull();
        var key = new materialFullKey(mtyp!, size!, mat.grade?.ToUpper().TrimNull()!);
        return key;
    }

    public static async Task<msize?> FindMSizeAsync(this IMaterial mat, IMTypeMSizeCache cache)
    {
        return await cache.FindMSize(mat);
    }
    public static async Task UpdateWeightSf(this IMaterial mat,
        IMTypeMSizeCache cache)
    {
        // When no size matches, the line's weight and square feet are left untouched.
        var dims = await FindMSizeAsync(mat, cache);
        if (dims != null)
            UpdateWeightSf(mat, dims);
    }

    public static async Task UpdateWeightSf(this IMaterial mat,
        ILocator loc)
    {
        var cache = loc.Resolve<IMTypeMSizeCache>();
        await UpdateWeightSf(mat, cache);
    }

    public static void UpdateWeightSf(this IMaterial mat, msize ms)
    {
        // Square feet are set first because the SF weight case reads them.
        mat.CalculateSF(ms);
        mat.CalculateWeight(ms);
    }

    //A material with a weightPer gets quan * weightPer first; a manual weight is then left as it is.
    //Otherwise the semantics of a MSize.WeightDesig are:
    //EA: weight is equal to quan * MSize.WeightPer.
    //FT: weight is equal to quan * mat Length in decimal feet * MSize.WeightPer.
    //LOT: weight is equal to the MSize.WeightPer.
    //SF: weight is equal to the square feet * MSize.WeightPer.
    //PL: weight is calculated from the plate dimensions.
    public static bool CalculateWeight(this IMaterial mat, msize t)
    {
        if (mat != null && t != null)
        {
            if (mat.weightPer > 0)
                mat.weight = mat.quan * mat.weightPer;
            if (mat.manualWeight) return true;
            var f = t.weightPer;
            var weightdesig = t.weightDesig;
            var ft = Calteto.Tools.Length.New(mat.length).DecimalFeet;
            switch (weightdesig)
            {
            case weightdesig.EA:
                mat.weight = mat.quan * f;
                break;
            case weightdesig.FT:
                mat.weight = mat.quan * ft * f;
                break;
            case weightdesig.LOT:
                mat.weight = t.weightPer;
                break;
            case weightdesig.SF:
                // squarefeet already includes quan through SetSquareFeet, so it is not multiplied
                // by quantity again.
                var sf = mat.squarefeet ?? mat.CalculateSF(t);
                mat.weight = sf * f;
                break;
            case weightdesig.PL:
                mat.weight = CalculatePLWeight(mat);
                break;
            }

            return true;
        }

        // Without an msize the weight is zeroed, and false tells the caller that nothing was
        // calculated.
        if (mat != null) mat.weight = 0.0m;
        return false;
    }

    public static async Task ConditionalValidation(this IMaterial mat,
        ILocator loc)
    {
        await mat.IMaterialConditionalValidation(loc);
    }

    /// <summary>
    /// Calculates the weight of plate from its dimensions:
    /// quan x thickness x width (inches) x 3.4 x length (feet).
    /// </summary>
    private static decimal CalculatePLWeight(IMaterial mat)
    {
        // The size text is split on x, X or *; a single part cannot describe a plate, so the
        // weight is zero.
        var szs = mat.size.Split('x', 'X', '*');
        if (szs.Length > 1)
        {
            var thick = 1.0m;
            var ln = Calteto.Tools.Length.New(mat.length);
            var dims = new List<decimal>();
            foreach (var item in szs)
                if (item.IndexOf("GA", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    var gaThick = GetGaugeThickness(item);
                    dims.Add(gaThick);
                }
                else if (Calteto.Tools.Length.TryParse(item, out var len))
                {
                    var l = len.DecimalInches;
                    dims.Add(l);
                }

            // Dimensions are sorted so that the smallest is taken as the thickness and multiplied
            // by the sum of the rest. For example, parts read as 0.5 and 48 inches, with quan 2
            // and 10 ft, give 0.5 × 48 × 3.4 × 2 × 10 = 1632.
            var q = new Queue<decimal>(dims.OrderBy(d => d));
            var a = q.Dequeue();
            thick = a * q.Sum();
            var wt = mat.quan * thick * 3.4m * ln.DecimalFeet;
            return wt;
        }

        return 0.0m;
    }

    private static decimal GetGaugeThickness(string size)
    {
        var strInd = size.IndexOf("GA", StringComparison.OrdinalIgnoreCase);
        // The digits before GA select the entry, so 10GA gives 0.1345; a non-numeric prefix or a
        // gauge outside 3 to 36 gives 0.
        if (int.TryParse(size[..strInd], out var res))
            return LookupGauge(res);
        return 0.0m;
    }

    private static decimal LookupGauge(int res) => res switch
    {
        3 => 0.2397m,
        4 => 0.2242m,
        5 => 0.2092m,
        6 => 0.1943m,
        7 => 0.1793m,
        8 => 0.1644m,
        9 => 0.1495m,
        10 => 0.1345m,
        11 => 0.1196m,
        12 => 0.1046m,
        13 => 0.0897m,
        14 => 0.0747m,
        15 => 0.0673m,
        16 => 0.0598m,
        17 => 0.0538m,
        18 => 0.0478m,
        19 => 0.0418m,
        20 => 0.0359m,
        21 => 0.0329m,
        22 => 0.0299m,
        23 => 0.0269m,
        24 => 0.0239m,
        25 => 0.0209m,
        26 => 0.0179m,
        27 => 0.0164m,
        28 => 0.0149m,
        29 => 0.0135m,
        30 => 0.012m,
        31 => 0.0105m,
        32 => 0.0097m,
        33 => 0.009m,
        34 => 0.0082m,
        35 => 0.0075m,
        36 => 0.0067m,
        _ => 0.0m
    };

    /// <summary>
    /// The cache is resolved from loc.Current only when type and size are both set, because the
    /// delegate is invoked only in that case.
    /// </summary>
    public static Task UpdateWeightSFCostAsync(this IMaterial item, ILocator loc) =>
        UpdateWeightSFCostCore(item, () => loc.Current.Resolve<IMTypeMSizeCache>(), loc);

    public static Task UpdateWeightSFCostAsync(this IMaterial item, IMTypeMSizeCache sizeCache, ILocator loc) =>
        UpdateWeightSFCostCore(item, () => sizeCache, loc);

    /// <summary>
    /// IPartDef materials throw here instead of taking the update path that has no locator.
    /// </summary>
    public static Task UpdateWeightSFCostAsync(this IMaterial item, IMTypeMSizeCache sizeCache) =>
        item is IPartDef
            ? throw new ArgumentException("A material with parts needs the ILocator overload.", nameof(item))
            : UpdateWeightSFCostCore(item, () => sizeCache, null);

    private static async Task UpdateWeightSFCostCore(IMaterial item, Func<IMTypeMSizeCache> sizeCache, ILocator? loc)
    {
        var type = item.type;
        var size = item.size;

        msize? ms = null;
        // With type or size empty, no lookup is made and the cost update still runs with a null
        // size.
        if (type.NotEmpty() && size.NotEmpty())
        {
            ms = await item.FindMSizeAsync(sizeCache.Invoke());
        }

        if (loc == null)
        {
            item.UpdateWeightSfCost(ms);
        }
        else
        {
            item.UpdateWeightSfCost(ms, loc);
        }
    }

    /// <summary>
    /// Same flow as UpdateWeightSFCostCore, with the cache always taken from loc.Current.
    /// </summary>
    public static async Task UpdateWeightSFCost(this IMaterial item, ILocator loc)
    {
        var type = item.type;
        var size = item.size;

        if (type.NotEmpty() && size.NotEmpty())
        {
            var cache = loc.Current.Resolve<IMTypeMSizeCache>();
            var ms = await item.FindMSizeAsync(cache);
            item.UpdateWeightSfCost(ms, loc);
        }
        else
        {
            item.UpdateWeightSfCost(null, loc);
        }
    }

    public static decimal CalculateSF(this IMaterial mat, [NotNull] msize t)
    {
        // For SF sizes the area is the parsed width times the length; other sizes convert length
        // through SFperLF. Either way, SetSquareFeet multiplies by quan.
        if (t != null)
            if (t.weightDesig == weightdesig.SF)
            {
                var su = new SFMaterial(mat.size);
                var ln = Calteto.Tools.Length.New(mat.length);
                mat.SetSquareFeet((su.width * ln).DecimalFeet);
                return mat.squarefeet ?? 0.0m;
            }
            else
            {
                var ft = Calteto.Tools.Length.New(mat.length).DecimalFeet;
                mat.SetSquareFeet(t.SFperLF * ft);
                return mat.squarefeet ?? 0.0m;
            }

        // A null size clears the stored area.
        mat.squarefeet = null;
        return 0.0m;
    }

    private static void SetSquareFeet(this IMaterial mat, decimal value)
    {
        // Non-positive areas are stored as null rather than zero. For example, 2.5 SF per piece at
        // quan 3 stores 7.50.
        if (value <= 0.0m)
        {
            mat.squarefeet = null;
            return;
        }

        //round to 1/100th of a square foot. 1/100 SF is about an inch by 1/8",
        // or the width of a string of 12 paper clips (4 9/64")
        mat.squarefeet = (mat.quan * value).RoundTo(2);
    }
}
