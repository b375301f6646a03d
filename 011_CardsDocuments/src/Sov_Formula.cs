/*
 * Evaluates a stored NCalc formula text into a number. Calculate either takes a ready SOV_Globals
 * or builds one from a BidCalculation. EvaluateFormula then passes every public field and every
 * readable, non-indexed property of SOV_Globals to the expression as a parameter under its own
 * name. It evaluates the expression and converts the result to a double, which Calculate stores in
 * value. Any failure is swallowed, and value keeps whatever it held before.
 */
using System;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Tools;
using System.Data;
using System.Globalization;
using System.Reflection;
using NCalc;

namespace Cards.Documents;
public class SOV_Formula : SubDocument
{
    public double sortNumber { get; set; } = 0;
    public string formula { get; set; }
    public double value { get; set; } = 0;

    /// <summary>
    /// Runs synchronously and returns a completed task; a null or malformed formula, or any
    /// evaluation error, leaves the previous value in place.
    /// </summary>
    public Task Calculate(SOV_Globals g)
    {
        try
        {
            value = EvaluateFormula(formula, g);
        }
        catch { }
        return Task.CompletedTask;
    }

    /// <summary>
    /// If c or c.Fob is null, the SOV_Globals constructor throws, and that exception is swallowed
    /// here too.
    /// </summary>
    public Task Calculate(BidCalculation c)
    {
        try
        {
            var g = new SOV_Globals(c);
            value = EvaluateFormula(formula, g);
        }
        catch { }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A formula must name its parameters exactly as the members are named, for example F16 * 0.1
    /// or TAX + E19; the derived T, DP and TAX reach the expression through the property loop.
    /// </summary>
    static double EvaluateFormula(string expressionText, SOV_Globals globals)
{
    var expr = new Expression(expressionText);

    // Enumerate ALL public fields
    foreach (var f in typeof(SOV_Globals).GetFields(BindingFlags.Public | BindingFlags.Instance))
        expr.Parameters[f.Name] = f.GetValue(globals);

    // Enumerate ALL public properties
    foreach (var p in typeof(SOV_Globals).GetProperties(BindingFlags.Public | BindingFlags.Instance))
    {
        if (!p.CanRead) continue;
        // Indexers are skipped because calling GetValue without index arguments would throw.
        if (p.GetIndexParameters().Length > 0) continue;

        expr.Parameters[p.Name] = p.GetValue(globals);
    }
    object result = expr.Evaluate();

    // Normalize to double
    switch (result)
    {
        case double d: return d;
        case float f: return f;
        case decimal dec: return Convert.ToDouble(dec, CultureInfo.InvariantCulture);
        case int i: return i;
        case long l: return l;
        default:
            // A bool result becomes 1 or 0 and a null result becomes 0; any other type that cannot
            // be converted throws, and the caller swallows it.
            return Convert.ToDouble(result, CultureInfo.InvariantCulture);
    }
}
}
public class SOV_Globals
{
    // FOB (F1..F19)
    public decimal F1, F2, F3, F4, F5, F6, F7, F8, F9, F10;
    public decimal F11, F12, F13, F14, F15, F16, F17, F18, F19;

    // Install (E1..E20)
    public decimal E1, E2, E3, E4, E5, E6, E7, E8, E9, E10;
    public decimal E11, E12, E13, E14, E15, E16, E17, E18, E19, E20;
    public SOV_Globals() { }
    public SOV_Globals(BidCalculation c)
    {
        F1 = c.Fob.Material;
        F2 = c.Fob.NestedMaterial;
        F3 = c.Fob.Galvanize;
        F4 = c.Fob.Misc;
        F5 = c.Fob.Painting;
        F6 = c.Fob.ShopCost;
        F7 = c.Fob.FieldCost;
        F8 = c.Fob.ManualDetailing;
        F9 = c.Fob.Sublet;
        F10 = c.Fob.Buyout;
        F11 = c.Fob.FieldTrips;
        F12 = c.Fob.Delivery;
        F13 = c.Fob.Crane;
        F14 = c.Fob.Rental;
        F15 = c.Fob.TravelSub;
        F16 = c.Fob.SubTotal;
        F17 = c.Fob.Profit;
        F18 = c.Fob.FobTax;
        F19 = c.Fob.FobTotal;
        E1 = c.Install.Material;
        E2 = c.Install.NestedMaterial;
        E3 = c.Install.Galvanize;
        E4 = c.Install.Misc;
        E5 = c.Install.Painting;
        E6 = c.Install.ShopCost;
        E7 = c.Install.FieldCost;
        E8 = c.Install.ManualDetailing;
        E9 = c.Install.Sublet;
        E10 = c.Install.Buyout;
        E11 = c.Install.FieldTrips;
        E12 = c.Install.Delivery;
        E13 = c.Install.Crane;
        E14 = c.Install.Rental;
        E15 = c.Install.TravelSub;
        E16 = c.Install.SubTotal;
        E17 = c.Install.Profit;
        E18 = c.Install.InstallTax;
        E19 = c.Install.InstallTotal;
        // E20 takes the bid's overall Total rather than an install figure, and T and DP both read
        // it.
        E20 = c.Total;

    }
    public decimal T => E20;
    public decimal DP => E20.RoundTo(2);
    /// <summary>
    /// TAX sums F18 and E18, which are filled from the two tax figures.
    /// </summary>
    public decimal TAX => F18 + E18;
}
