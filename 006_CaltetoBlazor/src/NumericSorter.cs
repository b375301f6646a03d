/*
 * Provides string-aware comparers. NumericSorter and NumericComparer order two strings with a
 * logical string compare and otherwise defer to IComparable, while PhaseComparer sorts blank
 * strings to one end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calteto.Tools;

namespace Calteto.Blazor;

public class NumericSorter : IComparer
{
    public int Compare(object? x, object? y)
    {
        // stings have their own handling
        if (x is string sx && y is string sy)
            return StringLogicalComparer.Compare(sx, sy);
        else if (x is string || y is string)
        {
            // Only one side is a string, and the other side is passed as null.
            return StringLogicalComparer.Compare(x as string, y as string);
        }
        else if (x is IComparable xc)
        {
            // x decides the result, so the outcome depends on how x's type handles y's type.
            return xc.CompareTo(y);
        }
        else if (y is IComparable yc)
        {
            // The result is from y's view, so its sign is turned round to give x-versus-y.
            return -Math.Sign(yc.CompareTo(x));
        }
        else
        {
            // Default to string compare
            return StringLogicalComparer.Compare(x as string, y as string);
        }
    }
}
public class StringNumericComparer : IComparer<string>
{
    public virtual int Compare(string? x, string? y) => StringLogicalComparer.Compare(x, y);
}

/// <summary>
/// Example with the default of true: Compare("", "2") gives 1, which places the blank after "2".
/// With false, it gives -1.
/// </summary>
public class PhaseComparer : StringNumericComparer
{
    private bool orderEmptyPhaseLast;
    public PhaseComparer(bool OrderEmptyPhaseLast=true) : base()
    {
        orderEmptyPhaseLast = OrderEmptyPhaseLast;
    }
    public override int Compare(string? x, string? y)
    {
        var ax = x.IsNullOrWhiteSpace();
        var ay = y.IsNullOrWhiteSpace();
        if( ax || ay)
        {
            // Two blanks count as equal, so their relative order is left to the sort.
            if (ax && ay) return 0;
            if (ax)
            {
                return orderEmptyPhaseLast ? 1:-1;
            }
            else
            {
                return orderEmptyPhaseLast ? -1 : 1;
            }
        }
        // Neither side is blank, so the ordinary logical comparison applies.
        return base.Compare(x, y);
    }
}
/// <summary>
/// Uses the same decision order as NumericSorter, but compares strings with NaturalComparer.
/// </summary>
public class NumericComparer : IComparer<object>
{
    NaturalComparer comp = new NaturalComparer();

    public int Compare(object? x, object? y)
    {
        // stings have their own handling
        if (x is string sx && y is string sy)
            return comp.Compare(sx, sy);
        else if (x is string || y is string)
        {
            return comp.Compare(x as string, y as string);
        } else if (x is IComparable xc)
        {
            return xc.CompareTo(y);
        } else if (y is IComparable yc)
        {
            // The sign is turned round because y's CompareTo gives the y-versus-x result.
            return -Math.Sign(yc.CompareTo(x));
        } else
        {
            // Default to string compare
            return comp.Compare(x as string, y as string);
        }
    }
}
