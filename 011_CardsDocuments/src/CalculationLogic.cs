/*
 * Drives recalculation of a calculation tree. Calculate only refreshes a material part, and does
 * so asynchronously. Recalculate sends nests and links to their own routines. For any other node,
 * it adds the recalculated children to the node's own summary, flips the sign of a positive
 * credit, rounds priced items and stores the result on the node.
 */
using Calteto.Repository;

namespace Cards.Documents;

public static class CalculationLogic
{
    public static async Task Calculate(this ICalculation calc, ILocator loc)
    {
        if (calc is IBasePart part)
        {
            await part.UpdateFullCalculation(loc);
        }
    }

    public static BidCalculation Recalculate(this ICalculation calc, ILocator loc)
    {
        if (calc is ICalcNest nest)
        {
            return nest.Recalculate();
        }
        if (calc is IBaseLink link)
        {
            return link.Recalculate(loc);
        }

        BidCalculation cal = new();
        cal += calc.RecalculateChildren(loc);
        var sum = calc.GetSummary(loc);
        cal += sum;
        
        // A credit with a positive total is negated, so 250 becomes -250; a credit already at or
        // below zero keeps its sign.
        if (calc is IMaybeCredit { IsCredit: true } && cal.Total > 0.0M)
        {
            cal *= -1;
        }

        if (calc is IBasePrice { RoundPrice: true })
        {
            cal.Round();
        }
        calc.Calculation = cal;
        return cal;
    }
    public static RecalcSummary GetSummary(this ICalculation calc, ILocator loc)
    {
        var rates = calc.GetRates(loc);
        var sum = calc.Summary(rates, loc);
        sum.AddAutoCosts(rates);
        return sum;
    }

    public static async Task UpdateFullCalculation(this IBasePart part, ILocator loc)
    {
        // Non-material parts are ignored. Ancillary parts only recompute their total cost and skip
        // the material refresh.
        if (part is not IMaterial mat) return;
        
        if (part.IsAncillary)
        {
            part.CalculateTotalCost();
        }
        else
        {
            await mat.UpdateFullCalculation(loc);
            part.UpdateCalculation(loc);
        }
    }
}
