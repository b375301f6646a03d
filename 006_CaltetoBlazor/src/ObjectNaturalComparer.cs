using System.Collections;
using System.Collections.Generic;
using Calteto.Tools;

namespace Calteto.Blazor;

/// <summary>
/// Non-strings come before strings; when both are non-strings, they are reported as equal.
/// </summary>
public class ObjectNaturalComparer : IComparer
{
    private NaturalComparer comp = new NaturalComparer();
    public int Compare(object? x, object? y)
    {
        if (x is not string xs)
            return y is string ? -1 : 0;
        if (y is not string ys)
            return 1;

        return comp.Compare(xs, ys);
    }
}
