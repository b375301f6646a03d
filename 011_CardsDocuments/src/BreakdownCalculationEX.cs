/*
 * Turns calculation documents into a BreakdownCalculation tree for display. Breakdown fills one
 * node from helpers that switch on the concrete document type. It recurses through
 * BreakdownChildren into each calculation child. Info copies a bid's heading fields.
 */
using Calteto.Repository;
using Microsoft.Extensions.DependencyInjection;
using System.Text;
using Calteto.Documents;

namespace Cards.Documents;

public static class BreakdownCalculationEX
{
    public static BreakdownCalculation Breakdown(this ICalculation calc, ILocator loc)
    {
        return new()
        {
            Description = calc.BreakdownDescription(),
            Calculation = calc.Calculation,
            Quantity = calc.BreakdownQuantity(),
            Children = calc.BreakdownChildren(loc),
            IsActive = calc.IsActive,
            Notes = calc.BreakdownNotes(),
            Scope = calc.BreakdownScope(),
        };
    }

    public static BidInfo Info(this IBid b)
    {
        return new()
        {
            Number = b.number,
            Name = b.name,
            Address = b.address,
        };
    }

    /// <summary>
    /// Bids and jobs show number and name, prices their name, groups their mark, and parts a
    /// composed description; any other type gives an empty string.
    /// </summary>
    public static string BreakdownDescription(this ICalculation calc)
    {
        return calc switch
        {
            bid b => $"{b.number} - {b.name}",
            job j => $"{j.number} - {j.name}",
            basePrice b => $"{b.Name}",
            baseGroup b => $"{b.mark}",
            basePart p => p.BreakdownDescription(),
            _ => string.Empty,
        };

    }

    public static string BreakdownNotes(this ICalculation calc)
    {
        return calc switch
        {
            baseGroup b => b.notes,
            basePart p => p.notes,
            _ => string.Empty,
        };
    }

    public static string BreakdownScope(this ICalculation calc)
    {
        // With AutoCombineScope set, the item shows no scope of its own; otherwise its scope
        // markup is converted to HTML.
        if (calc.AutoCombineScope)
        {
            return string.Empty;
        }
        var r = ScopeMarkup.ToHtml(calc.Scope);

        return r;
    }

    /// <summary>
    /// Joins mark, type and size with a dash after the mark and a space between type and size. With
    /// mark A1, type W8 and size 10 the result is "A1 - W8 10"; without the type it is "A1 - 10";
    /// without the mark it is "W8 10".
    /// </summary>
    public static string BreakdownDescription(this IBasePart p)
    {
        var sb = new StringBuilder();
        bool addSpace = false;
        bool addDash = false;

        // Writes the pending dash once and returns true; returns null when no dash was pending,
        // which tells the size step to use a space instead.
        bool? Dash()
        {
            bool? r = null;
            if (addDash)
            {
                sb.Append(" - ");
                r = true;
            }
            addDash = false;

            return r;
        }

        void Space()
        {
            if (addSpace)
            {
                sb.Append(" ");
            }
        }
        if (p.mark.NotEmpty())
        {
            sb.Append(p.mark);
            addDash = true;
        }
        if (p.type.NotEmpty())
        {
            Dash();
            sb.Append(p.type);
            addSpace = true;
        }
        if (p.size.NotEmpty())
        {
            if (Dash() is null)
            {
                Space();
            }
            sb.Append(p.size);
            addSpace = true;

        }
        return sb.ToString();
    }

    /// <summary>
    /// Only groups (their total quantity) and parts have a quantity; every other type shows none.
    /// </summary>
    public static int? BreakdownQuantity(this ICalculation calc)
    {
        return calc switch
        {
            bid _ => null,
            job _ => null,
            basePrice _ => null,
            baseGroup g => g.totalquan,
            basePart p => p.quan,
            _ => null
        };
    }

    /// <summary>
    /// Runs lazily: children are fetched only when enumerated and copied to a list, and the source
    /// is disposed when enumeration ends. Each child is expanded recursively through Breakdown.
    /// </summary>
    public static IEnumerable<BreakdownCalculation> BreakdownChildren(this ICalculation calc, ILocator loc)
    {
        using var children = calc.CalcChildren(loc);
        var list = children.ToList();

        foreach (var c in list)
        {
            yield return c.Breakdown(loc);
        }
    }
}
