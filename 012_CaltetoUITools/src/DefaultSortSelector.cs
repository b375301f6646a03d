/*
 * Reads the named property from the row, turns it into an IComparable through ColumnValueSort, and
 * wraps that in NaturalComparable when the sort type is AlphaNumeric.
 */
namespace Calteto.UI.Tools;

using System;
using Calteto.Repository;

public class DefaultSortSelector : ComparableSelector
	{

	public override IComparable SelectComparable(string columnName, object obj,SortType stype)
		{
		var val=obj.GetProperty(columnName);
		var comparable = ColumnValueSort.Comparable(val);
        return stype==SortType.AlphaNumeric
		? new NaturalComparable(comparable)//natural comparison for strings
		: comparable;
		}
	}
