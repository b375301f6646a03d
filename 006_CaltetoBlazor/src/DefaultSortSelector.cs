/*
 * Keys an item by the value of the named property. The value is used directly when it is
 * comparable and as its string otherwise, and it is wrapped in NaturalComparable for AlphaNumeric
 * sorts.
 */
using DynamicData.Binding;
using System;
using Calteto.Repository;
using Calteto.Tools;

namespace Calteto.Blazor;

public class DefaultSortSelector : ComparableSelector
{
    public override IComparable? SelectComparable(string columnName, object? obj, SortType stype)
    {
        IComparable? icomp;
        var o = obj.GetProperty(columnName);
        if (o is IComparable ic)
            icomp = ic;
        else
            icomp = o?.ToString();
        return stype == SortType.AlphaNumeric
            ? new NaturalComparable(icomp)
            : icomp;
    }
}
