/*
 * Turns a column name and sort type into DynamicData sort pieces. Subclasses supply
 * SelectComparable, and the helpers here wrap it into a key function, a SortExpression or a
 * one-entry SortExpressionComparer.
 */
using DynamicData.Binding;
using SortDirection = DynamicData.Binding.SortDirection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Calteto.Repository;

namespace Calteto.Blazor;

public abstract class ComparableSelector
{
    public abstract IComparable? SelectComparable(string columnName, object? obj, SortType sortType);
    
    /// <summary>
    /// Captures the column name and sort type, so each item is keyed by calling SelectComparable at
    /// comparison time.
    /// </summary>
    public Func<T, IComparable?> SelectFactory<T>(string columnName, SortType sortType)
    {
        return new Func<T, IComparable?>(t => {
            return SelectComparable(columnName, t, sortType);
        });
    }

    public SortExpression<T> Expression<T>(string columnName, SortType stype, SortDirection dir=SortDirection.Ascending)
    {
        return new SortExpression<T>(SelectFactory<T>(columnName, stype), dir);
    }

    public SortExpression<T> Expression<T>(Func<T, IComparable?> columnComparer, SortType stype, SortDirection dir = SortDirection.Ascending)
    {
        return new SortExpression<T>(columnComparer, dir);
    }

    /// <summary>
    /// The collection expression builds a comparer that holds just this one expression.
    /// </summary>
    public SortExpressionComparer<T> Comparer<T>(string columnName, SortType stype, SortDirection dir = SortDirection.Ascending)
    {
        return [ Expression<T>(columnName, stype, dir) ];
    }
}
