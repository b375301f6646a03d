/*
 * Orders items by their index in the source list, so sorting with it restores the list's order.
 * Items absent from the list get IndexOf's -1 and sort first when ascending.
 */
using DynamicData.Binding;
using SortDirection = DynamicData.Binding.SortDirection;
using System;
using System.Collections;
using System.Collections.Generic;
using Calteto.Tools;

namespace Calteto.Blazor;

public class OriginalOrderComparableSelector : ComparableSelector
{
    public OriginalOrderComparableSelector(IList source) : base()
    {
        _source = source;
    }

    private IList? _source;

    public override IComparable? SelectComparable(string columnName, object? obj, SortType stype)
    {
        return (IComparable?)_source?.IndexOf(obj) ?? 0;
    }

    /// <summary>
    /// The column name is not used by this selector, so an empty one is passed.
    /// </summary>
    public SortExpressionComparer<T> Comparer<T>(SortDirection dir = SortDirection.Ascending)
    {
        return [Expression<T>("", SortType.Regular, dir)];
    }
}
