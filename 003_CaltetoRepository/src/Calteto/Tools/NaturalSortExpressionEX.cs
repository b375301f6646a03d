using DynamicData.Binding;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calteto.Tools;
public class NaturalSortExpressionComparer<T> : List<SortExpression<T>>, IComparer<T>
{
	private NaturalComparer _comp = new NaturalComparer();
	public static NaturalSortExpressionComparer<T> Ascending(Func<T, IComparable> expression)
	{
		return new NaturalSortExpressionComparer<T>() { new SortExpression<T>(expression, SortDirection.Ascending) };
	}

	public static NaturalSortExpressionComparer<T> Descending(Func<T, IComparable> expression)
	{
		return new NaturalSortExpressionComparer<T>() { new SortExpression<T>(expression, SortDirection.Descending) };
	}

	/// <summary>
	/// Walks the expressions in order and returns the first non-zero result, so later expressions
	/// only break ties. A null item or key sorts before a non-null one in either direction, because
	/// direction is applied only to the key comparison.
	/// </summary>
	public int Compare(T x, T y)
	{
		foreach (var sortExpression in this)
		{
			//equal if they are both null - or both the same instance
			if (!(x is null && y is null))
			{
				//-1 if x is null
				if (x is null)
					return -1;

				//1 if y is null
				if (y is null)
					return 1;

				var e1 = sortExpression.Expression?.Invoke(x);
				var e2 = sortExpression.Expression?.Invoke(y);

				//equal if they are both null - or both the same instance
				if (!(e1 is null && e2 is null))
				{
					//-1 if e1 is null
					if (e1 is null)
						return -1;

					//1 if e2 is null
					if (e2 is null)
						return 1;
					int result = 0;
					// Two strings go through the natural comparer, so "item2" sorts before
					// "item10"; any other pair, including mixed types, uses IComparable.CompareTo.
					if (e1 is string s1 && e2 is string s2)
						result = _comp.Compare(s1, s2);
					else
						result = e1.CompareTo(e2);
					//strings use the natural compare, everything else CompareTo
					if (result != 0)
					{
						//return the expected result factoring in direction
						return sortExpression.Direction == SortDirection.Ascending ? result : -result;
					}
				}
			}
		}

		// Returns zero when every expression ties, and also when there are no expressions at all.
		return 0;
	}

	public NaturalSortExpressionComparer<T> ThenByAscending(Func<T, IComparable> expression)
	{
		// Appends to this same instance and returns it, so a chain of ThenBy calls builds a single
		// comparer.
		Add(new(expression, SortDirection.Ascending));
		return this;
	}

	public NaturalSortExpressionComparer<T> ThenByDescending(Func<T, IComparable> expression)
	{
		Add(new(expression, SortDirection.Descending));
		return this;
	}
}


public static class NaturalSortExpressionEX
{
	/// <summary>
	/// Copies the expressions and directions of an existing comparer, so string keys then compare
	/// naturally; the source comparer is left unchanged.
	/// </summary>
	public static NaturalSortExpressionComparer<T> ToNaturalSort<T>(this SortExpressionComparer<T> comp)
	{
		NaturalSortExpressionComparer<T> results = new NaturalSortExpressionComparer<T>();
		results.AddRange(comp);
		return results;
	}
}
